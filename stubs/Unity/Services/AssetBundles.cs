// Stand-in for Unity's asset bundle system (UnityEngine.AssetBundle, AssetBundleCreateRequest, AssetBundleRequest,
// AssetBundleManifest, TextAsset, Caching, Resources.UnloadUnusedAssets): a bundle is one JSON file
// { "assets": { "<name>": { "type": "<T>", ... } } } read with System.Text.Json; art is blank placeholder data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.AI;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text => content;
	}

	public class AssetBundleManifest : Object
	{
		internal readonly Dictionary<string, (Hash128 hash, string[] deps)> bundles = new Dictionary<string, (Hash128, string[])>();

		// An unknown bundle gives the invalid (all zero) hash.
		public Hash128 GetAssetBundleHash(string assetBundleName) => bundles.TryGetValue(assetBundleName, out var b) ? b.hash : default(Hash128);

		// Direct and indirect dependencies, each once.
		public string[] GetAllDependencies(string assetBundleName)
		{
			var all = new List<string>();
			var todo = new Stack<string>(new[] { assetBundleName });
			while (todo.Count > 0)
				if (bundles.TryGetValue(todo.Pop(), out var b))
					foreach (string d in b.deps)
						if (d != assetBundleName && !all.Contains(d)) { all.Add(d); todo.Push(d); }
			return all.ToArray();
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Caching
	{
		// The stand-in's bundle cache lives in memory and is usable from the start.
		public static bool ready => true;
	}

	public static class Resources
	{
		// Nothing is held outside the loaded bundles, so there is nothing to free.
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}
	}

	public class AssetBundle : Object
	{
		// Bundles loaded now, by source (file path or url): a second load of a loaded bundle fails, as in Unity.
		static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();

		readonly string source;
		readonly Dictionary<string, JsonElement> entries = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		AssetBundle(string src) { source = src; }

		internal static AssetBundle FromJson(byte[] json, string src)
		{
			if (loaded.ContainsKey(src))
			{
				Debug.LogError("The AssetBundle '" + src + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			var b = new AssetBundle(src) { name = Path.GetFileName(src) };
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					foreach (JsonProperty p in doc.RootElement.GetProperty("assets").EnumerateObject())
						b.entries[p.Name] = p.Value.Clone();
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to read AssetBundle '" + src + "': " + e.Message);
				return null;
			}
			loaded[src] = b;
			return b;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var req = new AssetBundleCreateRequest();
			string full = Path.GetFullPath(path);
			// The whole file is read and parsed before the request is returned. Any format Unity
			// writes for bundles fails in the JSON parse and gives a null bundle.
			if (File.Exists(full)) req.assetBundle = FromJson(File.ReadAllBytes(full), full);
			else Debug.LogError("Unable to open archive file: " + path);
			// The request is already done when it is returned, unlike Unity, where isDone becomes
			// true on a later frame.
			req.isDone = true;
			return req;
		}

		public T LoadAsset<T>(string name) where T : Object => Load(name) as T;

		public AssetBundleRequest LoadAssetAsync(string name) => Request(Load(name));

		public AssetBundleRequest LoadAssetAsync<T>(string name) => Request(Load(name) is T ? Load(name) : null);

		static AssetBundleRequest Request(Object asset)
		{
			// Already complete with its asset when it is returned. Unity finishes an asset request
			// on a later frame.
			return new AssetBundleRequest { asset = asset, isDone = true };
		}

		// The bundle object is destroyed (== null afterwards); with true the assets made from it are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (loaded.TryGetValue(source, out AssetBundle b) && ReferenceEquals(b, this)) loaded.Remove(source);
			if (unloadAllLoadedObjects) foreach (Object o in made.Values) if (!(o is null)) o.destroyed = true;
			entries.Clear();
			made.Clear();
			destroyed = true;
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle b in loaded.Values.ToList()) b.Unload(unloadAllObjects);
		}

		// Each asset is made once, on its first load, and the same object is returned afterwards.
		Object Load(string assetName)
		{
			if (assetName == null || !entries.TryGetValue(assetName, out JsonElement e)) return null;
			if (!made.TryGetValue(assetName, out Object o))
			{
				o = BundleAssets.Make(e);
				if (o != null) o.name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : Path.GetFileNameWithoutExtension(assetName);
				made[assetName] = o;
			}
			return o;
		}
	}

	// Makes engine objects and project ScriptableObjects from the bundle's JSON entries.
	static class BundleAssets
	{
		internal static Object Make(JsonElement e)
		{
			string type = e.GetProperty("type").GetString();
			switch (type)
			{
				case "TextAsset": return new TextAsset(Str(e, "text"));
				case "AssetBundleManifest":
					var m = new AssetBundleManifest();
					if (e.TryGetProperty("bundles", out JsonElement bs))
						foreach (JsonProperty p in bs.EnumerateObject())
							m.bundles[p.Name] = (p.Value.TryGetProperty("hash", out JsonElement h) ? Hash128.Parse(h.GetString()) : default(Hash128),
								p.Value.TryGetProperty("dependencies", out JsonElement d) ? d.EnumerateArray().Select(x => x.GetString()).ToArray() : new string[0]);
					return m;
				case "Mesh":
					var mesh = new Mesh();
					mesh.vertices = Vec3s(Floats(e, "vertices"));
					mesh.triangles = Ints(e, "triangles");
					float[] uv = Floats(e, "uv");
					mesh.uv = Enumerable.Range(0, uv.Length / 2).Select(i => new Vector2(uv[2 * i], uv[2 * i + 1])).ToArray();
					return mesh;
				case "Material":
					// Every material uses the Standard shader, and only the float properties named
					// in the JSON are set. Unity keeps the shader and all properties stored in the
					// bundle.
					var mat = new Material(Shader.Find("Standard"));
					if (e.TryGetProperty("floats", out JsonElement fs))
						foreach (JsonProperty p in fs.EnumerateObject()) mat.SetFloat(p.Name, p.Value.GetSingle());
					return mat;
				case "Texture2D": return new Texture2D(e.GetProperty("width").GetInt32(), e.GetProperty("height").GetInt32());
				case "NavMeshData": return new NavMeshData(Vec3s(Floats(e, "vertices")), Ints(e, "triangles"));
				default:
					Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).FirstOrDefault(x => x != null);
					if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t))
					{
						Debug.Log("Unknown asset type in bundle: " + type);
						return null;
					}
					var so = ScriptableObject.CreateInstance(t);
					if (e.TryGetProperty("fields", out JsonElement f)) Fill(so, f);
					return so;
			}
		}

		static string Str(JsonElement e, string key) => e.TryGetProperty(key, out JsonElement v) ? v.GetString() : null;
		static float[] Floats(JsonElement e, string key) => e.TryGetProperty(key, out JsonElement v) ? v.EnumerateArray().Select(x => x.GetSingle()).ToArray() : new float[0];
		static int[] Ints(JsonElement e, string key) => e.TryGetProperty(key, out JsonElement v) ? v.EnumerateArray().Select(x => x.GetInt32()).ToArray() : new int[0];
		static Vector3[] Vec3s(float[] f) => Enumerable.Range(0, f.Length / 3).Select(i => new Vector3(f[3 * i], f[3 * i + 1], f[3 * i + 2])).ToArray();

		// Sets the public fields named in the JSON object; fields not named keep their value.
		static void Fill(object target, JsonElement obj)
		{
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo fi = target.GetType().GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
				if (fi == null) Debug.Log("Bundle data: no public field '" + p.Name + "' in " + target.GetType().FullName);
				else fi.SetValue(target, Value(fi.FieldType, p.Value));
			}
		}

		static object Value(Type t, JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.GetString();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array a = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Value(et, items[i]), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Value(t.GetGenericArguments()[0], x));
				return list;
			}
			object o = Activator.CreateInstance(t);
			Fill(o, v);
			return o;
		}
	}
}
