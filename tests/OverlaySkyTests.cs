/*
 * Each test builds the effect as the host does or calls PostEffectUtilities directly, then reads
 * values back from a MaterialPropertyBlock or a returned matrix. Render makes a fresh context, so
 * its command buffer holds only this render's blits and its sheet factory only this render's
 * sheets. Fog, FogLightSource, RenderSettings and PostEffectUtilities.modifyProjection are static
 * and keep whatever a test last wrote, so each test sets every static its asserts depend on.
 */
using System;
using System.Reflection;
using SCPE;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

// One class, so the tests that set the engine's static settings run one at a time.
public class OverlaySkyTests
{
	private static Camera NewCamera(Vector3 position)
	{
		var cam = new Camera { projectionMatrix = Matrix4x4.Perspective(60f, 1.5f, 0.3f, 100f) };
		cam.transform.position = position;
		return cam;
	}

	// As the host does: the renderer that the attribute names, handed its settings, Init, then Render.
	private static PostProcessRenderContext Render(OverlaySky sky)
	{
		var type = typeof(OverlaySky).GetCustomAttribute<PostProcessAttribute>().renderer;
		var renderer = (PostProcessEffectRenderer<OverlaySky>)Activator.CreateInstance(type);
		renderer.settings = sky;
		renderer.Init();
		// A new context per call means Assert.Single on its blits counts only this render's blits.
		var context = new PostProcessRenderContext { camera = NewCamera(new(1f, 2f, 3f)), source = new("source"), destination = new("destination") };
		renderer.Render(context);
		return context;
	}

	private static MaterialPropertyBlock Sheet(PostProcessRenderContext context)
	{
		// The factory keeps one sheet per shader, so this returns the sheet Render filled; reading
		// a name Render never set throws.
		return context.propertySheets.Get(context.command.blits[0].shader).properties;
	}

	private static void Near(Matrix4x4 expected, Matrix4x4 actual)
	{
		for (int i = 0; i < 16; i++)
		{
			// i / 4 is the row and i % 4 the column, so 0..15 covers all entries; the 3 compares
			// to three decimal places.
			Assert.Equal(expected[i / 4, i % 4], actual[i / 4, i % 4], 3);
		}
	}

	[Fact]
	public void EffectIsFoundByItsAttributeAndRunsOnlyWhenOnWithIntensity()
	{
		var attribute = typeof(OverlaySky).GetCustomAttribute<PostProcessAttribute>();
		Assert.Equal(typeof(OverlaySkyRenderer), attribute.renderer);
		Assert.Equal(PostProcessEvent.AfterStack, attribute.eventType);
		Assert.EndsWith("/Screen/Overlay Sky", attribute.menuItem);

		var context = new PostProcessRenderContext();
		var sky = new OverlaySky();
		// Defaults pass; intensity 0 turns the effect off even while enabled is true, and enabled
		// false turns it off even at intensity 0.5.
		Assert.True(sky.IsEnabledAndSupported(context));
		sky.intensity.value = 0f;
		Assert.False(sky.IsEnabledAndSupported(context));
		sky.intensity.value = 0.5f;
		sky.enabled.value = false;
		Assert.False(sky.IsEnabledAndSupported(context));
	}

	[Fact]
	public void RenderFillsTheSheetAndBlitsSourceToDestination()
	{
		Fog.LightDirection = new(0f, -0.6f, 0.8f);
		FogLightSource.intensity = 2f;
		FogLightSource.color = new(1f, 0.5f, 0.25f);
		var sky = new OverlaySky();
		sky.intensity.value = 0.5f;
		sky.enableDirectionalLight.value = true;

		var context = Render(sky);
		var blit = Assert.Single(context.command.blits);
		Assert.Equal((context.source, context.destination, 0), (blit.source, blit.destination, blit.pass));
		Assert.EndsWith("/OverlaySky", blit.shader.name);
		var sheet = Sheet(context);
		Assert.Equal(new Vector4(0.5f, 0.975f, 0f, 0f), sheet.GetVector("_Params"));
		// With the light on, xyz is Fog.LightDirection and w is FogLightSource.intensity; the
		// check at the end shows w drops to 0 when it is off.
		Assert.Equal(new Vector4(0f, -0.6f, 0.8f, 2f), sheet.GetVector("_DirLightParams"));
		// The light colour arrives as rgb with w left at 0.
		Assert.Equal(new Vector4(1f, 0.5f, 0.25f, 0f), sheet.GetVector("_DirLightColor"));
		Assert.Equal(new Vector4(0f, 8f, 0.5f, 0f), sheet.GetVector("_DirLightRemap"));

		sky.enableDirectionalLight.value = false;
		Assert.Equal(new Vector4(0f, -0.6f, 0.8f, 0f), Sheet(Render(sky)).GetVector("_DirLightParams"));
	}

	[Fact]
	public void AmbientColourFollowsAmbientModeAndIntensity()
	{
		// Coefficient 0 is the mean, so Skybox mode yields (0.5, 0.25, 0.75); coefficient 3 is the
		// x term, so along +x red is 0.5 + 0.25 = 0.75 and along -x 0.5 - 0.25 = 0.25, matching
		// the two debug colours below.
		var probe = new SphericalHarmonicsL2();
		probe[0, 0] = 0.5f;
		probe[1, 0] = 0.25f;
		probe[2, 0] = 0.75f;
		probe[0, 3] = 0.25f;
		RenderSettings.ambientProbe = probe;
		RenderSettings.ambientLight = new(0.5f, 0.25f, 0.125f);
		RenderSettings.ambientEquatorColor = new(0.125f, 0.25f, 0.5f);
		Fog.LightDirection = new(1f, 0f, 0f);
		Color Ambient(AmbientMode mode, float intensity)
		{
			RenderSettings.ambientMode = mode;
			RenderSettings.ambientIntensity = intensity;
			return Sheet(Render(new OverlaySky())).GetColor("_AmbientColorAndInfluence");
		}

		Assert.Equal(new Color(0.5f, 0.25f, 0.75f), Ambient(AmbientMode.Skybox, 1f));
		Assert.Equal(new Color(0.75f, 0.25f, 0.75f), PostEffectUtilities.debugAmbientColorDir);
		Assert.Equal(new Color(0.25f, 0.25f, 0.75f), PostEffectUtilities.debugAmbientColorInv);
		// Flat mode gives ambientLight unchanged at intensity 0.5 and halved at intensity 2.
		Assert.Equal(new Color(0.5f, 0.25f, 0.125f), Ambient(AmbientMode.Flat, 0.5f));
		Assert.Equal(new Color(0.25f, 0.125f, 0.0625f), Ambient(AmbientMode.Flat, 2f));
		// Trilight takes the equator colour; Custom gives black.
		Assert.Equal(new Color(0.125f, 0.25f, 0.5f), Ambient(AmbientMode.Trilight, 1f));
		Assert.Equal(new Color(0f, 0f, 0f), Ambient(AmbientMode.Custom, 1f));
	}

	// View-from-screen undoes the eye's projection with y turned over; world-from-view undoes its view.
	private static void AssertEye(MaterialPropertyBlock mpb, string eye, Matrix4x4 projection, Matrix4x4 view)
	{
		Near(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new(1f, -1f, 1f)), mpb.GetMatrix($"_{eye}ViewFromScreen") * projection);
		Near(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one), mpb.GetMatrix($"_{eye}WorldFromView") * view);
	}

	[Fact]
	public void SetViewMatricesFillsTheLeftSlotsForMonoAndEachEyeForStereo()
	{
		// stereoEnabled is false here, so only the Left slots are checked against the camera's own
		// matrices.
		var cam = NewCamera(new(4f, 1f, -2f));
		var mpb = new MaterialPropertyBlock();
		PostEffectUtilities.SetViewMatrices(cam, mpb);
		AssertEye(mpb, "Left", cam.projectionMatrix, cam.worldToCameraMatrix);

		cam.stereoEnabled = true;
		// The eyes get opposite 0.03 shifts and different fields of view, so swapping the eyes or
		// reusing the mono matrices fails.
		var shift = Matrix4x4.TRS(new(0.03f, 0f, 0f), Quaternion.identity, Vector3.one);
		cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, Matrix4x4.Perspective(90f, 1f, 0.1f, 50f));
		cam.SetStereoViewMatrix(Camera.StereoscopicEye.Left, shift * cam.worldToCameraMatrix);
		cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, Matrix4x4.Perspective(100f, 1f, 0.1f, 50f));
		cam.SetStereoViewMatrix(Camera.StereoscopicEye.Right, shift.inverse * cam.worldToCameraMatrix);
		// The same block is reused, so the stereo call must overwrite the Left slots written
		// above.
		PostEffectUtilities.SetViewMatrices(cam, mpb);
		foreach (var eye in new[] { Camera.StereoscopicEye.Left, Camera.StereoscopicEye.Right })
		{
			AssertEye(mpb, eye.ToString(), cam.GetStereoProjectionMatrix(eye), cam.GetStereoViewMatrix(eye));
		}
	}

	[Fact]
	public void ClipToWorldAtOriginDropsCameraXAndZOnlyWithModifyProjection()
	{
		var away = NewCamera(new(5f, 2f, -3f));
		var above = NewCamera(new(0f, 2f, 0f));
		// With modifyProjection on, two cameras that differ only in x and z give the same matrix.
		PostEffectUtilities.modifyProjection = true;
		var clipToWorld = PostEffectUtilities.GetClipToWorldAtOrigin(away);
		Near(PostEffectUtilities.GetClipToWorldAtOrigin(above), clipToWorld);
		// No perspective divide: w stays 1.
		Assert.Equal(1f, (clipToWorld * new Vector4(0.3f, -0.2f, 0.5f, 1f)).w, 3);

		// With it off, the far camera's matrix is the near one's shifted by its x and z offset (5,
		// 0, -3).
		PostEffectUtilities.modifyProjection = false;
		var offset = Matrix4x4.TRS(new(5f, 0f, -3f), Quaternion.identity, Vector3.one);
		Near(offset * PostEffectUtilities.GetClipToWorldAtOrigin(above), PostEffectUtilities.GetClipToWorldAtOrigin(away));
	}
}
