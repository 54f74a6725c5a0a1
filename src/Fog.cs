using UnityEngine;

namespace SCPE
{
	/// <summary>
	/// The scene's directional light as the fog and sky effects read it; the scene sets it.
	/// </summary>
	public static class Fog
	{
		public static Vector3 LightDirection = new(0f, -1f, 0f);
	}

	public static class FogLightSource
	{
		public static float intensity = 1f;
		public static Color color = Color.white;
	}
}
