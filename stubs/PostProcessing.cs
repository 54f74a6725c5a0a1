// Stand-in for the engine's post-processing stack: only the members that src/, the example and the
// tests call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public enum PostProcessEvent { AfterStack }

	// Names the renderer that the stack creates for an effect, and when it runs.
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem) : Attribute
	{
		public readonly Type renderer = renderer;
		public readonly PostProcessEvent eventType = eventType;
		public readonly string menuItem = menuItem;
	}

	public class ParameterOverride<T>
	{
		public T value;

		public static implicit operator T(ParameterOverride<T> parameter) => parameter.value;
	}

	public sealed class FloatParameter : ParameterOverride<float>;
	public sealed class BoolParameter : ParameterOverride<bool>;
	public sealed class Vector4Parameter : ParameterOverride<Vector4>;

	public sealed class PropertySheet(Shader shader)
	{
		public readonly Shader shader = shader;
		public readonly MaterialPropertyBlock properties = new();
	}

	// One property sheet a shader.
	public sealed class PropertySheetFactory
	{
		private readonly Dictionary<Shader, PropertySheet> sheets = new();

		public PropertySheet Get(Shader shader)
		{
			sheets.TryAdd(shader, new(shader));
			return sheets[shader];
		}
	}

	public sealed class PostProcessRenderContext
	{
		public Camera camera;
		public PropertySheetFactory propertySheets = new();
		public CommandBuffer command = new();
		public RenderTargetIdentifier source;
		public RenderTargetIdentifier destination;
	}

	// The base that the stack knows effect settings by; an asset, so a ScriptableObject.
	public class PostProcessEffectSettings : ScriptableObject
	{
		public BoolParameter enabled = new() { value = true };

		public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
		{
			return enabled.value;
		}
	}

	public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
	{
		public T settings;

		public virtual void Init()
		{
		}

		public abstract void Render(PostProcessRenderContext context);
	}

	public static class RuntimeUtilities
	{
		// Records the blit on the command buffer; nothing is drawn.
		public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source,
			RenderTargetIdentifier destination, PropertySheet sheet, int pass)
		{
			cmd.blits.Add((source, destination, sheet.shader, pass));
		}
	}
}
