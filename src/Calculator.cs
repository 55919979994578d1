/*
 * Static math, parsing and mesh helpers: IPv4 text checks, colour-to-hex conversion,
 * float3/Vector3 conversion, angles on the XZ plane, curve sampling and ballistic arcs.
 * CreatePathMesh lays out vertices as left/right pairs per row, and SetPathMeshPositions relies on
 * that pairing to bend the strip into an arc.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;


public static class Calculator
{
	public static bool IsIP(string data)
	{
		string[] parts = data.Split('.');
		if (parts.Length == 4)
		{
			for (int i = 0; i < 4; i++)
			{
				string part = parts[i];
				if (part.Length > 0)
				{
					int number;
					if (int.TryParse(part, out number))
					{
						if (number < 0 || number > 255)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public static bool IsListContain(List<int> list, int value)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if(list[i] == value)
			{
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Alpha is ignored; (1, 0.5, 0) gives "#ff8000".
	/// </summary>
	public static string ColorToHex(Color color)
    {
		return "#" + FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b);
    }


	/// <summary>
	/// Values at or below 0 give "00" and at or above 1 give "ff"; otherwise the value is scaled by
	/// 256 and truncated, so 0.5 becomes 128 = 8·16 + 0, "80". Both digits stay within 0–15.
	/// </summary>
	public static string FloatToHex(float value)
	{
		if(value <= 0)
        {
			return "00";
        }
		if(value >= 1)
        {
			return "ff";
        }
		int intValue = (int)(value * 256);
		int high = intValue / 16;
		int low = intValue - high * 16;
		return IntToHex(high) + IntToHex(low);
    }


	/// <summary>
	/// Maps 0–15 to one lowercase hex digit; any other value falls through to "f".
	/// </summary>
	public static string IntToHex(int value)
    {
		if(value == 0)
        {
			return "0";
        }
		if (value == 1)
		{
			return "1";
		}
		if (value == 2)
		{
			return "2";
		}
		if (value == 3)
		{
			return "3";
		}
		if (value == 4)
		{
			return "4";
		}
		if (value == 5)
		{
			return "5";
		}
		if (value == 6)
		{
			return "6";
		}
		if (value == 7)
		{
			return "7";
		}
		if (value == 8)
		{
			return "8";
		}
		if (value == 9)
		{
			return "9";
		}
		if (value == 10)
		{
			return "a";
		}
		if (value == 11)
		{
			return "b";
		}
		if (value == 12)
		{
			return "c";
		}
		if (value == 13)
		{
			return "d";
		}
		if (value == 14)
		{
			return "e";
		}
		return "f";
	}


	public static Vector3 Float3ToVector3(float3 value)
    {
		return new Vector3(value.x, value.y, value.z);
    }


	public static float3 Vector3ToFloat3(Vector3 value)
	{
		return new float3(value.x, value.y, value.z);
	}


	/// <summary>
	/// Linear blend with t unclamped: t = 0.25 gives 0.75a + 0.25b, and t outside 0–1 extrapolates.
	/// </summary>
	public static float3 Interpolate(float3 a, float3 b, float t)
    {
		return a * (1 - t) + b * t;
    }


	public static float3 AngleToVector(float angle)
    {
		return new float3(math.cos(angle), 0, math.sin(angle));
    }


	public static float Clamp(float value, float min, float max)
    {
		if(value < min)
        {
			value = min;
        }
		else if (value > max)
		{
			value = max;
		}
		return value;
    }


	/// <summary>
	/// Each index adds 45 degrees, starting at π/2 for index 0; only one wrap is applied, so index
	/// 7 gives π/4 while index 6 stays at exactly 2π.
	/// </summary>
	public static float DirectionIndexToAngle(int dirIndex)
	{
		float angle = dirIndex * Mathf.PI / 4 + Mathf.PI / 2;
		if (angle > 2 * Mathf.PI)
		{
			angle -= 2 * Mathf.PI;
		}
		return angle;
	}


	/// <summary>
	/// Solves origin.y + t·direction.y = 0 and returns the hit on y = 0; origin (0,10,0) with
	/// direction (0,-1,1) gives t = 10 and (0,0,10).
	/// </summary>
	public static float3 GetGroundRayIntersection(Ray ray)
	{
		float t = -1 * ray.origin.y / ray.direction.y;
		return new float3(ray.origin.x + ray.direction.x * t, 0, ray.origin.z + ray.direction.z * t);
	}


	public static float SampleBezierPoint(float p0, float p1, float p2, float p3, float t)
    {
		return (1 - t) * (1 - t) * (1 - t) * p0 + 3 * t * (1 - t) * (1 - t) * p1 + 3 * t * t * (1 - t) * p2 + t * t * t * p3;
    }


	/// <summary>
	/// Turns a unit XZ direction into an angle in [0, 2π), the inverse of AngleToVector.
	/// Non-negative z uses acos(x); negative z uses π − asin(z) when x &lt; 0, else 2π + asin(z).
	/// For example, (0,0,-1) gives 3π/2.
	/// </summary>
	public static float DirectionToAngle(float3 direction)
    {
		if(direction.z >= 0)
        {
			return math.acos(direction.x);
        }
		else
        {
			if(direction.x < 0)
            {
				return Mathf.PI - math.asin(direction.z);
            }
			return 2 * Mathf.PI + math.asin(direction.z);
        }
    }


	/// <summary>
	/// Wraps by a single 2π only: -0.5 becomes 2π − 0.5, but -7 stays negative.
	/// </summary>
	public static float NormalizeAngle(float angle)
	{
		if (angle > 2 * Mathf.PI)
		{
			return angle - 2 * Mathf.PI;
		}
		if (angle < 0)
		{
			return angle + 2 * Mathf.PI;
		}
		return angle;
	}


	/// <summary>
	/// Turns angle toward targetAngle by at most speed·deltaTime, taking the shorter way including
	/// across the 0/2π seam, and snaps to the target once the gap is below one step. Example with
	/// angle 0.1, target 6.0 and step 0.2: the seam gap is 0.383, shorter than 5.9. The angle
	/// therefore moves to -0.1, which wraps to 6.183.
	/// </summary>
	public static float GetNextAngle(float deltaTime, float angle, float targetAngle, float speed)
    {
		float moveAngle = speed * deltaTime;
		if (targetAngle > angle)
		{
			float fromUpper = targetAngle - angle;
			float fromDown = 2 * Mathf.PI - targetAngle + angle;
			if (math.min(fromUpper, fromDown) < moveAngle)
			{
				return targetAngle;
			}
			else
			{
				if (fromUpper < fromDown)
				{
					angle += moveAngle;
					return NormalizeAngle(angle);
				}
				else
				{
					angle -= moveAngle;
					return NormalizeAngle(angle);
				}
			}
		}
		else
		{
			float fromUpper = angle - targetAngle;
			float fromDown = 2 * Mathf.PI - angle + targetAngle;
			if (math.min(fromUpper, fromDown) < moveAngle)
			{
				return targetAngle;
			}
			else
			{
				if (fromUpper < fromDown)
				{
					angle -= moveAngle;
					return NormalizeAngle(angle);
				}
				else
				{
					angle += moveAngle;
					return NormalizeAngle(angle);
				}
			}
		}
	}


	/// <summary>
	/// Builds a flat XZ strip centred on x = 0 from z = 0 to length. Row i holds the left vertex at
	/// 2i and the right at 2i+1, with v = i/segments. Any segment count below 2 becomes 1, which
	/// also keeps the divisions nonzero.
	/// </summary>
	public static Mesh CreatePathMesh(float width, float length, int segments)
    {
		if(segments < 2)
        {
			segments = 1;
        }
		Mesh mesh = new Mesh();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		for (int i = 0; i < segments + 1; i++)
		{
			vertices.Add(new Vector3(-width / 2, 0, i * length / segments));
			vertices.Add(new Vector3(width / 2, 0, i * length / segments));
			uvs.Add(new Vector2(0, (float)i / segments));
			uvs.Add(new Vector2(1, (float)i / segments));
		}
		List<int> triangles = new List<int>();
		for (int i = 0; i < segments; i++)
		{
			// Both triangles are wound so RecalculateNormals gives +Y normals.
			triangles.Add(2 * i + 1);
			triangles.Add(2 * i);
			triangles.Add(2 * (i + 1));
			triangles.Add(2 * (i + 1) + 1);
			triangles.Add(2 * i + 1);
			triangles.Add(2 * (i + 1));
		}

		mesh.SetVertices(vertices);
		mesh.SetTriangles(triangles, 0);
		mesh.SetUVs(0, uvs);
		mesh.RecalculateNormals();

		return mesh;
	}


	/// <summary>
	/// Both branches reduce to v·t − force·t²/2, so the split yields one continuous curve; with v =
	/// 10 and force = 10, the apex is at t = 1 with height 5, and t = 2 gives 0.
	/// </summary>
	public static float GetBallisticPosition(float time, float startVerticalSpeed, float force)
    {
		// Past the apex the height falls symmetrically.
		float apexTime = startVerticalSpeed / force;
		if (time < apexTime)
        {
			return startVerticalSpeed * time - time * time * force / 2;
        }
		float fallTime = time - apexTime;
		return startVerticalSpeed * startVerticalSpeed / (2 * force) - fallTime * fallTime * force / 2;
	}


	/// <summary>
	/// Solves startHeight + v·T − force·T²/2 = 0 for v, so the arc lands at height 0; force 10, T 2
	/// and startHeight 5 give 7.5.
	/// </summary>
	public static float GetBallisticStartVerticalSpeed(float force, float totalTime, float startHeight)
    {
		return force * totalTime / 2 - startHeight / totalTime;
	}


	/// <summary>
	/// Only the length of target is used, so the arc always runs along local +Z. Row i sits at
	/// i/(count−1) of that length, at the height reached after the same fraction of the flight
	/// time. The first row is at startHeight and the last at 0, and each row keeps its half-width
	/// from the right vertex.
	/// </summary>
	public static void SetPathMeshPositions(Mesh mesh, float3 target, float startHeight, float speed, float force)
    {
		Vector3[] vertices = mesh.vertices;
		int count = vertices.Length / 2;
		float step = math.length(target) / (speed * (count - 1));
		float positionStep = step * speed;
		float time = math.length(target) / speed;
		float startVerticalSpeed = GetBallisticStartVerticalSpeed(force, time, startHeight);
		for (int i = 0; i < count; i++)
		{
			float t = step * i;
			float height = startHeight + GetBallisticPosition(t, startVerticalSpeed, force);
			float x = vertices[2 * i + 1].x;
			vertices[2 * i] = new Vector3(-x, height, positionStep * i);
			vertices[2 * i + 1] = new Vector3(x, height, positionStep * i);
		}
		mesh.vertices = vertices;
	}
}
