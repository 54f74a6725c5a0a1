/*
 * Static camera-matrix helpers for shaders, plus public static fields that mirror intermediate
 * values while debug is on. GetClipToWorldAtOrigin builds an inverse view-projection from a
 * projection stripped of its perspective terms, optionally shifted by the camera's XZ position.
 * SetViewMatrices writes inverse-projection and camera-to-world matrices into a property block,
 * once per eye under stereo. Because debug starts true, OverlaySkyRenderer also writes its ambient
 * debug colors into these shared fields every frame.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SCPE
{
	public static class PostEffectUtilities
	{
		public static bool debug = true;
		public static bool modifyProjection = false;
		[ColorUsage(false, true)]
		public static Color debugAmbientColorDir = Color.white;
		[ColorUsage(false, true)]
		public static Color debugAmbientColorMid = Color.white;
		[ColorUsage(false, true)]
		public static Color debugAmbientColorInv = Color.white;
		[ColorUsage(false)]
		public static Color debugAmbientColorFinal = Color.white;

		public static float[,] projectionModifiedCached = new float[4, 4];
		public static float[,] worldToCameraCached = new float[4, 4];
		public static float[,] worldToCameraOffsetCached = new float[4, 4];
		public static float[,] inverseProjectionByWorldToCameraCached = new float[4, 4];
		public static float[,] trsFromProjectionZCached = new float[4, 4];
		public static float[,] clipToWorldCached = new float[4, 4];
		public static Vector3 vertexResultAtZero = Vector3.zero;
		public static Vector3 cameraPositionCached = Vector3.zero;
		public static Vector3 cameraDirectionCached = Vector3.zero;

		public static Matrix4x4 GetClipToWorldAtOrigin(Camera cam)
		{
			Transform camTransform = cam.transform;
			Vector3 camPos = camTransform.position;
			Vector3 camFwd = camTransform.forward;
			Matrix4x4 projection = GL.GetGPUProjectionMatrix(cam.projectionMatrix, false);
			// Zeroing the [3,2] and [2,3] terms and setting [3,3] to 1 makes w always 1, so the
			// matrix becomes affine with no perspective divide.
			projection[2, 3] = projection[3, 2] = 0.0f;
			projection[3, 3] = 1.0f;

			Matrix4x4 worldToCamera = cam.worldToCameraMatrix;
			// Only x and z are offset, so camera height still comes through worldToCamera.
			Matrix4x4 centerOffset = Matrix4x4.TRS(new Vector3(camPos.x, 0, camPos.z), Quaternion.identity, Vector3.one);
			Matrix4x4 worldToCameraWithOffset = worldToCamera * centerOffset;
			// modifyProjection starts false, so by default the unshifted view matrix is inverted.
			Matrix4x4 inverseProjectionByWorldToCamera = Matrix4x4.Inverse(projection * (modifyProjection ? worldToCameraWithOffset : worldToCamera));

			//add translate to force matrix to be at z = 0
			Matrix4x4 trsFromProjectionZ = Matrix4x4.TRS(new Vector3(0, 0, -projection[2, 2]), Quaternion.identity, Vector3.one);

			// Clip-space points are moved by -projection[2,2] in z before being taken back to
			// world space.
			Matrix4x4 clipToWorld = inverseProjectionByWorldToCamera * trsFromProjectionZ;

			if (debug)
			{
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++)
					{
						projectionModifiedCached[i, j] = projection[i, j];
						worldToCameraCached[i, j] = worldToCamera[i, j];
						worldToCameraOffsetCached[i, j] = worldToCameraWithOffset[i, j];
						inverseProjectionByWorldToCameraCached[i, j] = inverseProjectionByWorldToCamera[i, j];
						trsFromProjectionZCached[i, j] = trsFromProjectionZ[i, j];
						clipToWorldCached[i, j] = clipToWorld[i, j];

						// The input has w = 0, so translations in clipToWorld do not affect it
						// before camPos is subtracted; the same value is rewritten on every loop
						// pass.
						vertexResultAtZero = (Vector3)(clipToWorld * new Vector4(0, 0, 1, 0)) - camPos;
						cameraPositionCached = camPos;
						cameraDirectionCached = camFwd;
					}

				}
			}
			// The returned matrix is the same whether or not debug is on.
			return clipToWorld;
		}


		private static readonly int LeftViewFromScreen = Shader.PropertyToID("_LeftViewFromScreen");
		private static readonly int LeftWorldFromView = Shader.PropertyToID("_LeftWorldFromView");
		private static readonly int RightViewFromScreen = Shader.PropertyToID("_RightViewFromScreen");
		private static readonly int RightWorldFromView = Shader.PropertyToID("_RightWorldFromView");
		/// <summary>
		/// Mono cameras fill only the Left slots; the Right matrices are set only when stereo is
		/// enabled.
		/// </summary>
		public static void SetViewMatrices(Camera cam, MaterialPropertyBlock mpb)
		{
			
			if (cam.stereoEnabled)
			{
				var leftProj = GL.GetGPUProjectionMatrix(cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left), renderIntoTexture: true);
				var viewFromScreenLeft = leftProj.inverse;
				// Negating m11 flips the sign of the view-space y produced from screen
				// coordinates.
				viewFromScreenLeft.m11 *= -1;
				mpb.SetMatrix(LeftViewFromScreen, viewFromScreenLeft);
				mpb.SetMatrix(LeftWorldFromView, cam.GetStereoViewMatrix(Camera.StereoscopicEye.Left).inverse);

				var rightProj = GL.GetGPUProjectionMatrix(cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right), renderIntoTexture: true);
				var viewFromScreenRight = rightProj.inverse;
				viewFromScreenRight.m11 *= -1;
				mpb.SetMatrix(RightViewFromScreen, viewFromScreenRight);
				mpb.SetMatrix(RightWorldFromView, cam.GetStereoViewMatrix(Camera.StereoscopicEye.Right).inverse);
			}
			else
			{
				var proj = GL.GetGPUProjectionMatrix(cam.projectionMatrix, renderIntoTexture: true);
				var viewFromScreen = proj.inverse;
				viewFromScreen.m11 *= -1;
				mpb.SetMatrix(LeftViewFromScreen, viewFromScreen);
				// cameraToWorldMatrix is the inverse of the view matrix, so this matches the
				// stereo branch's inverted GetStereoViewMatrix.
				mpb.SetMatrix(LeftWorldFromView, cam.cameraToWorldMatrix);
            }
		}
	}
}
