using Unity.Entities;
using Unity.Rendering;
using Unity.Transforms;
using Unity.Mathematics;
using UnityEngine;

namespace TwoWorldsProject
{
	//not using for now
	public class TestMeshes : MonoBehaviour
	{
		/// <summary>
		/// Creates one rendered entity by hand, without a GameObject.
		/// </summary>
		private EntityManager entityManager;

		[SerializeField]
		private Mesh enemyMesh;
		[SerializeField]
		private Material enemyMaterial;

		// Use this for initialization
		void Start()
		{
			// The default world must exist when Start runs.
			entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

			// we create an entity using the entity manager, with components specified in the archetype

			// this creates an archetype: Translation, Rotation, RenderMesh, RenderBounds, LocalToWorld
			EntityArchetype archetype = entityManager.CreateArchetype(
				typeof(Translation),
				typeof(Rotation),
				typeof(RenderMesh),
				typeof(RenderBounds),
				typeof(LocalToWorld)
			);

			// create the entity based on the archetype we created
			Entity entity = entityManager.CreateEntity(archetype);

			// replace the components with values
			entityManager.AddComponentData(entity, new Translation { Value = new float3(-3f, 0.5f, 5f) });
			// EulerXYZ takes radians, so 45 here is 45 radians, not 45 degrees.
			entityManager.AddComponentData(entity, new Rotation { Value = quaternion.EulerXYZ(new float3(0, 45, 0)) });

			// RenderMesh is a shared component, so it is set with AddSharedComponentData.
			entityManager.AddSharedComponentData(entity, new RenderMesh { mesh = enemyMesh, material = enemyMaterial });
			// Bounds are taken from the mesh so the entity is not culled wrongly.
			entityManager.AddComponentData(entity, new RenderBounds { Value = enemyMesh.bounds.ToAABB() });
		}
	}
}
