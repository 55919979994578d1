// Stand-in for Unity's entity package (Unity.Entities Entities.ForEach for ComponentSystem and SystemBase,
// IJobForEach / IJobForEachWithEntity jobs): plain working replacement for this project's scripts. Everything runs
// at once on the main thread over a snapshot of the matching entities; ref parameters are written back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
	// ComponentSystem.Entities: the lambda's component types are required, WithAllReadOnly adds more.
	public struct EntityQueryBuilder
	{
		readonly ComponentSystemBase system;
		readonly Type[] all;
		internal EntityQueryBuilder(ComponentSystemBase system, Type[] all) { this.system = system; this.all = all; }

		EntityQueryBuilder With(params Type[] t) => new EntityQueryBuilder(system, all.Concat(t).ToArray());
		public EntityQueryBuilder WithAllReadOnly<T0>() => With(typeof(T0));
		public EntityQueryBuilder WithAllReadOnly<T0, T1>() => With(typeof(T0), typeof(T1));
		public EntityQueryBuilder WithAllReadOnly<T0, T1, T2>() => With(typeof(T0), typeof(T1), typeof(T2));

		public delegate void F_D<T0>(ref T0 c0) where T0 : struct, IComponentData;
		public delegate void F_DD<T0, T1>(ref T0 c0, ref T1 c1) where T0 : struct, IComponentData where T1 : struct, IComponentData;
		public delegate void F_DDDD<T0, T1, T2, T3>(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3)
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData;
		public delegate void F_DDDDDD<T0, T1, T2, T3, T4, T5>(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5)
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData where T5 : struct, IComponentData;

		internal static void Each(ComponentSystemBase system, IEnumerable<Type> types, Action<World, Entity> body)
		{
			var w = system.World;
			var q = system.Query(types, null);
			// The snapshot is taken before any lambda runs, and each entity is matched again just
			// before its turn, so one that stopped matching during the loop is skipped. This
			// differs from Unity, where changing entities structurally inside a running
			// ComponentSystem ForEach is not allowed.
			foreach (var e in q.Snapshot()) if (q.Matches(w.Data(e))) body(w, e);
		}
		void Each(Action<World, Entity> body, params Type[] types) => Each(system, all.Concat(types), body);

		public void ForEach<T0>(F_D<T0> action) where T0 : struct, IComponentData =>
			Each((w, e) => { var c0 = Ecs.Get<T0>(w, e); action(ref c0); Ecs.Set(w, e, c0); }, typeof(T0));
		public void ForEach<T0, T1>(F_DD<T0, T1> action) where T0 : struct, IComponentData where T1 : struct, IComponentData =>
			Each((w, e) =>
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e);
				action(ref c0, ref c1);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1);
			}, typeof(T0), typeof(T1));
		public void ForEach<T0, T1, T2, T3>(F_DDDD<T0, T1, T2, T3> action)
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData =>
			Each((w, e) =>
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e); var c3 = Ecs.Get<T3>(w, e);
				action(ref c0, ref c1, ref c2, ref c3);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2); Ecs.Set(w, e, c3);
			}, typeof(T0), typeof(T1), typeof(T2), typeof(T3));
		public void ForEach<T0, T1, T2, T3, T4, T5>(F_DDDDDD<T0, T1, T2, T3, T4, T5> action)
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData where T5 : struct, IComponentData =>
			Each((w, e) =>
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e);
				var c3 = Ecs.Get<T3>(w, e); var c4 = Ecs.Get<T4>(w, e); var c5 = Ecs.Get<T5>(w, e);
				action(ref c0, ref c1, ref c2, ref c3, ref c4, ref c5);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2); Ecs.Set(w, e, c3); Ecs.Set(w, e, c4); Ecs.Set(w, e, c5);
			}, typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
	}

	// SystemBase lambdas: V = by value (an Entity parameter gets the entity), R = ref, I = in.
	public delegate void RI<T0, T1>(ref T0 t0, in T1 t1);
	public delegate void VRI<T0, T1, T2>(T0 t0, ref T1 t1, in T2 t2);

	// SystemBase.Entities: the lambda runs when Run/Schedule/ScheduleParallel is called.
	public struct ForEachLambdaJobDescription
	{
		readonly ComponentSystemBase system;
		readonly Type[] all;
		readonly Action run;
		internal ForEachLambdaJobDescription(ComponentSystemBase system, Type[] all, Action run) { this.system = system; this.all = all; this.run = run; }

		/// <summary>
		/// Returns the description unchanged, because nothing is compiled with Burst here.
		/// </summary>
		public ForEachLambdaJobDescription WithoutBurst() => this;
		public ForEachLambdaJobDescription WithAll<T0>() => new ForEachLambdaJobDescription(system, all.Append(typeof(T0)).ToArray(), run);

		static T V<T>(World w, Entity e) => typeof(T) == typeof(Entity) ? (T)(object)e : Ecs.Get<T>(w, e);
		ForEachLambdaJobDescription Body(Action<World, Entity> body, params Type[] types)
		{
			var s = system;
			var query = all.Concat(types.Where(t => t != typeof(Entity))).ToArray();
			// Building the description runs nothing: the query and body are kept in the closure
			// until Run, Schedule or ScheduleParallel calls it. Each call of those runs the whole
			// loop again.
			return new ForEachLambdaJobDescription(s, all, () => EntityQueryBuilder.Each(s, query, body));
		}

		public ForEachLambdaJobDescription ForEach<T0, T1>(RI<T0, T1> codeToRun) =>
			Body((w, e) => { var c0 = V<T0>(w, e); var c1 = V<T1>(w, e); codeToRun(ref c0, in c1); Ecs.Set(w, e, c0); }, typeof(T0), typeof(T1));
		public ForEachLambdaJobDescription ForEach<T0, T1, T2>(VRI<T0, T1, T2> codeToRun) =>
			Body((w, e) => { var c0 = V<T0>(w, e); var c1 = V<T1>(w, e); var c2 = V<T2>(w, e); codeToRun(c0, ref c1, in c2); Ecs.Set(w, e, c1); }, typeof(T0), typeof(T1), typeof(T2));

		public void Run() => run?.Invoke();
		/// <summary>
		/// Nothing is queued or added to the system's dependency: the loop has finished before this
		/// returns. In Unity the loop runs later as a job.
		/// </summary>
		public void Schedule() => run?.Invoke();
		/// <summary>
		/// The entities are visited one after another on the calling thread, unlike Unity, which
		/// spreads them over worker threads.
		/// </summary>
		public void ScheduleParallel() => run?.Invoke();
	}

	public interface IBaseJobForEach { }
	public interface IJobForEach<T0> : IBaseJobForEach where T0 : struct, IComponentData
	{ void Execute(ref T0 c0); }
	public interface IJobForEach<T0, T1> : IBaseJobForEach where T0 : struct, IComponentData where T1 : struct, IComponentData
	{ void Execute(ref T0 c0, ref T1 c1); }
	public interface IJobForEach<T0, T1, T2> : IBaseJobForEach where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData
	{ void Execute(ref T0 c0, ref T1 c1, ref T2 c2); }
	public interface IJobForEach<T0, T1, T2, T3> : IBaseJobForEach where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData
	{ void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3); }
	public interface IJobForEach<T0, T1, T2, T3, T4> : IBaseJobForEach where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData
	{ void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4); }
	public interface IJobForEach<T0, T1, T2, T3, T4, T5> : IBaseJobForEach where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData where T5 : struct, IComponentData
	{ void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5); }
	public interface IJobForEachWithEntity<T0> : IBaseJobForEach where T0 : struct, IComponentData
	{ void Execute(Entity entity, int index, ref T0 c0); }

	// job.Schedule(system, deps) runs Execute over the entities having every Execute type and every
	// [RequireComponentTag] type and none of the [ExcludeComponent] types, and returns a finished handle.
	public static class JobForEachExtensions
	{
		/// <summary>
		/// dependsOn is ignored, and the default handle comes back after every Execute call has
		/// run. In Unity the job runs later and the handle has to be completed.
		/// </summary>
		public static JobHandle Schedule<T>(this T jobData, ComponentSystemBase system, JobHandle dependsOn = default) where T : struct, IBaseJobForEach { Execute(jobData, system); return default; }
		public static void Run<T>(this T jobData, ComponentSystemBase system) where T : struct, IBaseJobForEach => Execute(jobData, system);

		static void Execute<T>(T job, ComponentSystemBase system) where T : struct, IBaseJobForEach
		{
			var iface = typeof(T).GetInterfaces().First(i => i.IsGenericType && i.Name.StartsWith("IJobForEach"));
			var args = iface.GetGenericArguments();
			var require = typeof(T).GetCustomAttribute<RequireComponentTagAttribute>()?.TagComponents ?? new Type[0];
			var exclude = typeof(T).GetCustomAttribute<ExcludeComponentAttribute>()?.ExcludeComponents;
			var q = system.Query(args.Concat(require), exclude);
			string runner = (iface.GetGenericTypeDefinition() == typeof(IJobForEachWithEntity<>) ? "E" : "R") + args.Length;
			typeof(JobForEachExtensions).GetMethod(runner, BindingFlags.NonPublic | BindingFlags.Static)
				.MakeGenericMethod(args.Prepend(typeof(T)).ToArray())
				.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { job, system.World, q }, null);
		}

		static IEnumerable<Entity> Rows(World w, EntityQuery q) => q.Snapshot().Where(e => q.Matches(w.Data(e)));

		static void E1<J, T0>(J job, World w, EntityQuery q) where J : struct, IJobForEachWithEntity<T0> where T0 : struct, IComponentData
		{
			int i = 0;
			// The index counts the matching entities in snapshot order from 0, so it only lines up
			// with Unity's query index when the entity order is the same.
			foreach (var e in Rows(w, q)) { var c0 = Ecs.Get<T0>(w, e); job.Execute(e, i++, ref c0); Ecs.Set(w, e, c0); }
		}
		static void R1<J, T0>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0> where T0 : struct, IComponentData
		{
			foreach (var e in Rows(w, q)) { var c0 = Ecs.Get<T0>(w, e); job.Execute(ref c0); Ecs.Set(w, e, c0); }
		}
		static void R2<J, T0, T1>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0, T1> where T0 : struct, IComponentData where T1 : struct, IComponentData
		{
			foreach (var e in Rows(w, q))
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e);
				job.Execute(ref c0, ref c1);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1);
			}
		}
		static void R3<J, T0, T1, T2>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0, T1, T2>
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData
		{
			foreach (var e in Rows(w, q))
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e);
				job.Execute(ref c0, ref c1, ref c2);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2);
			}
		}
		static void R4<J, T0, T1, T2, T3>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0, T1, T2, T3>
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData
		{
			foreach (var e in Rows(w, q))
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e); var c3 = Ecs.Get<T3>(w, e);
				job.Execute(ref c0, ref c1, ref c2, ref c3);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2); Ecs.Set(w, e, c3);
			}
		}
		static void R5<J, T0, T1, T2, T3, T4>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0, T1, T2, T3, T4>
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData
		{
			foreach (var e in Rows(w, q))
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e); var c3 = Ecs.Get<T3>(w, e); var c4 = Ecs.Get<T4>(w, e);
				job.Execute(ref c0, ref c1, ref c2, ref c3, ref c4);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2); Ecs.Set(w, e, c3); Ecs.Set(w, e, c4);
			}
		}
		static void R6<J, T0, T1, T2, T3, T4, T5>(J job, World w, EntityQuery q) where J : struct, IJobForEach<T0, T1, T2, T3, T4, T5>
			where T0 : struct, IComponentData where T1 : struct, IComponentData where T2 : struct, IComponentData where T3 : struct, IComponentData where T4 : struct, IComponentData where T5 : struct, IComponentData
		{
			foreach (var e in Rows(w, q))
			{
				var c0 = Ecs.Get<T0>(w, e); var c1 = Ecs.Get<T1>(w, e); var c2 = Ecs.Get<T2>(w, e);
				var c3 = Ecs.Get<T3>(w, e); var c4 = Ecs.Get<T4>(w, e); var c5 = Ecs.Get<T5>(w, e);
				job.Execute(ref c0, ref c1, ref c2, ref c3, ref c4, ref c5);
				Ecs.Set(w, e, c0); Ecs.Set(w, e, c1); Ecs.Set(w, e, c2); Ecs.Set(w, e, c3); Ecs.Set(w, e, c4); Ecs.Set(w, e, c5);
			}
		}
	}
}
