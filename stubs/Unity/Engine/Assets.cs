// Stand-in for the Unity engine's assets and renderer-side components (UnityEngine.Mesh, Material, Shader, Texture,
// Texture2D, RenderTexture, Sprite, Gradient, Camera, MeshFilter, MeshRenderer, AudioClip, AudioSource, AudioListener,
// ParticleSystem) and SuperBlur.SuperBlurBase: plain working replacement for this project's scripts; GPU, renderer and
// audio device are plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];

		public Bounds bounds { get; set; }
		public int vertexCount => verts.Length;
		/// <summary>
		/// Setting vertices also recalculates the bounds here; in Unity only assigning triangles
		/// does that.
		/// </summary>
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
		public int[] triangles { get => (int[])tris.Clone(); set { tris = (int[])value.Clone(); RecalculateBounds(); } }
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		/// <summary>
		/// The submesh index is ignored here, so the triangles replace the whole mesh, unlike
		/// Unity, which sets that submesh only.
		/// </summary>
		public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
		public void SetTriangles(int[] triangles, int submesh) => this.triangles = triangles;
		/// <summary>
		/// Only channel 0 is stored here; Unity also keeps the other UV channels.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = default; return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
		// Area-weighted face normals summed per vertex.
		public void RecalculateNormals()
		{
			norms = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 n = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
				for (int k = 0; k < 3; k++) norms[tris[i + k]] += n;
			}
			for (int i = 0; i < norms.Length; i++) norms[i] = norms[i].normalized;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source)
		{
			shader = source.shader; mainTexture = source.mainTexture; name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
		}
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		/// <summary>
		/// True here only for names already set on this material, unlike Unity, which checks the
		/// shader's properties.
		/// </summary>
		public bool HasProperty(string name) => floats.ContainsKey(name) || colors.ContainsKey(name);
		public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
		public void SetFloat(string name, float value) => floats[name] = value;
		public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
		public void SetColor(string name, Color value) => colors[name] = value;
	}

	// Pixels are kept in memory (clear until written).
	public class Texture : Object
	{
		internal int w, h;
		internal Color[] pixels;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		internal Color[] Pixels => pixels != null && pixels.Length == w * h ? pixels : pixels = new Color[w * h];
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { w = width; h = height; }
		public Color GetPixel(int x, int y) => Pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = c; }
		public Color[] GetPixels() => (Color[])Pixels.Clone();
		public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
		/// <summary>
		/// Does nothing here; in Unity it uploads the pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth argument is ignored here; in Unity it sets the depth buffer's bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
		/// <summary>
		/// pixelsPerUnit is ignored here, unlike Unity, where it sets the sprite's size in world
		/// units.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
	}

	[Serializable]
	public class Gradient { }

	public class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5;
		public bool orthographic;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public RenderTexture targetTexture;

		public Camera() { all.Add(this); }
		// The first enabled active camera tagged "MainCamera".
		public static Camera main
		{
			get { all.RemoveAll(c => c.destroyed); return all.FirstOrDefault(c => c.go != null && c.enabled && c.go.activeInHierarchy && !c.go.IsPrefab && c.go.tag == "MainCamera"); }
		}
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;

		// From the near plane through the screen point, by the camera's place, rotation and field of view.
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float nx = 2 * pos.x / pixelWidth - 1, ny = 2 * pos.y / pixelHeight - 1;
			Quaternion r = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + r * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane), r * Vector3.forward);
			float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			var d = new Vector3(nx * tan * aspect, ny * tan, 1);
			return new Ray(transform.position + r * (d * nearClipPlane), r * d);
		}
		/// <summary>
		/// Always uses the perspective projection here, even when orthographic is set, unlike
		/// Unity.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector3((c.x / (c.z * tan * aspect) + 1) / 2 * pixelWidth, (c.y / (c.z * tan) + 1) / 2 * pixelHeight, c.z);
		}
		// Nothing is drawn: the target gets the background colour.
		public void Render() { if (targetTexture != null) Array.Fill(targetTexture.Pixels, backgroundColor); }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Gives the shared mesh itself here; in Unity, reading mesh gives this filter its own
		/// copy.
		/// </summary>
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true, receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public Material[] sharedMaterials = new Material[0];
		public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
		/// <summary>
		/// Gives the shared material itself here; in Unity, reading material gives this renderer
		/// its own copy.
		/// </summary>
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
		/// <summary>
		/// The mesh's own bounds, not moved by the transform, unlike Unity, whose Renderer.bounds
		/// are in world space.
		/// </summary>
		public Bounds bounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
	}

	public class MeshRenderer : Renderer { }

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	// Plays for the clip's length (1 s without a clip) in unscaled time, or until Stop; looping plays until Stop.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, maxDistance = 500, minDistance = 1, spatialBlend;
		public bool loop, mute, playOnAwake = true;
		[NonSerialized] bool playing;
		[NonSerialized] float startedAt;
		public bool isPlaying => playing && go != null && go.activeInHierarchy && (loop || Time.unscaledTime - startedAt < (clip != null ? clip.length : 1f));
		public void Play() { playing = true; startedAt = Time.unscaledTime; }
		public void Stop() => playing = false;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
		public static bool pause { get; set; }
	}

	public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

	// Plays for main.duration in scaled time (main.loop, off by default here: until Stop). When it stops playing on an active object,
	// main.stopAction is applied next frame: Callback sends OnParticleSystemStopped to the object's scripts.
	public class ParticleSystem : Component
	{
		static readonly List<ParticleSystem> running = new List<ParticleSystem>();
		float duration = 5;
		bool loop;
		[NonSerialized] float elapsed;
		[NonSerialized] bool playing, stopping;
		ParticleSystemStopAction stopAction;

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem p) { ps = p; }
			public float duration { get => ps.duration; set => ps.duration = value; }
			public bool loop { get => ps.loop; set => ps.loop = value; }
			public ParticleSystemStopAction stopAction { get => ps.stopAction; set => ps.stopAction = value; }
		}

		public MainModule main => new MainModule(this);
		public bool isPlaying => playing;
		public bool isStopped => !playing && !stopping;

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
			{
				p.playing = true; p.stopping = false; p.elapsed = 0;
				if (!running.Contains(p)) running.Add(p);
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
				if (p.playing) { p.playing = false; p.stopping = true; }
		}

		internal static void Tick()
		{
			foreach (ParticleSystem p in running.ToArray())
			{
				if (p.destroyed || !p.go.activeInHierarchy) { p.playing = p.stopping = false; running.Remove(p); continue; }
				if (p.stopping) { p.stopping = false; running.Remove(p); p.Stopped(); continue; }
				p.elapsed += Time.deltaTime;
				if (p.playing && !p.loop && p.elapsed >= p.duration) { p.playing = false; p.stopping = true; }
			}
		}

		void Stopped()
		{
			switch (stopAction)
			{
				case ParticleSystemStopAction.Callback: go.SendMessage("OnParticleSystemStopped"); break;
				case ParticleSystemStopAction.Disable: go.SetActive(false); break;
				case ParticleSystemStopAction.Destroy: Destroy(go); break;
			}
		}
	}
}

namespace SuperBlur
{
	using UnityEngine;

	// Box blur of the source's pixels (iterations passes of the given radius) written into the destination.
	public class SuperBlurBase : MonoBehaviour
	{
		public int radius = 2, iterations = 2;
		public float interpolation = 1;

		protected void Blur(Texture source, RenderTexture destination)
		{
			if (source == null || destination == null) return;
			int w = destination.width, h = destination.height;
			Color[] src = source.Pixels, img = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					img[y * w + x] = source.width * source.height == 0 ? default : src[(y * source.height / h) * source.width + x * source.width / w];
			Color[] orig = (Color[])img.Clone();
			for (int it = 0; it < iterations; it++)
				for (int pass = 0; pass < 2; pass++)
				{
					var next = new Color[w * h];
					for (int y = 0; y < h; y++)
						for (int x = 0; x < w; x++)
						{
							Color sum = default;
							for (int k = -radius; k <= radius; k++)
								sum += pass == 0 ? img[y * w + Math.Clamp(x + k, 0, w - 1)] : img[Math.Clamp(y + k, 0, h - 1) * w + x];
							next[y * w + x] = sum * (1f / (2 * radius + 1));
						}
					img = next;
				}
			for (int i = 0; i < img.Length; i++) img[i] = Color.Lerp(orig[i], img[i], interpolation);
			destination.pixels = img;
		}
	}
}
