// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform, ScriptableObject): plain working replacement for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#pragma warning disable SYSLIB0050 // FieldInfo.IsNotSerialized: [NonSerialized] marks the engine's own bookkeeping

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		[NonSerialized] internal int id = NewId();
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName = "";

		internal static int NewId() => ++nextId;
		public virtual string name { get => objName; set => objName = value; }
		public int GetInstanceID() => id;

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object x, Object y) =>
			x is null ? y is null || y.destroyed : y is null ? x.destroyed : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => !(o == null);
		public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T c = Instantiate(original);
			Transform t = (c as GameObject)?.transform ?? (c as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return c;
		}

		// Destroyed at the end of the frame.
		public static void Destroy(Object obj) { if (!(obj is null)) EngineHost.toDestroy.Add(obj); }
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
		// Objects of the loaded scenes on active GameObjects (prefabs left out), in creation order.
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			EngineHost.objects.Where(g => !g.destroyed && g.activeInHierarchy && !g.IsPrefab).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Here the root of the hierarchy is kept even when target is a child, while Unity
			// applies DontDestroyOnLoad only to root GameObjects and warns for others.
			if (go != null) go.transform.root.gameObject.kept = true;
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true, kept, prefab;
		/// <summary>
		/// Any string is accepted as a tag here, with no check, while Unity throws when the
		/// assigned tag is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false) { foreach (Type t in components) AddComponent(t); }
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			Attach(rect ? new RectTransform() : new Transform());
			EngineHost.objects.Add(this);
		}

		internal void Attach(Component c) { c.go = this; components.Add(c); if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb); }
		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
		// Prefabs (EngineHost.MakePrefab) are assets: no messages, kept over scene loads.
		internal bool IsPrefab => transform.root.gameObject.prefab;

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			if (value) EngineHost.Awaken(this);
			else EngineHost.StopCoroutinesIn(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			if (t == typeof(RectTransform) || t == typeof(Transform))
			{
				if (t == typeof(RectTransform) && !(transform is RectTransform)) { SwapToRect(); return transform; }
				return null;
			}
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.type == typeof(RectTransform)) { if (!(transform is RectTransform)) SwapToRect(); }
				else if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(t, true);
			Attach(c);
			if (c is MonoBehaviour) EngineHost.Awaken(this);
			return c;
		}

		// UI components need a RectTransform: the plain Transform is replaced, keeping place and hierarchy.
		void SwapToRect()
		{
			Transform old = transform;
			var rt = new RectTransform { lp = old.lp, lr = old.lr, ls = old.ls, parentT = old.parentT };
			rt.children.AddRange(old.children);
			foreach (Transform ch in rt.children) ch.parentT = rt;
			if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			rt.go = this;
			components[0] = rt;
			old.destroyed = true;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			void Walk(GameObject g) { if (!includeInactive && !g.activeInHierarchy) return; list.AddRange(g.components.OfType<T>()); foreach (Transform c in g.transform.children) Walk(c.gameObject); }
			Walk(this);
			return list.ToArray();
		}
		/// <summary>
		/// Inactive GameObjects up the chain are searched too, while Unity's GetComponentInParent
		/// without includeInactive returns only components on active GameObjects.
		/// </summary>
		public T GetComponentInParent<T>() { for (Transform t = transform; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; } return default; }

		// Calls the named method (any visibility, no arguments) on every MonoBehaviour of this object.
		public void SendMessage(string methodName)
		{
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray()) EngineHost.Send(mb, methodName);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }
		public string tag { get => go.tag; set => go.tag = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type t) => go.GetComponent(t);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string methodName) => go.SendMessage(methodName);
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field, so changing it sends no OnEnable or OnDisable, while Unity's enabled
		/// property sends those messages when the value changes.
		/// </summary>
		public bool enabled = true;
		public bool isActiveAndEnabled => enabled && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in EngineHost.coroutines) if (c.owner == this) c.done = true; }
		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		/// <summary>
		/// Only the constructor runs and no Awake or OnEnable is sent, while Unity sends both to a
		/// newly created ScriptableObject.
		/// </summary>
		public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public Matrix4x4 localToWorldMatrix => parentT == null ? Matrix4x4.TRS(lp, lr, ls) : parentT.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
		public Vector3 position
		{
			get => parentT == null ? lp : parentT.localToWorldMatrix.MultiplyPoint3x4(lp);
			set => lp = parentT == null ? value : parentT.worldToLocalMatrix.MultiplyPoint3x4(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? lr : parentT.rotation * lr;
			set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			for (Transform t = p; t != null; t = t.parentT) if (t == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 s = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(s.x != 0 ? ws.x / s.x : 0, s.y != 0 ? ws.y / s.y : 0, s.z != 0 ? ws.z / s.z : 0);
			}
			if (go != null) EngineHost.Awaken(go);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		// A name, or a path of names separated by '/', among the children (not deeper descendants per step).
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		/// <summary>
		/// A root transform always reports 0 here and SetSiblingIndex leaves it alone, while Unity
		/// orders root objects within their scene.
		/// </summary>
		public int GetSiblingIndex() => parentT?.children.IndexOf(this) ?? 0;
		public void SetSiblingIndex(int i) { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(Math.Clamp(i, 0, parentT.children.Count), this); }
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	// UI transform: anchors, pivot and size in the parent's rect (the screen for a root).
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);

		Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		// Where anchoredPosition (0,0) lies in the parent's local space.
		Vector2 AnchorRef
		{
			get
			{
				if (!(parentT is RectTransform)) return Vector2.zero;
				Rect pr = ParentRect;
				return new Vector2(pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x), pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}
		public Vector2 anchoredPosition
		{
			get { Vector2 r = AnchorRef; return new Vector2(lp.x - r.x, lp.y - r.y); }
			set { Vector2 r = AnchorRef; lp = new Vector3(r.x + value.x, r.y + value.y, lp.z); }
		}
		public Vector2 offsetMin
		{
			get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
			set { Vector2 o = value - offsetMin; sizeDelta -= o; anchoredPosition += new Vector2(o.x * (1 - pivot.x), o.y * (1 - pivot.y)); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
			set { Vector2 o = value - offsetMax; sizeDelta += o; anchoredPosition += new Vector2(o.x * pivot.x, o.y * pivot.y); }
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	// Object.Instantiate: deep copy of a hierarchy. Engine components copy all their state; project scripts copy
	// what Unity serializes (public or [SerializeField] fields of serializable types). References to objects inside
	// the copied hierarchy (also inside arrays, lists, serializable classes and delegate targets) point at the copies.
	static class Cloner
	{
		static readonly Assembly engine = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (srcGo == null)
			{
				var o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(original.GetType());
				o.id = Object.NewId();
				CopyFields(original, o, map);
				o.name = original.name + "(Clone)";
				return o;
			}
			var pairs = new List<(Component, Component)>();
			EngineHost.batch++;
			GameObject root;
			try
			{
				root = Tree(srcGo, map, pairs);
				root.name = srcGo.name + "(Clone)";
				foreach (var (s, d) in pairs) CopyFields(s, d, map);
				if (parent != null) root.transform.SetParent(parent, worldStays);
				else { root.transform.lp = srcGo.transform.position; root.transform.lr = srcGo.transform.rotation; }
			}
			finally { EngineHost.batch--; }
			EngineHost.Awaken(root);
			return (Object)map[original];
		}

		static GameObject Tree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, src.transform is RectTransform) { active = src.active, tag = src.tag, layer = src.layer };
			map[src] = go;
			foreach (Component c in src.components)
			{
				Component d = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
				if (!(c is Transform)) go.Attach(d);
				map[c] = d;
				pairs.Add((c, d));
			}
			foreach (Transform ch in src.transform.children)
			{
				GameObject cg = Tree(ch.gameObject, map, pairs);
				cg.transform.parentT = go.transform;
				go.transform.children.Add(cg.transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool all = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && (all || Serialized(f)))
						f.SetValue(dst, Value(f.GetValue(src), map));
			}
		}

		static bool Serialized(FieldInfo f) => !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == engine) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			return !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object Value(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string) return v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (v is Delegate d) return Delegate.Combine(d.GetInvocationList().Select(x =>
				x.Target is Object ot && map.TryGetValue(ot, out object nt) ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x).ToArray());
			if (v is Array a)
			{
				Array c = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(Value(a.GetValue(i), map), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var c = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) c.Add(Value(x, map));
				return c;
			}
			if (v is IDictionary dict && t.IsGenericType)
			{
				var c = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict) c[e.Key] = Value(e.Value, map);
				return c;
			}
			if (t.IsValueType)
			{
				if (t.Assembly == engine) return v;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(v, Value(f.GetValue(v), map));
				return v;
			}
			if (t.Assembly != engine && !SerializableType(t)) return v;
			object n = Activator.CreateInstance(t, true);
			CopyFields(v, n, map);
			return n;
		}
	}
}
