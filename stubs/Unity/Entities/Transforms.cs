// Stand-in for Unity's Transforms package (Unity.Transforms components and the transform systems): plain working
// replacement for this project's scripts. Once a frame LocalToWorld is computed from Translation/Rotation/Scale/
// NonUniformScale and the Parent/LocalToParent chain.
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
	public struct Translation : IComponentData { public float3 Value; }
	public struct Rotation : IComponentData { public quaternion Value; }
	public struct Scale : IComponentData { public float Value; }
	public struct NonUniformScale : IComponentData { public float3 Value; }
	public struct Parent : IComponentData { public Entity Value; }
	public struct LocalToParent : IComponentData { public float4x4 Value; }
	public struct LocalToWorld : IComponentData { public float4x4 Value; }

	internal static class TransformSystem
	{
		internal static void Update(World w)
		{
			var done = new Dictionary<Entity, float4x4?>();
			foreach (var e in w.All()) Compute(w, e, done, 0);
		}

		// LocalToWorld of e (null when e has none or is a prefab/disabled entity), parents first.
		static float4x4? Compute(World w, Entity e, Dictionary<Entity, float4x4?> done, int depth)
		{
			if (done.TryGetValue(e, out var known)) return known;
			var d = w.Data(e);
			// A chain of more than 64 parents gives null here, so that ancestor's child is
			// computed as if it had no parent; Unity's transform systems set no such depth limit.
			if (d == null || !d.ContainsKey(typeof(LocalToWorld)) || d.ContainsKey(typeof(Prefab)) || d.ContainsKey(typeof(Disabled)) || depth > 64) return null;
			bool hasLocal = d.ContainsKey(typeof(Translation)) || d.ContainsKey(typeof(Rotation)) || d.ContainsKey(typeof(Scale)) || d.ContainsKey(typeof(NonUniformScale));
			float3 scale = new float3(1, 1, 1);
			if (d.TryGetValue(typeof(NonUniformScale), out var n)) scale = ((NonUniformScale)n).Value;
			if (d.TryGetValue(typeof(Scale), out var s)) scale = scale * ((Scale)s).Value;
			var local = float4x4.TRS(
				d.TryGetValue(typeof(Translation), out var t) ? ((Translation)t).Value : default,
				d.TryGetValue(typeof(Rotation), out var r) ? ((Rotation)r).Value : quaternion.identity, scale);
			float4x4? parent = d.TryGetValue(typeof(Parent), out var p) ? Compute(w, ((Parent)p).Value, done, depth + 1) : null;
			float4x4 result;
			if (parent != null)
			{
				if (d.ContainsKey(typeof(LocalToParent))) d[typeof(LocalToParent)] = new LocalToParent { Value = local };
				result = math.mul(parent.Value, local);
			}
			else result = hasLocal ? local : ((LocalToWorld)d[typeof(LocalToWorld)]).Value;
			d[typeof(LocalToWorld)] = new LocalToWorld { Value = result };
			return done[e] = result;
		}
	}
}
