// Stand-in for Unity's entity package (Unity.Entities systems: ComponentSystem, JobComponentSystem, SystemBase,
// EntityCommandBufferSystem, default world start-up and per-frame update): plain working replacement for this
// project's scripts. It hooks into the engine loop through EngineHost.EcsStartup / EngineHost.EcsUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
	public abstract class ComponentSystemBase
	{
		public World World { get; internal set; }
		public ref readonly TimeData Time => ref World.Time;
		readonly Dictionary<string, EntityQuery> queries = new Dictionary<string, EntityQuery>();

		protected virtual void OnCreate() { }
		protected virtual void OnDestroy() { }
		internal void OnCreateInternal() => OnCreate();
		internal void OnDestroyInternal() => OnDestroy();
		internal abstract void Update();

		// As in Unity: a system whose queries all match nothing is skipped; one without queries always runs.
		internal bool ShouldRun => queries.Count == 0 || queries.Values.Any(q => !q.IsEmptyIgnoreFilter);

		protected EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => Query(componentTypes.Select(c => c.Type), null);

		// One query per component set and system, remembered for ShouldRun.
		internal EntityQuery Query(IEnumerable<Type> all, IEnumerable<Type> none)
		{
			none ??= new Type[0];
			string key = string.Join(",", all.Select(t => t.FullName).Distinct().OrderBy(n => n)) + "|" + string.Join(",", none.Select(t => t.FullName).Distinct().OrderBy(n => n));
			if (!queries.TryGetValue(key, out var q)) queries[key] = q = new EntityQuery(World, all, none);
			return q;
		}
	}

	public abstract class ComponentSystem : ComponentSystemBase
	{
		readonly EntityCommandBuffer postUpdateCommands = new EntityCommandBuffer(Allocator.TempJob);
		// Played back right after this system's OnUpdate.
		protected EntityCommandBuffer PostUpdateCommands => postUpdateCommands;
		protected EntityQueryBuilder Entities => new EntityQueryBuilder(this, new Type[0]);
		protected abstract void OnUpdate();
		internal override void Update()
		{
			if (!ShouldRun) return;
			try { OnUpdate(); }
			finally { postUpdateCommands.Playback(World.EntityManager); }
		}
	}

	public abstract class JobComponentSystem : ComponentSystemBase
	{
		protected abstract JobHandle OnUpdate(JobHandle inputDeps);
		internal override void Update() { if (ShouldRun) OnUpdate(default); }
	}

	public abstract class SystemBase : ComponentSystemBase
	{
		protected ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(this, new Type[0], null);
		protected abstract void OnUpdate();
		internal override void Update() { if (ShouldRun) OnUpdate(); }
	}

	public abstract class EntityCommandBufferSystem : ComponentSystemBase
	{
		readonly List<EntityCommandBuffer> pending = new List<EntityCommandBuffer>();
		public EntityCommandBuffer CreateCommandBuffer()
		{
			var b = new EntityCommandBuffer(Allocator.TempJob);
			pending.Add(b);
			return b;
		}
		// Jobs finish when scheduled, so there is nothing to wait for.
		public void AddJobHandleForProducer(JobHandle producerJob) { }
		internal override void Update()
		{
			var run = pending.ToArray();
			pending.Clear();
			foreach (var b in run) b.Playback(World.EntityManager);
		}
	}

	public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }

	internal static class Ecs
	{
		internal static T Get<T>(World w, Entity e) => (T)w.Data(e)[typeof(T)];
		internal static void Set<T>(World w, Entity e, T v)
		{
			var d = w.Data(e);
			if (d != null && d.ContainsKey(typeof(T))) d[typeof(T)] = v;
		}

		static List<ComponentSystemBase> order = new List<ComponentSystemBase>();

#pragma warning disable CA2255 // the hook must be set before the engine loop starts
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			UnityEngine.EngineHost.EcsStartup = Startup;
			UnityEngine.EngineHost.EcsUpdate = Update;
		}

		// Makes World.DefaultGameObjectInjectionWorld with every system class of the loaded assemblies (OnCreate
		// in update order); a second call replaces the world.
		internal static void Startup()
		{
			World.DefaultGameObjectInjectionWorld?.Dispose();
			var w = World.DefaultGameObjectInjectionWorld = new World("Default World");
			w.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
			order = Sort(SystemTypes()).Select(w.GetOrCreateSystem).ToList();
		}

		// Once a frame: every system in order, then the transform system, then the end-of-simulation command buffers.
		internal static void Update()
		{
			var w = World.DefaultGameObjectInjectionWorld;
			if (w == null) return;
			w.Time = new TimeData(UnityEngine.Time.time, UnityEngine.Time.deltaTime);
			foreach (var s in order) Guard(s.Update, s.GetType().Name);
			Guard(() => Unity.Transforms.TransformSystem.Update(w), "TransformSystem");
			Guard(w.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>().Update, "EndSimulationEntityCommandBufferSystem");
		}

		// Like Unity's player loop, an exception in one system is logged and the other systems still run.
		static void Guard(Action a, string name)
		{
			try { a(); }
			catch (Exception e) { UnityEngine.Debug.Log($"Exception in {name}: {e}"); }
		}

		// Non-abstract systems of the loaded assemblies and of the assemblies they reference (loaded here);
		// signed (framework/library) assemblies are skipped, the stand-in's own systems are run by Update itself.
		static IEnumerable<Type> SystemTypes()
		{
			var seen = new HashSet<string>();
			var found = new List<Assembly>();
			var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Append(Assembly.GetEntryAssembly()).Where(a => a != null));
			while (queue.Count > 0)
			{
				var a = queue.Dequeue();
				if (!seen.Add(a.FullName) || Signed(a.GetName())) continue;
				found.Add(a);
				foreach (var r in a.GetReferencedAssemblies())
					if (!seen.Contains(r.FullName) && !Signed(r))
						try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
			}
			return found.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(ComponentSystemBase).IsAssignableFrom(t) && t.Assembly != typeof(World).Assembly);
		}

		static bool Signed(AssemblyName n) => n.GetPublicKeyToken()?.Length > 0;

		// Name order, then moved so that every [UpdateAfter] target runs earlier and every [UpdateBefore] target later.
		static List<Type> Sort(IEnumerable<Type> types)
		{
			var left = types.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
			var after = left.ToDictionary(t => t, t => new HashSet<Type>());
			foreach (var t in left)
			{
				foreach (var a in t.GetCustomAttributes<UpdateAfterAttribute>(false)) if (after.ContainsKey(a.SystemType)) after[t].Add(a.SystemType);
				foreach (var b in t.GetCustomAttributes<UpdateBeforeAttribute>(false)) if (after.ContainsKey(b.SystemType)) after[b.SystemType].Add(t);
			}
			var result = new List<Type>();
			while (left.Count > 0)
			{
				var next = left.FirstOrDefault(t => after[t].All(result.Contains));
				if (next == null) { UnityEngine.Debug.Log("System order has a cycle: " + string.Join(", ", left.Select(t => t.Name))); next = left[0]; }
				result.Add(next);
				left.Remove(next);
			}
			return result;
		}
	}
}
