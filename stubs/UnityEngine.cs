// Stand-in for the game engine that hosts these scripts: only the members that src/, the example and
// the tests call. Its math is done for real; its GPU is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using static System.Numerics.Matrix4x4;

namespace UnityEngine
{
	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 zero => new();
		public static Vector3 one => new(1f, 1f, 1f);
		public static Vector3 operator -(Vector3 v) => new(-v.x, -v.y, -v.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static implicit operator Vector3(Vector4 v) => new(v.x, v.y, v.z);
	}

	public record struct Vector4(float x, float y, float z, float w);

	public record struct Quaternion(float x, float y, float z, float w)
	{
		public static Quaternion identity => new(0f, 0f, 0f, 1f);
	}

	public record struct Color(float r, float g, float b, float a)
	{
		public Color(float r, float g, float b) : this(r, g, b, 1f)
		{
		}
		public static Color white => new(1f, 1f, 1f);
		public static Color black => new(0f, 0f, 0f);
		public static Color operator /(Color c, float d) => new(c.r / d, c.g / d, c.b / d, c.a / d);
	}

	// For column vectors; held as it is indexed, [row, column], in a System.Numerics matrix.
	public struct Matrix4x4
	{
		private System.Numerics.Matrix4x4 m;

		public float this[int row, int column]
		{
			get => m[row, column];
			set => m[row, column] = value;
		}
		public float m11
		{
			get => m.M22;
			set => m.M22 = value;
		}
		public Matrix4x4 inverse => Inverse(this);

		public static Matrix4x4 Inverse(Matrix4x4 a)
		{
			Invert(a.m, out var result);
			return new() { m = result };
		}
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new() { m = a.m * b.m };
		public static Vector4 operator *(Matrix4x4 a, Vector4 v)
		{
			var r = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(v.x, v.y, v.z, v.w), Transpose(a.m));
			return new(r.X, r.Y, r.Z, r.W);
		}
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			// System.Numerics rotates row vectors, so its rotation is transposed for column vectors.
			var m = Transpose(CreateFromQuaternion(new(q.x, q.y, q.z, q.w))) * CreateScale(s.x, s.y, s.z);
			m.M14 = pos.x;
			m.M24 = pos.y;
			m.M34 = pos.z;
			return new() { m = m };
		}
		// View space looks down -z; clip depth runs from 0 to 1.
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			var p = CreatePerspectiveFieldOfView(fov * MathF.PI / 180f, aspect, zNear, zFar);
			return new() { m = Transpose(p) };
		}
		public override string ToString() => m.ToString();
	}

	public sealed class Transform
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 forward => Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one) * new Vector4(0f, 0f, 1f, 0f);
	}

	public sealed class Camera
	{
		public enum StereoscopicEye { Left, Right }

		public readonly Transform transform = new();
		public Matrix4x4 projectionMatrix;
		public bool stereoEnabled;
		private readonly Matrix4x4[] stereoProjection = new Matrix4x4[2];
		private readonly Matrix4x4[] stereoView = new Matrix4x4[2];

		// The camera looks along its forward, which view space turns into -z.
		public Matrix4x4 worldToCameraMatrix => Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new(1f, 1f, -1f))
			* Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

		public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => stereoProjection[(int)eye];
		public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix) => stereoProjection[(int)eye] = matrix;
		public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye) => stereoView[(int)eye];
		public void SetStereoViewMatrix(StereoscopicEye eye, Matrix4x4 matrix) => stereoView[(int)eye] = matrix;
	}

	public static class GL
	{
		// Hands the matrix back as it is, as on a device whose projection needs no change.
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
	}

	// A shader program is a GPU asset; here it is only its name, one object a name.
	public sealed record Shader(string name)
	{
		private static readonly Dictionary<string, Shader> shaders = new();
		private static readonly Dictionary<string, int> ids = new();

		public static Shader Find(string name)
		{
			shaders.TryAdd(name, new(name));
			return shaders[name];
		}
		public static int PropertyToID(string name)
		{
			ids.TryAdd(name, ids.Count);
			return ids[name];
		}
	}

	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> values = new();

		public void SetMatrix(int id, Matrix4x4 value) => values[id] = value;
		public void SetVector(int id, Vector4 value) => values[id] = value;
		public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
		public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
		public Matrix4x4 GetMatrix(string name) => (Matrix4x4)values[Shader.PropertyToID(name)];
		public Vector4 GetVector(string name) => (Vector4)values[Shader.PropertyToID(name)];
		public Color GetColor(string name) => (Color)values[Shader.PropertyToID(name)];
	}

	public class ScriptableObject
	{
	}

	public static class RenderSettings
	{
		public static AmbientMode ambientMode;
		public static SphericalHarmonicsL2 ambientProbe = new();
		public static Color ambientLight;
		public static Color ambientEquatorColor;
		public static float ambientIntensity = 1f;
	}

	public sealed class ColorUsageAttribute(bool showAlpha, bool hdr = false) : Attribute
	{
		public readonly bool showAlpha = showAlpha;
		public readonly bool hdr = hdr;
	}

	public sealed class RangeAttribute(float min, float max) : Attribute
	{
		public readonly float min = min;
		public readonly float max = max;
	}

	public sealed class TooltipAttribute(string tooltip) : Attribute
	{
		public readonly string tooltip = tooltip;
	}
}

namespace UnityEngine.Rendering
{
	public enum AmbientMode { Skybox, Trilight, Flat, Custom }

	/// <summary>
	/// Three colour channels of nine coefficients, each with its basis constant folded in, so that
	/// coefficient 0 is the constant term: the mean over the sphere.
	/// </summary>
	public sealed class SphericalHarmonicsL2
	{
		private readonly float[,] coefficients = new float[3, 9];

		public float this[int channel, int coefficient]
		{
			get => coefficients[channel, coefficient];
			set => coefficients[channel, coefficient] = value;
		}

		public void Evaluate(Vector3[] directions, Color[] results)
		{
			for (int i = 0; i < directions.Length; i++)
			{
				var (x, y, z) = directions[i];
				float[] basis = { 1f, y, z, x, x * y, y * z, 3f * z * z - 1f, x * z, x * x - y * y };
				float Sum(int channel) => Enumerable.Range(0, 9).Sum(k => coefficients[channel, k] * basis[k]);
				results[i] = new(Sum(0), Sum(1), Sum(2));
			}
		}
	}

	public readonly record struct RenderTargetIdentifier(string name);

	public sealed class CommandBuffer
	{
		public readonly List<(RenderTargetIdentifier source, RenderTargetIdentifier destination, Shader shader, int pass)> blits = new();
	}
}
