// Stand-in for Unity's Collections, Jobs, Burst and Core packages (NativeArray, Allocator, job attributes, JobHandle,
// BurstCompile, TimeData): plain working replacement for this project's scripts. Jobs run at once on the main thread.
using System;

namespace Unity.Collections
{
	public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

	// A managed array behind a struct: copies share the same elements, as with Unity's native memory.
	public struct NativeArray<T> : IDisposable where T : struct
	{
		internal T[] items;
		internal NativeArray(T[] items) { this.items = items; }
		public int Length => items?.Length ?? 0;
		public T this[int index] { get => items[index]; set => items[index] = value; }
		public void Dispose() { }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
}

namespace Unity.Jobs
{
	// Jobs complete when scheduled, so a handle carries nothing.
	public struct JobHandle { }
}

namespace Unity.Burst
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)] public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Core
{
	public readonly struct TimeData
	{
		public readonly double ElapsedTime;
		public readonly float DeltaTime;
		public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
	}
}
