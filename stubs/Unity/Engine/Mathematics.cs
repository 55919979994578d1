// Stand-in for Unity's Unity.Mathematics package (float2/3/4, quaternion, float4x4, math, AABB):
// plain working replacement for this project's scripts. x/y/z/w are fields, as in the package.
using System;
using System.Globalization;
using UnityEngine;

namespace Unity.Mathematics
{
	[Serializable]
	public struct float2
	{
		public float x, y;
		public float2(float x, float y) { this.x = x; this.y = y; }
		public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
		public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
		public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
		public static float2 operator *(float a, float2 b) => b * a;
		public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
		public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
	}

	[Serializable]
	public struct float3 : IEquatable<float3>
	{
		public float x, y, z;
		public static readonly float3 zero = default;
		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float3(float v) { x = y = z = v; }
		public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
		public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
		public static float3 operator *(float a, float3 b) => b * a;
		public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
		public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
		public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
		public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
		public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is float3 f && Equals(f);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
	}

	[Serializable]
	public struct float4 : IEquatable<float4>
	{
		public float x, y, z, w;
		public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
		public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
		public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
		public static float4 operator *(float a, float4 b) => b * a;
		public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is float4 f && Equals(f);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float4({0}f, {1}f, {2}f, {3}f)", x, y, z, w);
	}

	[Serializable]
	public struct quaternion : IEquatable<quaternion>
	{
		public float4 value;
		public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
		public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
		public quaternion(float4 v) { value = v; }
		public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
		public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

		// Radians; the package's default order is ZXY (z first, then x, then y), Unity's own convention.
		public static quaternion Euler(float x, float y, float z) => math.mul(RotateY(y), math.mul(RotateX(x), RotateZ(z)));
		public static quaternion Euler(float3 xyz) => Euler(xyz.x, xyz.y, xyz.z);
		// x first, then y, then z.
		public static quaternion EulerXYZ(float x, float y, float z) => math.mul(RotateZ(z), math.mul(RotateY(y), RotateX(x)));
		public static quaternion EulerXYZ(float3 xyz) => EulerXYZ(xyz.x, xyz.y, xyz.z);
		public static quaternion RotateX(float a) => new quaternion(MathF.Sin(a / 2), 0, 0, MathF.Cos(a / 2));
		public static quaternion RotateY(float a) => new quaternion(0, MathF.Sin(a / 2), 0, MathF.Cos(a / 2));
		public static quaternion RotateZ(float a) => new quaternion(0, 0, MathF.Sin(a / 2), MathF.Cos(a / 2));
		public static quaternion AxisAngle(float3 axis, float angle) { float s = MathF.Sin(angle / 2); return new quaternion(new float4(axis * s, MathF.Cos(angle / 2))); }
		/// <summary>
		/// The call goes through Quaternion.LookRotation, which normalizes forward, returns
		/// identity for a zero forward and picks a fallback axis when up is parallel to forward;
		/// the package normalizes only the cross product and gives NaN components in those cases.
		/// </summary>
		public static quaternion LookRotation(float3 forward, float3 up) => Quaternion.LookRotation(forward, up);
		public bool Equals(quaternion o) => value.Equals(o.value);
		public override bool Equals(object o) => o is quaternion q && Equals(q);
		public override int GetHashCode() => value.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
	}

	// Column-major 4x4 matrix, as in the package.
	[Serializable]
	public struct float4x4
	{
		public float4 c0, c1, c2, c3;
		public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
		public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
		public float4x4(quaternion rotation, float3 translation) { this = TRS(translation, rotation, new float3(1)); }
		public static float4x4 TRS(float3 t, quaternion r, float3 s) => (float4x4)Matrix4x4.TRS(t, r, s);
		public static float4x4 Translate(float3 t) => TRS(t, quaternion.identity, new float3(1));
		public static float4x4 Scale(float3 s) => TRS(float3.zero, quaternion.identity, s);
		public static float4x4 Scale(float s) => Scale(new float3(s));
		public static implicit operator Matrix4x4(float4x4 m) => new Matrix4x4(m.c0, m.c1, m.c2, m.c3);
		public static implicit operator float4x4(Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
		/// <summary>
		/// The text comes from Matrix4x4, as tab-separated rows, not in the package's
		/// float4x4(...f, ...) constructor form.
		/// </summary>
		public override string ToString() => ((Matrix4x4)this).ToString();
	}

	public static class math
	{
		public const float PI = MathF.PI;
		public static float abs(float x) => MathF.Abs(x);
		public static float3 abs(float3 x) => new float3(MathF.Abs(x.x), MathF.Abs(x.y), MathF.Abs(x.z));
		public static float acos(float x) => MathF.Acos(x);
		public static float asin(float x) => MathF.Asin(x);
		public static float atan2(float y, float x) => MathF.Atan2(y, x);
		public static float cos(float x) => MathF.Cos(x);
		public static float sin(float x) => MathF.Sin(x);
		public static float sqrt(float x) => MathF.Sqrt(x);
		public static float min(float x, float y) => MathF.Min(x, y);
		public static float max(float x, float y) => MathF.Max(x, y);
		public static float clamp(float x, float a, float b) => MathF.Max(a, MathF.Min(b, x));
		public static float lerp(float a, float b, float t) => a + (b - a) * t;
		public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
		public static float radians(float deg) => deg * (PI / 180f);
		public static float degrees(float rad) => rad * (180f / PI);
		public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
		public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
		public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float lengthsq(float3 x) => dot(x, x);
		public static float length(float3 x) => MathF.Sqrt(dot(x, x));
		public static float distance(float3 x, float3 y) => length(x - y);
		public static float distancesq(float3 x, float3 y) => lengthsq(x - y);
		public static float3 normalize(float3 x) => x * (1f / MathF.Sqrt(dot(x, x)));
		/// <summary>
		/// The package compares the squared length with the smallest normal float, but this stub
		/// compares the length with 1e-18, so vectors with a squared length below 1e-36 become zero
		/// here while the package still normalizes them.
		/// </summary>
		public static float3 normalizesafe(float3 x) { float l = length(x); return l > 1e-18f ? x / l : float3.zero; }
		public static quaternion normalize(quaternion q) => new quaternion(q.value * (1f / MathF.Sqrt(dot(q.value, q.value))));
		public static quaternion inverse(quaternion q) { float4 v = q.value * (1f / dot(q.value, q.value)); return new quaternion(-v.x, -v.y, -v.z, v.w); }
		public static quaternion mul(quaternion a, quaternion b) => new quaternion(
			a.value.w * b.value.x + a.value.x * b.value.w + a.value.y * b.value.z - a.value.z * b.value.y,
			a.value.w * b.value.y + a.value.y * b.value.w + a.value.z * b.value.x - a.value.x * b.value.z,
			a.value.w * b.value.z + a.value.z * b.value.w + a.value.x * b.value.y - a.value.y * b.value.x,
			a.value.w * b.value.w - a.value.x * b.value.x - a.value.y * b.value.y - a.value.z * b.value.z);
		public static float3 mul(quaternion q, float3 v) => rotate(q, v);
		public static float3 rotate(quaternion q, float3 v)
		{
			float3 u = q.value.xyz, t = 2 * cross(u, v);
			return v + q.value.w * t + cross(u, t);
		}
		public static float3 forward(quaternion q) => rotate(q, new float3(0, 0, 1));
		public static float3 up(quaternion q) => rotate(q, new float3(0, 1, 0));
		public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
		public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
		public static float3 transform(float4x4 m, float3 p) => mul(m, new float4(p, 1)).xyz;
		public static float3 rotate(float4x4 m, float3 d) => mul(m, new float4(d, 0)).xyz;
		/// <summary>
		/// For a singular matrix this returns the zero matrix that Matrix4x4.inverse gives when
		/// inversion fails, while the package divides by the zero determinant and yields non-finite
		/// values.
		/// </summary>
		public static float4x4 inverse(float4x4 m) => ((Matrix4x4)m).inverse;
	}

	// Axis-aligned box (center and half size), as Mesh.bounds.ToAABB() gives it.
	[Serializable]
	public struct AABB
	{
		public float3 Center, Extents;
		public float3 Size => Extents * 2;
		public float3 Min => Center - Extents;
		public float3 Max => Center + Extents;
		public override string ToString() => $"AABB(Center:{Center}, Extents:{Extents})";
	}

	public static class AABBExtensions
	{
		public static AABB ToAABB(this Bounds bounds) => new AABB { Center = bounds.center, Extents = bounds.extents };
		public static Bounds ToBounds(this AABB aabb) => new Bounds(aabb.Center, aabb.Size);
	}
}
