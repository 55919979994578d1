// Stand-in for Unity's entity package (Unity.Entities: World, EntityManager, EntityQuery, EntityCommandBuffer):
// plain working replacement for this project's scripts. Each entity keeps its components, shared components and
// buffers (as List<T>) boxed in one Dictionary<Type, object>.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Core;

namespace Unity.Entities
{
	public class World
	{
		public static World DefaultGameObjectInjectionWorld { get; set; }
		public string Name;
		internal TimeData Time;
		// Bumped on every change of which entities exist or which component types they have; queries cache on it.
		internal int StructureVersion;
		// slots[index] holds the live entity's components (null when free); index 0 stays Entity.Null.
		readonly List<Dictionary<Type, object>> slots = new List<Dictionary<Type, object>> { null };
		readonly List<int> versions = new List<int> { 0 };
		readonly Stack<int> free = new Stack<int>();
		internal readonly Dictionary<Type, ComponentSystemBase> systems = new Dictionary<Type, ComponentSystemBase>();

		public World(string name) { Name = name; }
		public EntityManager EntityManager => new EntityManager(this);

		public T GetOrCreateSystem<T>() where T : ComponentSystemBase => (T)GetOrCreateSystem(typeof(T));
		internal ComponentSystemBase GetOrCreateSystem(Type t)
		{
			if (systems.TryGetValue(t, out var s)) return s;
			s = (ComponentSystemBase)Activator.CreateInstance(t, true);
			s.World = this;
			systems[t] = s;
			s.OnCreateInternal();
			return s;
		}

		internal Dictionary<Type, object> Data(Entity e) =>
			e.Index > 0 && e.Index < slots.Count && versions[e.Index] == e.Version ? slots[e.Index] : null;

		internal Entity NewEntity(Dictionary<Type, object> data)
		{
			int i;
			StructureVersion++;
			if (free.Count > 0) { i = free.Pop(); versions[i]++; slots[i] = data; }
			else { i = slots.Count; slots.Add(data); versions.Add(1); }
			return new Entity { Index = i, Version = versions[i] };
		}

		internal void Free(Entity e) { slots[e.Index] = null; free.Push(e.Index); StructureVersion++; }

		// Live entities in index order.
		internal IEnumerable<Entity> All()
		{
			for (int i = 1; i < slots.Count; i++)
				if (slots[i] != null) yield return new Entity { Index = i, Version = versions[i] };
		}

		internal void Dispose()
		{
			foreach (var s in systems.Values) s.OnDestroyInternal();
			systems.Clear();
		}
	}

	public struct EntityManager : IEquatable<EntityManager>
	{
		readonly World world;
		internal EntityManager(World w) { world = w; }
		internal World World => world;

		public static bool operator ==(EntityManager a, EntityManager b) => a.world == b.world;
		public static bool operator !=(EntityManager a, EntityManager b) => a.world != b.world;
		public bool Equals(EntityManager o) => world == o.world;
		public override bool Equals(object o) => o is EntityManager m && world == m.world;
		public override int GetHashCode() => world?.GetHashCode() ?? 0;

		Dictionary<Type, object> D(Entity e) => world.Data(e) ?? throw new ArgumentException($"{e} does not exist.");
		object Need(Entity e, Type t) =>
			D(e).TryGetValue(t, out var v) ? v : throw new ArgumentException($"{e} has no component {t.Name}.");

		internal static object DefaultOf(Type t) =>
			typeof(IBufferElementData).IsAssignableFrom(t) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(t)) : Activator.CreateInstance(t);

		internal Entity Create(Dictionary<Type, object> data) => world.NewEntity(data);

		public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { Types = types };

		public Entity CreateEntity(EntityArchetype archetype) => CreateEntity(archetype.Types ?? new ComponentType[0]);
		public Entity CreateEntity(params ComponentType[] types)
		{
			var d = new Dictionary<Type, object>();
			foreach (var c in types) if (!d.ContainsKey(c.Type)) d[c.Type] = DefaultOf(c.Type);
			return world.NewEntity(d);
		}

		public bool HasComponent<T>(Entity entity) => world.Data(entity)?.ContainsKey(typeof(T)) == true;
		internal bool Exists(Entity entity) => world.Data(entity) != null;

		public bool AddComponent(Entity entity, ComponentType componentType)
		{
			var d = D(entity);
			if (d.ContainsKey(componentType.Type)) return false;
			d[componentType.Type] = DefaultOf(componentType.Type);
			world.StructureVersion++;
			return true;
		}
		public bool RemoveComponent<T>(Entity entity) { world.StructureVersion++; return D(entity).Remove(typeof(T)); }

		// Adding a component the entity already has just sets its value, as in Entities 0.x.
		public bool AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData => Put(entity, componentData);
		public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => (T)Need(entity, typeof(T));
		public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData { Need(entity, typeof(T)); D(entity)[typeof(T)] = componentData; }

		public bool AddSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => Put(entity, componentData);
		public T GetSharedComponentData<T>(Entity entity) where T : struct, ISharedComponentData => (T)Need(entity, typeof(T));
		public void SetSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData { Need(entity, typeof(T)); D(entity)[typeof(T)] = componentData; }

		bool Put(Entity e, object v)
		{
			var d = D(e);
			bool added = !d.ContainsKey(v.GetType());
			d[v.GetType()] = v;
			if (added) world.StructureVersion++;
			return added;
		}

		public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
		{
			var l = new List<T>();
			D(entity)[typeof(T)] = l;
			world.StructureVersion++;
			return new DynamicBuffer<T>(l);
		}
		public DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : struct, IBufferElementData => new DynamicBuffer<T>((List<T>)Need(entity, typeof(T)));

		public NativeArray<Entity> GetAllEntities(Allocator allocator = Allocator.Temp) => new NativeArray<Entity>(world.All().ToArray());

		public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) => new EntityQuery(world, requiredComponents.Select(c => c.Type), null);

		// Destroying an entity that has a LinkedEntityGroup destroys the whole group, as in Unity;
		// entities that no longer exist are skipped.
		public void DestroyEntity(Entity entity)
		{
			var d = world.Data(entity);
			if (d == null) return;
			world.Free(entity);
			if (d.TryGetValue(typeof(LinkedEntityGroup), out var g))
				foreach (var l in (List<LinkedEntityGroup>)g) DestroyEntity(l.Value);
		}
		public void DestroyEntity(NativeArray<Entity> entities) { for (int i = 0; i < entities.Length; i++) DestroyEntity(entities[i]); }
		public void DestroyEntity(EntityQuery entityQuery) { foreach (var e in entityQuery.Snapshot()) DestroyEntity(e); }

		// Copies the prefab (with its LinkedEntityGroup, if any), points Entity fields inside the group
		// (Parent, LinkedEntityGroup, component fields) at the copies and drops Prefab from the copies.
		public Entity Instantiate(Entity srcEntity)
		{
			var src = D(srcEntity);
			var group = src.TryGetValue(typeof(LinkedEntityGroup), out var g)
				? ((List<LinkedEntityGroup>)g).Select(l => l.Value).Where(Exists).ToList() : new List<Entity>();
			if (!group.Contains(srcEntity)) group.Insert(0, srcEntity);
			var map = new Dictionary<Entity, Entity>();
			var copies = new List<Dictionary<Type, object>>();
			foreach (var e in group)
			{
				var c = new Dictionary<Type, object>();
				foreach (var kv in world.Data(e))
					if (kv.Key != typeof(Prefab)) c[kv.Key] = kv.Value is System.Collections.IList l ? Activator.CreateInstance(l.GetType(), l) : kv.Value;
				copies.Add(c);
				map[e] = world.NewEntity(c);
			}
			foreach (var c in copies)
				foreach (var k in c.Keys.ToList())
				{
					if (c[k] is System.Collections.IList l) { for (int i = 0; i < l.Count; i++) l[i] = Remap(l[i], map); }
					else c[k] = Remap(c[k], map);
				}
			return map[srcEntity];
		}

		static object Remap(object boxed, Dictionary<Entity, Entity> map)
		{
			object copy = null;
			foreach (var f in boxed.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				if (f.FieldType == typeof(Entity) && map.TryGetValue((Entity)f.GetValue(boxed), out var to))
					f.SetValue(copy ??= System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(boxed), to); // a fresh box: the prefab keeps its values
			return copy ?? boxed;
		}
	}

	public class EntityQuery
	{
		readonly World world;
		internal readonly Type[] all, none;
		Type filterType;
		object filterValue;

		internal EntityQuery(World world, IEnumerable<Type> all, IEnumerable<Type> none)
		{
			this.world = world;
			this.all = all.Distinct().ToArray();
			this.none = (none ?? new Type[0]).Distinct().ToArray();
		}

		internal bool Matches(Dictionary<Type, object> d, bool useFilter = true)
		{
			if (d == null) return false;
			if (d.ContainsKey(typeof(Prefab)) && !all.Contains(typeof(Prefab))) return false;
			if (d.ContainsKey(typeof(Disabled)) && !all.Contains(typeof(Disabled))) return false;
			foreach (var t in all) if (!d.ContainsKey(t)) return false;
			foreach (var t in none) if (d.ContainsKey(t)) return false;
			return !useFilter || filterType == null || (d.TryGetValue(filterType, out var v) && v.Equals(filterValue));
		}

		List<Entity> matching;
		int matchingVersion = -1;
		// Entities matching the component types (filter not applied), cached until the world's structure changes.
		List<Entity> Matching()
		{
			if (matchingVersion != world.StructureVersion)
			{
				matching = world.All().Where(e => Matches(world.Data(e), false)).ToList();
				matchingVersion = world.StructureVersion;
			}
			return matching;
		}
		internal List<Entity> Snapshot() => filterType == null ? new List<Entity>(Matching()) : Matching().Where(e => Matches(world.Data(e))).ToList();
		internal bool IsEmptyIgnoreFilter => Matching().Count == 0;

		public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Snapshot().ToArray());
		public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData =>
			new NativeArray<T>(Snapshot().Select(e => (T)world.Data(e)[typeof(T)]).ToArray());
		// Writes back in the order ToComponentDataArray gave.
		public void CopyFromComponentDataArray<T>(NativeArray<T> componentDataArray) where T : struct, IComponentData
		{
			var list = Snapshot();
			if (list.Count != componentDataArray.Length) throw new ArgumentException("Array length does not match the query's entity count.");
			for (int i = 0; i < list.Count; i++) world.Data(list[i])[typeof(T)] = componentDataArray[i];
		}
		public int CalculateEntityCount() => Snapshot().Count;

		// A filter stays until it is set again or reset; setting one replaces the previous filter.
		public void SetSharedComponentFilter<T>(T sharedComponent1) where T : struct, ISharedComponentData { filterType = typeof(T); filterValue = sharedComponent1; }
		public void ResetFilter() { filterType = null; filterValue = null; }
	}

	public struct EntityCommandBuffer : IDisposable
	{
		internal List<Action<EntityManager>> commands;
		public EntityCommandBuffer(Allocator label) { commands = new List<Action<EntityManager>>(); }

		public void DestroyEntity(Entity e) => commands.Add(m => m.DestroyEntity(e));
		// The query is evaluated when the command is recorded (a snapshot of the entities matching it and its
		// filter now), not at playback: BulletsDestroyerSystem re-filters the same queries for each bullet inside
		// one loop and means each call to destroy that bullet's entities.
		public void DestroyEntity(EntityQuery entityQuery)
		{
			var list = entityQuery.Snapshot();
			commands.Add(m => { foreach (var e in list) m.DestroyEntity(e); });
		}

		public void Playback(EntityManager mgr)
		{
			var run = commands.ToArray();
			commands.Clear();
			foreach (var c in run) c(mgr);
		}
		public void Dispose() => commands?.Clear();
		public ParallelWriter AsParallelWriter() => new ParallelWriter { commands = commands };

		public struct ParallelWriter
		{
			internal List<Action<EntityManager>> commands;
			// Jobs run in order on one thread, so commands are kept in recording order.
			public void DestroyEntity(int sortKey, Entity e) => commands.Add(m => m.DestroyEntity(e));
		}
	}
}
