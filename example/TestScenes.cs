// Host's part: the project's test scenes. `dotnet run --project example -- SCENE` builds scene 0 as that test scene:
// its one GameObject with the component, the inspector values and the prefab it reads, and what the scene wires (a
// ConnectButton for the connection tests). TestEffectsScene takes its mode after a colon (TestEffectsScene:Entity).
// A "Watch" object logs the state the scene's code changes but does not print itself (particles, entities, materials).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using TwoWorldsProject;

public static class TestScenes
{
	public static bool Build(string sceneName)
	{
		string[] name = sceneName.Split(':');
		TestMode mode = TestMode.Particles;
		if (name.Length > 1 && !Enum.TryParse(name[1], true, out mode)) return false;
		Action build = name[0] switch
		{
			"TestConnection" => Connection,
			"NetworkControllerNext" => ConnectionNext,
			"TestEffectsScene" => () => Effects(mode),
			"TestModelTester" => ModelTester,
			"TestSetup" => () => Setup(false),
			"UnitAnimatorSystem" => () => Setup(true),
			"TestGlow" => Glow,
			"TestMeshes" => Meshes,
			"TestData" => Data,
			_ => null
		};
		if (build == null) return false;
		EngineHost.RegisterScene(0, () => { Make.Reset(); build(); });
		return true;
	}

	// Connection tests: the stand-in server on this machine; the scene's button calls ConnectCommand.
	static void Connection()
	{
		var c = Make.Add<TestConnection>(Make.Go("TestConnection"), t =>
		{
			t.Host = "127.0.0.1";
			t.TcpPort = int.Parse(StartScene.Env("GAME_TCP_PORT", "9933"));
			t.zoneName = StartScene.Env("GAME_ZONE", "TwoWorlds");
		});
		Make.Btn("ConnectButton", Make.Rect("Canvas", null, 1280, 720), "Connect", c.ConnectCommand);
	}

	static void ConnectionNext()
	{
		var c = Make.Add<NetworkControllerNext>(Make.Go("NetworkControllerNext"), n => { n.serverIP = "127.0.0.1"; n.connectZone = StartScene.Env("GAME_ZONE", "TwoWorlds"); });
		Make.Btn("ConnectButton", Make.Rect("Canvas", null, 1280, 720), "Connect", c.ConnectCommand);
	}

	// explosion01: a scene effect (ParticlesController over two reporting particle systems); entityPrefab: a box with a
	// child (Entity) or a flash disc (EntityFlash), every part tagged with IdBulletComponent.
	static void Effects(TestMode mode)
	{
		GameObject explosion = Make.Go("Explosion01");
		var systems = new ParticleSystem[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject p = Make.Go("Explosion01_particles" + i, explosion.transform);
			systems[i] = p.AddComponent<ParticleSystem>();
			var main = systems[i].main;
			main.duration = i + 1;
			main.loop = mode == TestMode.LoopParticles;
			p.AddComponent<ParticlesCallbacks>();
		}
		Make.Add<ParticlesController>(explosion, c => c.particles = systems);
		GameObject prefab;
		if (mode == TestMode.EntityFlash)
			prefab = Make.Data(Make.Data(Make.Mesh(Make.Prefab("Flash"), Make.Disc(), Make.Mat("flash")), new BulletFlashComponent()), new Scale());
		else
		{
			prefab = Make.Mesh(Make.Prefab("Cube"), Make.Box(1, 1, 1), Make.Mat("cube"));
			IdBullet(Make.Mesh(Make.Go("Top", prefab.transform, new Vector3(0, 1, 0)), Make.Box(0.5f, 0.5f, 0.5f), Make.Mat("cube")));
		}
		IdBullet(prefab);
		Make.Add<TestEffectsScene>(Make.Go("TestEffectsScene"), t => { t.explosion01 = explosion; t.entityPrefab = prefab; t.mode = mode; t.playTime = 2f; });
		Watch(mode == TestMode.Entity ? () => "entities " + string.Join(" ", Q(typeof(LinkedEntityGroup), typeof(Translation)).Select(e => At(Em.GetComponentData<Translation>(e).Value)))
			: mode == TestMode.EntityFlash ? () => "flashes " + string.Join(" ", Q(typeof(BulletFlashComponent), typeof(Scale)).Select(e => "scale " + F(Em.GetComponentData<Scale>(e).Value, 0.1f)))
			: () => "particles " + string.Join(" ", systems.Select(s => s.gameObject.name + (s.gameObject.activeSelf ? (s.isPlaying ? " playing" : " stopped") : " off"))));
	}

	// IdBulletComponent is a shared component, carried by the generic authoring like the others.
	static void IdBullet(GameObject go) => go.AddComponent<AuthoringComponent<IdBulletComponent>>();

	// modelPrefab: a root that leans with the speed (no sway, so only the speed shows) and an arm that swings on attack
	// and dissolves.
	static void ModelTester()
	{
		Material material = Make.Mat("monster"), dissolve = Make.Mat("monster_dissolve");
		GameObject root = Make.Mesh(Make.Prefab("Model"), Make.Box(2, 2, 2), material);
		Make.Data(root, new PlayerModelAnimatorComponent { height = 0.2f, rotateLimit = 0.3f });
		Make.Data(root, new CurrentSpeedComponent { maxSpeed = 1f });
		GameObject arm = Make.Mesh(Make.Go("Arm", root.transform, new Vector3(0, 1.5f, 0)), Make.Box(0.4f, 0.4f, 2.5f), material);
		Make.Data(arm, new MonsterAtackAnimatorComponent { point0 = 0f, qoint0 = 0.3f, roint0 = 0.8f, point1 = 1.2f, qoint1 = 0.6f, roint1 = -0.6f, point2 = -1.2f, qoint2 = -0.8f, roint2 = -0.3f, segment0Time = 0.2f, segment1Time = 0.2f, segment2Time = 0.3f, speed = 1f });
		Make.Data(arm, new DissolveComponent { dissolveSpeed = 1f });
		Make.Data(arm, new MaterialIndexComponent());
		Make.Add<TestModelTester>(Make.Go("TestModelTester"), t => { t.modelPrefab = root; t.monsterMaterial = material; t.monsterDessolveMaterial = dissolve; });
		Watch(() => "attack " + string.Join(" ", Q(typeof(MonsterAtackAnimatorComponent), typeof(Rotation)).Select(e => (Em.GetComponentData<MonsterAtackAnimatorComponent>(e).isActive ? "on" : "off") + " yaw " + F(Yaw(Em.GetComponentData<Rotation>(e).Value), 0.4f))),
			() => "dissolve " + string.Join(" ", Q(typeof(DissolveComponent), typeof(RenderMesh)).Select(e => (Em.GetComponentData<DissolveComponent>(e).isActive ? "on" : "off") + " material " + Em.GetSharedComponentData<RenderMesh>(e).material.name + " level " + F(Em.GetSharedComponentData<RenderMesh>(e).material.GetFloat("_DissLevel"), 0.1f))),
			() => "speed " + string.Join(" ", Q(typeof(CurrentSpeedComponent), typeof(Rotation)).Select(e => { var s = Em.GetComponentData<CurrentSpeedComponent>(e); var q = Em.GetComponentData<Rotation>(e).Value.value; return "x " + F(s.xDirection, 1) + " z " + F(s.zDirection, 1) + " lean x " + F(2 * q.x, 0.05f) + " z " + F(2 * q.z, 0.05f); })));
	}

	// TestSetup: 5 copies of a box prefab one unit apart; the UnitAnimatorSystem scene gives the prefab a
	// UnitAnimatorComponent, so the system swings each copy up and down about its root.
	static void Setup(bool animated)
	{
		GameObject prefab = Make.Mesh(Make.Prefab("Unit"), Make.Box(0.8f, 0.8f, 0.8f), Make.Mat("unit"));
		if (animated) Make.Data(prefab, new UnitAnimatorComponent { shift = 0.5f, frequency = 2f });
		Make.Add<TestSetup>(Make.Go("TestSetup"), t => { t.prefab = prefab; t.instanceCount = 5; });
		Watch(() => "copies at " + string.Join(" ", Q(typeof(Parent), typeof(LocalToWorld)).Select(e => At(Em.GetComponentData<LocalToWorld>(e).Value.c3.xyz, animated ? 0.25f : 0.01f))));
	}

	static void Glow()
	{
		GameObject tower = Make.Mesh(Make.Prefab("Tower"), Make.Box(2, 3, 2), Make.Mat("tower"));
		Make.Mesh(Make.Go("Top", tower.transform, new Vector3(0, 3, 0)), Make.Box(2.6f, 0.4f, 2.6f), Make.Mat("tower_glow"));
		Make.Add<TestGlow>(Make.Go("TestGlow"), t => t.towerPrefab = tower);
		Watch(Rendered);
	}

	static void Meshes()
	{
		Make.Add<TestMeshes>(Make.Go("TestMeshes"), t =>
		{
			typeof(TestMeshes).GetField("enemyMesh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(t, Make.Box(1, 2, 1));
			typeof(TestMeshes).GetField("enemyMaterial", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(t, Make.Mat("enemy"));
		});
		Watch(Rendered);
	}

	// TestData logs its rotation every frame while isActive; the scene's toggle switches it.
	static void Data()
	{
		GameObject go = Make.Go("TestData");
		go.transform.rotation = Quaternion.Euler(0, 90, 0);
		var data = Make.Add<TestData>(go, d => d.isActive = true);
		var toggle = Make.Rect("TestDataActive", Make.Rect("Canvas", null, 1280, 720)).gameObject.AddComponent<Toggle>();
		toggle.isOn = true;
		toggle.onValueChanged.AddListener(on => data.isActive = on);
	}

	// Entities with a RenderMesh: mesh, material, place and bounds.
	static string Rendered() => "rendered " + string.Join(", ", Q(typeof(RenderMesh), typeof(Translation)).Select(e =>
	{
		RenderMesh r = Em.GetSharedComponentData<RenderMesh>(e);
		string bounds = Em.HasComponent<RenderBounds>(e) ? " extents " + At(Em.GetComponentData<RenderBounds>(e).Value.Extents) : "";
		return r.mesh.name + "/" + r.material.name + " at " + At(Em.GetComponentData<Translation>(e).Value) + bounds + (Em.HasComponent<Parent>(e) ? " (child)" : "");
	}));

	static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;

	static Entity[] Q(params ComponentType[] types)
	{
		NativeArray<Entity> a = Em.CreateEntityQuery(types).ToEntityArray(Allocator.Temp);
		Entity[] r = Enumerable.Range(0, a.Length).Select(i => a[i]).ToArray();
		a.Dispose();
		return r;
	}

	static float Yaw(quaternion q) => 2 * math.atan2(q.value.y, q.value.w);
	static string F(float v, float step) => (MathF.Round(v / step) * step + 0f).ToString("0.##", CultureInfo.InvariantCulture);
	static string At(float3 p, float step = 0.01f) => "(" + F(p.x, step) + ", " + F(p.y, step) + ", " + F(p.z, step) + ")";

	static void Watch(params Func<string>[] probes) => Make.Add<TestWatch>(Make.Go("Watch"), w => w.probes = probes);
}

// Logs a probe's text each time it changes, after the frame's scripts and ECS systems ran.
public class TestWatch : MonoBehaviour
{
	public Func<string>[] probes;
	string[] last;

	void LateUpdate()
	{
		last ??= new string[probes.Length];
		for (int i = 0; i < probes.Length; i++)
		{
			string s = probes[i]();
			if (s != last[i]) Debug.Log("[watch] " + (last[i] = s));
		}
	}
}
