// Stand-in for Unity's UnityEngine: plain value types and maths; drawing does nothing.
using System;

namespace UnityEngine
{
	public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public struct Quaternion { public static Quaternion identity => default; }

	public struct Matrix4x4 { public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { } }

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1f, 1f, 1f);
		public static Color Lerp(Color x, Color y, float t) => new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }

	public class Object { public string name; }
	public class Texture2D : Object { }
	public class Shader : Object { }
	public class Mesh : Object { }
	public class Material : Object { public Texture2D mainTexture; public Color color = Color.white; }
	public class Event { public static Event current = new Event(); }

	public static class Graphics { public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { } }

	public static class Mathf
	{
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Abs(float a) => Math.Abs(a);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		/// <summary>
		/// Uses a fixed tolerance of 1E-06, while Unity scales its tolerance with the larger
		/// magnitude of the two values, so large values compare differently.
		/// </summary>
		public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1E-06f;
	}
}
