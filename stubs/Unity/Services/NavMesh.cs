// Stand-in for Unity's navigation module (UnityEngine.AI: NavMesh, NavMeshData, NavMeshDataInstance, NavMeshHit):
// a NavMesh is the set of walkable triangles added; SamplePosition finds the nearest point on them.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public class NavMeshData : Object
	{
		internal readonly Vector3[] vertices;
		internal readonly int[] triangles;
		internal NavMeshData(Vector3[] vertices, int[] triangles) { this.vertices = vertices; this.triangles = triangles; }
	}

	public struct NavMeshDataInstance
	{
		internal int id;
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; internal set; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;
		internal static readonly Dictionary<int, NavMeshData> added = new Dictionary<int, NavMeshData>();
		static int lastId;

		public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
		{
			added[++lastId] = navMeshData;
			return new NavMeshDataInstance { id = lastId };
		}

		// A default or already removed handle is ignored.
		public static void RemoveNavMeshData(NavMeshDataInstance handle) => added.Remove(handle.id);

		// Nearest point on any added triangle within maxDistance (all triangles are one walkable area).
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = default(NavMeshHit);
			float best = maxDistance * maxDistance;
			bool found = false;
			foreach (NavMeshData d in added.Values)
				for (int i = 0; i + 2 < d.triangles.Length; i += 3)
				{
					Vector3 q = Closest(sourcePosition, d.vertices[d.triangles[i]], d.vertices[d.triangles[i + 1]], d.vertices[d.triangles[i + 2]]);
					float dx = q.x - sourcePosition.x, dy = q.y - sourcePosition.y, dz = q.z - sourcePosition.z;
					float dist = dx * dx + dy * dy + dz * dz;
					if (dist <= best) { best = dist; found = true; hit.position = q; }
				}
			return found;
		}

		// Closest point to p on triangle abc (Ericson, Real-Time Collision Detection 5.1.5).
		static Vector3 Closest(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f) return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}
	}
}
