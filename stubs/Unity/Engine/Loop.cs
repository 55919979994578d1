// Stand-in for the Unity engine's player loop (UnityEngine.EngineHost is the host's handle on it; Time, coroutines,
// YieldInstruction, WaitForSeconds, WaitForEndOfFrame, AsyncOperation, UnityEngine.SceneManagement): plain working
// replacement that runs this project's scripts frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<GameObject> pendingAwake = new List<GameObject>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastReal = -1;
		static bool ecsStarted;
		internal static int batch, activeScene = -1, pendingScene = -1;

		/// <summary>Set by the ECS part: called once before the first frame (by Start, again after Reset).</summary>
		public static Action EcsStartup;
		/// <summary>Set by the ECS part: called once a frame after Updates and coroutines, before LateUpdate.</summary>
		public static Action EcsUpdate;
		/// <summary>True after Application.Quit.</summary>
		public static bool Quit { get; internal set; }
		/// <summary>What EventSystem.current.IsPointerOverGameObject() returns.</summary>
		public static bool PointerOverUI;
		/// <summary>Exceptions thrown by scripts (each is also logged, and the loop goes on, as in Unity).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

		/// <summary>Starts the ECS world (EcsStartup) if not started and loads the scene.</summary>
		public static void Start(int sceneIndex)
		{
			if (!ecsStarted) { ecsStarted = true; Guard(EcsStartup); }
			LoadNow(sceneIndex);
		}

		/// <summary>Runs one frame. deltaTime &lt; 0: the real time since the last frame (at most Time.maximumDeltaTime).</summary>
		public static void Step(float deltaTime = -1)
		{
			if (!ecsStarted) { ecsStarted = true; Guard(EcsStartup); }
			double now = clock.Elapsed.TotalSeconds;
			float d = deltaTime >= 0 ? deltaTime : lastReal < 0 ? 0.02f : (float)(now - lastReal);
			lastReal = now;
			d = Math.Min(d, Time.maximumDeltaTime);
			Time.frameCount++;
			Time.unscaledDeltaTime = d;
			Time.unscaledTime += d;
			Time.dt = d * Time.timeScale;
			Time.t += Time.dt;
			Input.NewFrame();

			RunStarts();
			Time.inFixed = true;
			while (Time.fixedT + Time.fixedDeltaTime <= Time.t)
			{
				Time.fixedT += Time.fixedDeltaTime;
				foreach (MonoBehaviour mb in behaviours.ToArray()) if (Live(mb) && mb.started) Send(mb, "FixedUpdate");
			}
			Time.inFixed = false;
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Live(mb) && mb.started) Send(mb, "Update");
			foreach (Coroutine c in coroutines.ToArray()) if (c.Ready()) c.Advance();
			Guard(EcsUpdate);
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Live(mb) && mb.started) Send(mb, "LateUpdate");
			ParticleSystem.Tick();
			foreach (Coroutine c in coroutines.ToArray()) if (c.endOfFrame && !c.done && c.OwnerLive) { c.endOfFrame = false; c.Advance(); }
			while (toDestroy.Count > 0) { Object o = toDestroy[0]; toDestroy.RemoveAt(0); DestroyNow(o); }
			coroutines.RemoveAll(c => c.done);
			behaviours.RemoveAll(b => b.destroyed);
			if (pendingScene >= 0) { int s = pendingScene; pendingScene = -1; LoadNow(s); }
		}

		/// <summary>Runs frames (about 60 a second, real time) for that long or until Application.Quit.</summary>
		public static void Run(float seconds)
		{
			var sw = Stopwatch.StartNew();
			while (!Quit && sw.Elapsed.TotalSeconds < seconds)
			{
				double start = sw.Elapsed.TotalSeconds;
				Step();
				double rest = start + 1 / 60.0 - sw.Elapsed.TotalSeconds;
				if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
			}
		}

		public static void KeyDown(KeyCode k) => Input.Press(k, true);
		public static void KeyUp(KeyCode k) => Input.Press(k, false);
		public static void SetMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
		public static void MouseButton(int b, bool down) => Input.Press(KeyCode.Mouse0 + b, down);
		public static void Scroll(float delta) => Input.nextScroll += delta;

		/// <summary>Marks a hierarchy as a prefab asset: no messages, not in the scene, kept over scene loads; Instantiate gives live copies.
		/// Mark it before adding scripts (or build it inside a scene builder).</summary>
		public static GameObject MakePrefab(GameObject go) { go.transform.root.gameObject.prefab = true; return go; }

		/// <summary>Destroys every object (prefabs and DontDestroyOnLoad ones too), stops coroutines and resets time, input,
		/// quit state and the loaded scene, so that a test can start over; the next Start calls EcsStartup again.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); pendingAwake.Clear();
			batch = 0; activeScene = pendingScene = -1; lastReal = -1; ecsStarted = false;
			Quit = false; PointerOverUI = false;
			Time.Reset(); Input.Reset(); PlayerPrefs.loaded = null; AudioListener.volume = 1;
		}

		internal static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.go.activeInHierarchy;

		static void RunStarts()
		{
			for (List<MonoBehaviour> todo; (todo = behaviours.Where(b => !b.started && Live(b)).ToList()).Count > 0;)
				foreach (MonoBehaviour mb in todo)
					if (!mb.started && Live(mb)) { mb.started = true; Send(mb, "Start"); }
		}

		static void LoadNow(int index)
		{
			if (!scenes.TryGetValue(index, out Action build))
			{
				Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.kept && !g.prefab) DestroyNow(g);
			activeScene = index;
			batch++;
			try { build(); }
			catch (Exception e) { LogException(e); }
			finally { batch--; }
			Awaken(null);
		}

		// Awake for the scripts of this object and its children that are active and not yet awake. Inside a scene
		// build or an Instantiate the calls wait until it is complete (null = run the waiting ones).
		internal static void Awaken(GameObject go)
		{
			if (go != null) pendingAwake.Add(go);
			if (batch > 0) return;
			while (pendingAwake.Count > 0)
			{
				GameObject g = pendingAwake[0];
				pendingAwake.RemoveAt(0);
				AwakeTree(g);
			}
		}

		static void AwakeTree(GameObject g)
		{
			if (g.destroyed || !g.activeInHierarchy || g.IsPrefab) return;
			foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
				if (!mb.awoken && !mb.destroyed && g.activeInHierarchy) { mb.awoken = true; Send(mb, "Awake"); }
			foreach (Transform c in g.transform.children.ToArray()) AwakeTree(c.gameObject);
		}

		internal static void StopCoroutinesIn(GameObject g)
		{
			foreach (Coroutine c in coroutines) if (!(c.owner is null) && !c.owner.go.activeInHierarchy) c.done = true;
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (Transform c in g.transform.children.ToArray()) DestroyNow(c.gameObject);
				foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				g.transform.parentT?.children.Remove(g.transform);
				g.transform.destroyed = true;
				g.destroyed = true;
				objects.Remove(g);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c) DestroyComponent(c);
			else o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.awoken) Send(mb, "OnDestroy");
				foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
			}
			c.destroyed = true;
			c.go.components.Remove(c);
		}

		internal static void ApplicationQuit()
		{
			if (Quit) return;
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.awoken) Send(mb, "OnApplicationQuit");
			Quit = true;
		}

		internal static Scene ActiveScene => new Scene(activeScene);
		internal static void RequestScene(int index) => pendingScene = index;

		// Unity messages: found by name on the script's class or its bases, any visibility, no parameters.
		internal static void Send(MonoBehaviour mb, string name)
		{
			Type type = mb.GetType();
			if (!magic.TryGetValue((type, name), out MethodInfo m))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				magic[(type, name)] = m;
			}
			if (m == null) return;
			try
			{
				object r = m.Invoke(mb, null);
				if (r is IEnumerator e) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		static void Guard(Action a)
		{
			try { a?.Invoke(); }
			catch (Exception e) { LogException(e); }
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!(owner is null) && !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, mec = owner is null };
			c.stack.Push(routine);
			coroutines.Add(c);
			c.Advance();
			return c;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		volatile bool done;
		public bool isDone { get => done; internal set => done = value; }
		public float progress => done ? 1 : 0;
	}

	// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested until it ends) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool mec, done, endOfFrame;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		int frame;
		float until = float.NegativeInfinity;
		AsyncOperation op;
		Coroutine inner;

		internal bool OwnerLive => owner is null || (!owner.destroyed && owner.go.activeInHierarchy);

		internal bool Ready()
		{
			if (done || endOfFrame) return false;
			if (!OwnerLive) { done = true; return false; }
			return Time.frameCount > frame && Time.time >= until && (op == null || op.isDone) && (inner == null || inner.done);
		}

		internal void Advance()
		{
			frame = Time.frameCount;
			until = float.NegativeInfinity; op = null; inner = null;
			while (!done)
			{
				if (stack.Count == 0) { done = true; return; }
				IEnumerator e = stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { EngineHost.LogException(ex); done = true; return; }
				if (!more) { stack.Pop(); continue; }
				switch (e.Current)
				{
					case IEnumerator nested: stack.Push(nested); continue;
					case WaitForSeconds w: until = Time.time + w.seconds; return;
					case WaitForEndOfFrame _: endOfFrame = true; return;
					case AsyncOperation a: op = a; return;
					case Coroutine c: inner = c; return;
					// MEC: a yielded float is the Timing.LocalTime to go on at (so -1 or 0 = the next frame).
					case float f when mec: until = f; return;
					default: return;
				}
			}
		}
	}

	public static class Time
	{
		internal static float t, dt, fixedT;
		internal static bool inFixed;
		public static float time => inFixed ? fixedT : t;
		public static float deltaTime => inFixed ? fixedDeltaTime : dt;
		public static float fixedTime => fixedT;
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1 / 3f;
		internal static void Reset() { t = dt = fixedT = 0; inFixed = false; unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly int index;
		internal Scene(int i) { index = i; }
		public int buildIndex => index;
		public bool IsValid() => index >= 0;
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => EngineHost.ActiveScene;
		// Loads at the end of the frame: objects not kept by DontDestroyOnLoad are destroyed, then the host's builder runs.
		public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestScene(sceneBuildIndex);
	}
}
