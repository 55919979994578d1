// Stand-in for Unity's entity package (Unity.Entities: Entity, component kinds, ComponentType, archetypes, buffers,
// attributes): plain working replacement for this project's scripts.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;

namespace Unity.Entities
{
	public struct Entity : IEquatable<Entity>
	{
		public int Index;
		public int Version;
		public static Entity Null => default;
		public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
		public static bool operator !=(Entity a, Entity b) => !(a == b);
		public bool Equals(Entity o) => this == o;
		public override bool Equals(object o) => o is Entity e && this == e;
		public override int GetHashCode() => Index * 397 ^ Version;
		public override string ToString() => $"Entity({Index}:{Version})";
	}

	public interface IComponentData { }
	public interface ISharedComponentData { }
	public interface IBufferElementData { }

	// Tags Unity puts on prefab entities and switched-off entities; both keep an entity out of every query.
	public struct Prefab : IComponentData { }
	public struct Disabled : IComponentData { }

	public struct LinkedEntityGroup : IBufferElementData
	{
		public Entity Value;
		public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e };
	}

	public struct ComponentType
	{
		public enum AccessMode { ReadWrite, ReadOnly }
		internal Type Type;
		public AccessMode AccessModeType;
		public static ComponentType ReadOnly<T>() => new ComponentType { Type = typeof(T), AccessModeType = AccessMode.ReadOnly };
		public static ComponentType ReadWrite<T>() => new ComponentType { Type = typeof(T) };
		public static implicit operator ComponentType(Type type) => new ComponentType { Type = type };
	}

	public struct EntityArchetype
	{
		internal ComponentType[] Types;
	}

	// A buffer is a List<T> stored on the entity; this struct is a view of it.
	public struct DynamicBuffer<T> where T : struct
	{
		internal List<T> list;
		internal DynamicBuffer(List<T> list) { this.list = list; }
		public int Length => list.Count;
		public T this[int i] { get => list[i]; set => list[i] = value; }
		public void Add(T item) => list.Add(item);
		// Same-size element types only (LinkedEntityGroup <-> Entity); gives a copy, which is all the code reads.
		public DynamicBuffer<U> Reinterpret<U>() where U : struct
		{
			var r = new List<U>(list.Count);
			for (int i = 0; i < list.Count; i++) { T x = list[i]; r.Add(Unsafe.As<T, U>(ref x)); }
			return new DynamicBuffer<U>(r);
		}
		public NativeArray<T> ToNativeArray(Allocator allocator) => new NativeArray<T>(list.ToArray());
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class UpdateAfterAttribute : Attribute { public Type SystemType; public UpdateAfterAttribute(Type systemType) { SystemType = systemType; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class UpdateBeforeAttribute : Attribute { public Type SystemType; public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; } }
	[AttributeUsage(AttributeTargets.Struct)]
	public sealed class RequireComponentTagAttribute : Attribute { public Type[] TagComponents; public RequireComponentTagAttribute(params Type[] tags) { TagComponents = tags; } }
	[AttributeUsage(AttributeTargets.Struct)]
	public sealed class ExcludeComponentAttribute : Attribute { public Type[] ExcludeComponents; public ExcludeComponentAttribute(params Type[] components) { ExcludeComponents = components; } }
	// Marks a component that gets an authoring MonoBehaviour; here that is AuthoringComponent<T> (see Conversion.cs).
	[AttributeUsage(AttributeTargets.Struct)]
	public sealed class GenerateAuthoringComponentAttribute : Attribute { }
}
