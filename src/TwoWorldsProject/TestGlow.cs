/*
 * At Start, converts the towerPrefab hierarchy into an entity in the default ECS world and
 * instantiates one copy of it through the world's EntityManager.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Rendering;

namespace TwoWorldsProject
{
	//not using for now
	public class TestGlow : MonoBehaviour
	{
		public GameObject towerPrefab;
		EntityManager entityManager;
		GameObjectConversionSettings settings;
		Entity towerEntity;

		// Start is called before the first frame update
		void Start()
		{
			entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
			settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null);
			towerEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(towerPrefab, settings);
			entityManager.Instantiate(towerEntity);
		}
	}
}
