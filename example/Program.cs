// Does the host's part: creates the renderer that [PostProcess] names and calls it for one camera.
using System;
using System.Reflection;
using SCPE;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

// The scene: a camera, its directional light and its ambient settings.
var camera = new Camera { projectionMatrix = Matrix4x4.Perspective(60f, 16f / 9f, 0.3f, 1000f) };
camera.transform.position = new(10f, 2f, -5f);
// Render reads these statics, so they are set before it; the tests show _DirLightParams carrying
// this direction in xyz and the intensity in w.
Fog.LightDirection = new(0f, -0.6f, 0.8f);
FogLightSource.intensity = 1.5f;
FogLightSource.color = new(1f, 0.9f, 0.7f);
RenderSettings.ambientMode = AmbientMode.Flat;
RenderSettings.ambientLight = new(0.4f, 0.45f, 0.5f);

var settings = new OverlaySky();
settings.enableDirectionalLight.value = true;
// The renderer type comes from the attribute, as the stack does; the cast fails if it names a
// renderer for other settings.
var attribute = typeof(OverlaySky).GetCustomAttribute<PostProcessAttribute>();
var renderer = (PostProcessEffectRenderer<OverlaySky>)Activator.CreateInstance(attribute.renderer);
renderer.settings = settings;
// Init runs once, before any Render.
renderer.Init();
var context = new PostProcessRenderContext { camera = camera, source = new("camera target"), destination = new("screen") };
bool enabled = settings.IsEnabledAndSupported(context);
Console.WriteLine($"{attribute.menuItem}, {attribute.eventType}: enabled {enabled}");
if (enabled)
{
	renderer.Render(context);
	// The sheet factory keeps one sheet per shader, so asking for the blit's shader returns the
	// sheet Render filled.
	var blit = context.command.blits[0];
	var sheet = context.propertySheets.Get(blit.shader).properties;
	foreach (var name in new[] { "_Params", "_DirLightParams", "_DirLightRemap", "_DirLightColor" })
	{
		Console.WriteLine($"{name} = {sheet.GetVector(name)}");
	}
	Console.WriteLine($"_AmbientColorAndInfluence = {sheet.GetColor("_AmbientColorAndInfluence")}");
	// A camera without stereo fills only the Left slots.
	foreach (var name in new[] { "_LeftViewFromScreen", "_LeftWorldFromView" })
	{
		Console.WriteLine($"{name} = {sheet.GetMatrix(name)}");
	}
	Console.WriteLine($"blit: {blit}");
}
// This runs whether or not the effect is enabled.
Console.WriteLine($"clip to world at origin = {PostEffectUtilities.GetClipToWorldAtOrigin(camera)}");
