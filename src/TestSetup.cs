/*
 * Converts a prefab into an entity once, then builds instanceCount root entities in a row along x
 * and parents a copy of the prefab entity to each one.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public class TestSetup : MonoBehaviour
{
    public GameObject prefab;
    public int instanceCount;
    EntityArchetype rootArchetype;
    EntityManager manager;
    GameObjectConversionSettings settings;
    Entity unit;

    // Start is called before the first frame update
    void Start()
    {
        
        manager = World.DefaultGameObjectInjectionWorld.EntityManager;
        settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld,null);
        // The converted entity works only as a template for Instantiate below.
        unit = GameObjectConversionUtility.ConvertGameObjectHierarchy(prefab, settings);
        // Parent components are added to the template so every instance already has them, and
        // Setup only has to set the Parent value.
        manager.AddComponentData(unit, new LocalToParent());
        manager.AddComponentData(unit, new Parent());
        rootArchetype = manager.CreateArchetype(typeof(Translation),
            typeof(Rotation), typeof(Scale),typeof(LocalToWorld));
        Setup();
    }

    private void Setup()
    {
        for(int i=0;i< instanceCount; i++)
        {
            Entity root = manager.CreateEntity(rootArchetype);
            manager.SetComponentData(root, new Scale { Value = 1.0f });
            // Roots are placed one unit apart, so root i sits at x = i.
            manager.SetComponentData(root, new Translation { Value = new float3(i, 0, 0) });
            Entity child = manager.Instantiate(unit);
            // Points the copy at its own root so that its transform follows that root.
            manager.SetComponentData(child, new Parent { Value = root });
        }
    }
}
