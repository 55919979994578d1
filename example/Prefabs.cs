// Host's part: small helpers that make GameObjects, UI elements, placeholder art and the prefabs the scenes hand to
// the project's scripts. A prefab is an object under the scene's "Prefabs" holder, which the engine treats as a
// prefab asset: it runs no script itself, and Instantiate gives a live copy at the top level.
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Unity.Entities;
using Unity.Rendering;
using TwoWorldsProject;
using Object = UnityEngine.Object;

static class Make
{
	static Transform holder;

	public static GameObject Go(string name, Transform parent = null, Vector3 position = default)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		return go;
	}

	// Adds a component with its inspector values (inside a scene build Awake waits until the build is complete).
	public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
	{
		T c = go.AddComponent<T>();
		init?.Invoke(c);
		return c;
	}

	// The scene's holder of prefabs (a prefab asset for the engine: kept out of the scene, never run).
	public static Transform Prefabs()
	{
		if (holder == null) holder = EngineHost.MakePrefab(Go("Prefabs")).transform;
		return holder;
	}

	public static GameObject Prefab(string name) => Go(name, Prefabs());

	// UI
	public static RectTransform Rect(string name, Transform parent, float w = 100, float h = 30)
	{
		GameObject go = Go(name, parent);
		var rt = go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(w, h);
		return rt;
	}

	public static Text Label(string name, Transform parent, string text, Color? color = null)
	{
		Text t = Rect(name, parent).gameObject.AddComponent<Text>();
		t.text = text;
		t.color = color ?? Color.white;
		return t;
	}

	public static Image Img(string name, Transform parent, Color? color = null, float w = 100, float h = 30)
	{
		Image i = Rect(name, parent, w, h).gameObject.AddComponent<Image>();
		i.color = color ?? Color.white;
		i.sprite = Sprite(name);
		return i;
	}

	public static Button Btn(string name, Transform parent, string label, UnityAction onClick = null)
	{
		Image i = Img(name, parent);
		Button b = i.gameObject.AddComponent<Button>();
		if (label != null) Label(name + "Label", i.transform, label);
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	// A full-screen black Image that fades (FadeScreenController reads its Image in Awake).
	public static GameObject Fade(string name, Transform parent, float speed, float alpha)
	{
		Image i = Img(name, parent, new Color(0, 0, 0, alpha), 1280, 720);
		Add<FadeScreenController>(i.gameObject, f => f.speed = speed);
		return i.gameObject;
	}

	// A screen prefab with a title, a secondary text (UIReconnect) and one button.
	public static GameObject Screen(string name, string title, string button, bool reconnect)
	{
		GameObject go = Img(name, Prefabs(), new Color(0, 0, 0, 0.8f), 1280, 720).gameObject;
		Label(name + "Title", go.transform, title);
		if (reconnect) Add<UIReconnect>(go, r => r.secondaryText = Label(name + "Reason", go.transform, ""));
		Btn(name + "Button", go.transform, button);
		return go;
	}

	// Placeholder art
	public static Sprite Sprite(string name)
	{
		Sprite s = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	public static Material Mat(string name)
	{
		var m = new Material(Shader.Find("Standard")) { name = name };
		m.SetFloat("_DissLevel", 0f);
		return m;
	}

	public static AudioSource Audio(GameObject go, float seconds, bool loop = false)
	{
		return Add<AudioSource>(go, a => { a.clip = AudioClip.Create(go.name, (int)(44100 * seconds), 1, 44100, false); a.loop = loop; a.playOnAwake = false; });
	}

	public static Mesh Box(float x, float y, float z)
	{
		var m = new Mesh { name = "box" };
		var v = new Vector3[8];
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -x / 2 : x / 2, (i & 2) == 0 ? 0 : y, (i & 4) == 0 ? -z / 2 : z / 2);
		m.vertices = v;
		m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
		return m;
	}

	// A flat ring/disc of radius 0.5 on the ground (target areas and markers).
	public static Mesh Disc(int n = 16)
	{
		var m = new Mesh { name = "disc" };
		var v = new Vector3[n + 1];
		var t = new int[n * 3];
		for (int i = 0; i < n; i++)
		{
			float a = i * Mathf.PI * 2 / n;
			v[i + 1] = new Vector3(Mathf.Cos(a) * 0.5f, 0, Mathf.Sin(a) * 0.5f);
			t[3 * i] = 0; t[3 * i + 1] = i + 1; t[3 * i + 2] = (i + 1) % n + 1;
		}
		m.vertices = v;
		m.triangles = t;
		return m;
	}

	// ECS: a [GenerateAuthoringComponent] component and a mesh on a prefab object, converted by
	// GameObjectConversionUtility as the scene's authoring components would be.
	public static GameObject Data<T>(GameObject go, T value) where T : struct, IComponentData
	{
		go.AddComponent<AuthoringComponent<T>>().Value = value;
		return go;
	}

	public static GameObject Mesh(GameObject go, Mesh mesh, Material material)
	{
		var r = go.AddComponent<RenderMeshAuthoring>();
		r.mesh = mesh;
		r.material = material;
		return go;
	}

	// A new scene build drops the previous scene's prefabs (prefab assets are kept over scene loads).
	public static void Reset()
	{
		if (holder != null) Object.DestroyImmediate(holder.gameObject);
		holder = null;
	}
}

// The game scene's prefabs: the entity prefabs ServerDataProcessor converts (with the components its Init and Emit*
// methods look up on them and their children), the effect prefabs EffectsController plays by name and the audio
// sources SoundController plays by name.
static class GamePrefabs
{
	public static Material[] unitMaterials, dissolveMaterials;

	public static void Materials()
	{
		unitMaterials = new[] { Make.Mat("unit0"), Make.Mat("unit1"), Make.Mat("monster") };
		dissolveMaterials = new[] { Make.Mat("unit0_dissolve"), Make.Mat("unit1_dissolve"), Make.Mat("monster_dissolve") };
	}

	// A mesh part that dissolves in and out (ServerDataProcessor.AddGeoToEntity / ActionDissolveEffect).
	static GameObject Part(string name, Transform parent, Vector3 position, Mesh mesh, int material)
	{
		GameObject go = Make.Mesh(Make.Go(name, parent, position), mesh, unitMaterials[material]);
		Make.Data(go, new MaterialIndexComponent { index = material });
		return Make.Data(go, new DissolveComponent { dissolveSpeed = 1.5f });
	}

	// Root: bobbing animator fed with the speed (TransferSpeedToChildSystem); "Look" child: turned to the aim
	// (RotatePlayersSystem), carries the flash and the line target.
	public static GameObject Unit(int index)
	{
		GameObject root = Make.Prefab("Unit" + index);
		Make.Data(root, new PlayerModelAnimatorComponent { height = 0.2f, heightDelta = 0.1f, heightFrequency = 3f, rotateLimit = 0.3f, xAngleFrequency = 2f, xAngleDelta = 0.05f, zAngleFrequency = 2.5f, zAngleDelta = 0.05f });
		Make.Data(root, new CurrentSpeedComponent());
		GameObject look = Make.Go("Look", root.transform);
		Make.Data(look, new LookComponent());
		Make.Data(look, new RotateSpeedComponent { rotationSpeed = 6.28f });
		Make.Data(look, new PlayerTagComponent());
		Part("Body", look.transform, Vector3.zero, Make.Box(1.6f, 1.4f, 1.6f), index);
		Part("Gun", look.transform, new Vector3(0, 0.8f, 0.6f), Make.Box(0.3f, 0.3f, 0.9f), index);
		return root;
	}

	public static GameObject Monster()
	{
		GameObject root = Make.Prefab("Monster");
		Part("Body", root.transform, Vector3.zero, Make.Box(1.6f, 1.2f, 1.6f), 2);
		GameObject arm = Part("Arm", root.transform, new Vector3(0, 0.8f, 0), Make.Box(0.3f, 0.3f, 1.6f), 2);
		Make.Data(arm, new MonsterAtackAnimatorComponent { point0 = 0f, qoint0 = 0.3f, roint0 = 0.8f, point1 = 1.2f, qoint1 = 0.6f, roint1 = -0.6f, point2 = -1.2f, qoint2 = -0.8f, roint2 = -0.3f, segment0Time = 0.2f, segment1Time = 0.2f, segment2Time = 0.3f, speed = 1f });
		return root;
	}

	// Every part has a non-uniform scale, so the visual query (NonUniformScale) removes all of them on destruction.
	public static GameObject Tower(int type)
	{
		GameObject root = Make.Mesh(Make.Prefab("Tower" + type), Make.Box(1, 1, 1), Make.Mat("tower" + type));
		root.transform.localScale = new Vector3(2f, 3f + type, 2f);
		GameObject top = Make.Mesh(Make.Go("Top", root.transform, new Vector3(0, 1f, 0)), Make.Box(1, 1, 1), Make.Mat("tower_top"));
		top.transform.localScale = new Vector3(1.3f, 0.2f, 1.3f);
		return root;
	}

	public static GameObject Collectable(int type)
	{
		GameObject go = Make.Mesh(Make.Prefab("Collectable" + type), Make.Box(0.6f, 0.6f, 0.6f), Make.Mat("collectable" + type));
		go.transform.localPosition = new Vector3(0, 0.6f, 0);
		return Make.Data(go, new CollectableAnimatorComponent());
	}

	public static GameObject Bullet(int type)
	{
		GameObject go = Make.Mesh(Make.Prefab("Bullet" + type), Make.Box(1, 1, 1), Make.Mat("bullet" + type));
		go.transform.localScale = type == 0 ? new Vector3(0.15f, 0.15f, 0.6f) : new Vector3(0.4f, 0.4f, 0.7f);
		return go;
	}

	public static GameObject Flash(int type) => Make.Data(Make.Mesh(Make.Prefab("Flash" + type), Make.Disc(), Make.Mat("flash" + type)), new BulletFlashComponent());

	// Model 0 aims with a line (scaled to path width x line distance), model 1 with a ground circle.
	public static GameObject Target(int type)
	{
		var line = new Mesh { name = "line", vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(-0.5f, 0, 1), new Vector3(0.5f, 0, 1), new Vector3(0.5f, 0, 0) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
		return Make.Mesh(Make.Prefab("Target0" + type), type == 1 ? line : Make.Disc(), Make.Mat("target0" + type));
	}

	// An effect: ParticlesController over child particle systems that report their stop (ParticlesCallbacks).
	public static GameObject Effect(string name, float seconds)
	{
		GameObject root = Make.Prefab(name);
		var systems = new ParticleSystem[2];
		for (int i = 0; i < systems.Length; i++)
		{
			GameObject p = Make.Go(name + "_particles" + i, root.transform);
			systems[i] = p.AddComponent<ParticleSystem>();
			var main = systems[i].main;
			main.duration = seconds * (i + 1) / systems.Length;
			p.AddComponent<ParticlesCallbacks>();
		}
		Make.Add<ParticlesController>(root, c => c.particles = systems);
		return root;
	}

	public static GameObject Sound(string name, float seconds)
	{
		GameObject go = Make.Prefab(name);
		Make.Audio(go, seconds);
		return go;
	}
}
