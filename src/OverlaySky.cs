/*
 * Defines a screen-space overlay-sky post effect that runs after the post-processing stack. The
 * settings class holds intensity, blend, a directional-light toggle and a remap vector. The
 * renderer looks up its hidden shader once in Init. Each frame Render fills the sheet's property
 * block with view matrices, those parameters, light data and an ambient color taken from the
 * scene's render settings, then blits source to destination with pass 0.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace SCPE
{
	[System.Serializable]
	[PostProcess(typeof(OverlaySkyRenderer), PostProcessEvent.AfterStack, "SC Post Effects/Screen/Overlay Sky")]
	public sealed class OverlaySky : PostProcessEffectSettings
	{
		[Range(0, 1)] public FloatParameter intensity = new() { value = 1f };
		[Range(0, 1)] public FloatParameter blend = new() { value = 0.975f };

		//directional light
		[Tooltip("Translates the a Directional Light's direction and color into the fog. Creates a faux-atmospheric scattering effect.")]
		public BoolParameter enableDirectionalLight = new() { value = false };
		public Vector4Parameter lightRemap = new() { value = new Vector4(0f, 8f, 0.5f, 0f) };

		public override bool IsEnabledAndSupported(PostProcessRenderContext context)
		{
			// An intensity of exactly 0 turns the effect off, so the renderer is skipped rather
			// than blending with zero weight.
			return enabled.value && (intensity > 0);
		}
	}

	public sealed class OverlaySkyRenderer : PostProcessEffectRenderer<OverlaySky>
	{
		private static readonly int OverlayTex = Shader.PropertyToID("_OverlayTex");
		private static readonly int Params = Shader.PropertyToID("_Params");

		private Shader shader;
		/// <summary>
		/// Single-element static arrays are reused for SphericalHarmonicsL2.Evaluate, so the debug
		/// path allocates nothing per frame; all renderer instances share them.
		/// </summary>
		private static Vector3[] shDirections = new Vector3[1];
		private static Color[] shColors = new Color[1];

		public override void Init()
		{
			shader = Shader.Find("Hidden/SC Post Effects/OverlaySky");
		}

		public override void Render(PostProcessRenderContext context)
		{
			var sheet = context.propertySheets.Get(shader);
			var dataBlock = sheet.properties;
			PostEffectUtilities.SetViewMatrices(context.camera, dataBlock);
			// The x component carries intensity and y carries blend; z and w are unused and sent
			// as zero.
			dataBlock.SetVector(Params, new Vector4(settings.intensity, settings.blend, 0, 0));

			Vector3 lightDir = Fog.LightDirection;
			// When the light toggle is off, only the intensity in w is zeroed; direction and color
			// are still sent.
			float lightInt = settings.enableDirectionalLight ? FogLightSource.intensity : 0f;
			dataBlock.SetVector("_DirLightParams", new Vector4(lightDir.x, lightDir.y, lightDir.z, lightInt));
			dataBlock.SetVector("_DirLightRemap", settings.lightRemap);
			Color lightColor = FogLightSource.color;
			dataBlock.SetVector("_DirLightColor", new Vector4(lightColor.r, lightColor.g, lightColor.b, 0));


			//ambient color
			Color ambientColor = Color.black;
			AmbientMode ambientMode = RenderSettings.ambientMode;
			if (ambientMode == AmbientMode.Skybox)
			{
				SphericalHarmonicsL2 ambientSH = RenderSettings.ambientProbe;
				// Uses each RGB channel's first (constant) SH coefficient as a
				// direction-independent ambient color.
				ambientColor = new(ambientSH[0, 0], ambientSH[1, 0], ambientSH[2, 0]);
				if (PostEffectUtilities.debug)
				{
					PostEffectUtilities.debugAmbientColorMid = ambientColor;
					shDirections[0] = lightDir;
					// The probe is evaluated toward the light and away from it for inspection
					// only; neither result reaches the shader.
					ambientSH.Evaluate(shDirections, shColors);
					PostEffectUtilities.debugAmbientColorDir = shColors[0];
					shDirections[0] = -lightDir;
					ambientSH.Evaluate(shDirections, shColors);
					PostEffectUtilities.debugAmbientColorInv = shColors[0];
				}
			}
			else if (ambientMode == AmbientMode.Flat)
			{
				ambientColor = RenderSettings.ambientLight;
			}
			else if (ambientMode == AmbientMode.Trilight)
			{
				ambientColor = RenderSettings.ambientEquatorColor;
			}
			// Ambient modes other than Skybox, Flat and Trilight leave the color black. Example:
			// ambientIntensity 2 turns (0.4, 0.4, 0.4) into (0.2, 0.2, 0.2); values of 1 or below
			// leave the color unchanged.
			var intMult = RenderSettings.ambientIntensity;
			if (intMult > 1)
			{
				ambientColor /= intMult;
			}
			if (PostEffectUtilities.debug)
			{
				PostEffectUtilities.debugAmbientColorFinal = ambientColor;
			}
			// Alpha is always 1.
			dataBlock.SetColor("_AmbientColorAndInfluence", new Color(ambientColor.r, ambientColor.g, ambientColor.b, 1));

			RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination,
				sheet, 0);
		}
	}
}
