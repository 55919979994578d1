// Stand-in for Unity's entity package (GameObject conversion: GameObjectConversionUtility, GameObjectConversionSettings,
// BlobAssetStore, and the authoring MonoBehaviour of [GenerateAuthoringComponent] components): plain working
// replacement for this project's scripts.
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
	// Unity generates one authoring MonoBehaviour per [GenerateAuthoringComponent] struct; here one generic class
	// stands for all of them: put AuthoringComponent<SpeedComponent> on a GameObject, fill Value, and conversion
	// gives the entity a SpeedComponent with that value.
	public class AuthoringComponent<T> : MonoBehaviour, IAuthoringComponent where T : struct
	{
		public T Value;
		Type IAuthoringComponent.ComponentType => typeof(T);
		object IAuthoringComponent.Boxed => Value;
	}

	internal interface IAuthoringComponent
	{
		Type ComponentType { get; }
		object Boxed { get; }
	}

	public class BlobAssetStore : IDisposable
	{
		public void Dispose() { }
	}

	public class GameObjectConversionSettings
	{
		public World DestinationWorld;
		public BlobAssetStore BlobAssetStore;
		public static GameObjectConversionSettings FromWorld(World destinationWorld, BlobAssetStore blobAssetStore) =>
			new GameObjectConversionSettings { DestinationWorld = destinationWorld, BlobAssetStore = blobAssetStore };
	}

	public static class GameObjectConversionUtility
	{
		// Every GameObject of the hierarchy becomes an entity tagged Prefab with LocalToWorld, Translation and
		// Rotation (world values on the root, local ones below), NonUniformScale when the scale is not 1 (as Unity's
		// conversion does; it never adds Scale), Parent/LocalToParent below the root, Disabled when inactive,
		// RenderMesh + RenderBounds from a RenderMeshAuthoring or a MeshFilter + MeshRenderer (first material), and one component per AuthoringComponent<T>.
		// The root gets a LinkedEntityGroup listing them all (root first). The result is a prefab for Instantiate.
		public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
		{
			var manager = settings.DestinationWorld.EntityManager;
			var group = new List<Entity>();
			Entity rootEntity = Convert(manager, root.transform, Entity.Null, false, group);
			var linked = manager.AddBuffer<LinkedEntityGroup>(rootEntity);
			foreach (var e in group) linked.Add(e);
			return rootEntity;
		}

		static Entity Convert(EntityManager manager, Transform t, Entity parent, bool inactive, List<Entity> group)
		{
			bool isRoot = parent == Entity.Null;
			// The root's own active state is not looked at: a prefab is never part of the running scene.
			inactive |= !isRoot && !t.gameObject.activeSelf;
			Vector3 scale = t.localScale;
			var d = new Dictionary<Type, object>
			{
				[typeof(Prefab)] = new Prefab(),
				[typeof(LocalToWorld)] = new LocalToWorld { Value = float4x4.identity },
				[typeof(Translation)] = new Translation { Value = isRoot ? t.position : t.localPosition },
				[typeof(Rotation)] = new Rotation { Value = isRoot ? t.rotation : t.localRotation },
			};
			if (scale.x != 1 || scale.y != 1 || scale.z != 1) d[typeof(NonUniformScale)] = new NonUniformScale { Value = scale };
			if (!isRoot)
			{
				d[typeof(Parent)] = new Parent { Value = parent };
				d[typeof(LocalToParent)] = new LocalToParent { Value = float4x4.identity };
			}
			if (inactive) d[typeof(Disabled)] = new Disabled();
			foreach (var a in t.gameObject.GetComponents<IAuthoringComponent>()) d[a.ComponentType] = a.Boxed;
			var authoring = t.gameObject.GetComponent<RenderMeshAuthoring>();
			var filter = t.gameObject.GetComponent<MeshFilter>();
			var renderer = t.gameObject.GetComponent<MeshRenderer>();
			var mesh = authoring != null ? authoring.mesh : renderer != null ? filter?.sharedMesh : null;
			if (mesh != null)
			{
				d[typeof(RenderMesh)] = authoring != null
					? new RenderMesh { mesh = mesh, material = authoring.material, castShadows = UnityEngine.Rendering.ShadowCastingMode.On, receiveShadows = true, layer = t.gameObject.layer }
					: new RenderMesh { mesh = mesh, material = renderer.sharedMaterial, castShadows = renderer.shadowCastingMode, receiveShadows = renderer.receiveShadows, layer = t.gameObject.layer };
				d[typeof(RenderBounds)] = new RenderBounds { Value = mesh.bounds.ToAABB() };
			}
			Entity e = manager.Create(d);
			group.Add(e);
			for (int i = 0; i < t.childCount; i++) Convert(manager, t.GetChild(i), e, inactive, group);
			return e;
		}
	}
}
