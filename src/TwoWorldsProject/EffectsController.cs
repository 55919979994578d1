/*
 * Keeps one pool of reusable effect instances per prefab in effects, looked up by that prefab's
 * GameObject name, and maps gameplay events such as destroyed items, collects, bullet hits,
 * monster hits and bullet finishes to fixed effect names. Start must run before any other call,
 * because it builds both the pool list and the name-to-index map. Bullet-linked effects return
 * their pool and instance indices, so callers can later move them through SetEffectPosition or
 * stop them through UnlinkEffect.
 */
using System.Collections.Generic;
using UnityEngine;

using Unity.Mathematics;
using Unity.Entities;

namespace TwoWorldsProject
{
public class EffectsController : MonoBehaviour
{
    public int poolSize;
    public GameObject[] effects;

    private List<PoolEffectClass> poolItems;
    private Dictionary<string, int> nameToIndex;

    void Start()
    {
        poolItems = new List<PoolEffectClass>();
        nameToIndex = new Dictionary<string, int>();

        for (int i = 0; i < effects.Length; i++)
        {
            // Dictionary.Add throws on a repeated prefab name, so each effect prefab needs a
            // distinct name. The stored index equals the pool's position in poolItems.
            nameToIndex.Add(effects[i].name, i);
            poolItems.Add(new PoolEffectClass(poolSize, effects[i], this));
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < poolItems.Count; i++)
        {
            poolItems[i].Clear();
        }
        poolItems.Clear();
    }

    private void Emit(string key, Vector3 position)
    {
        // An unknown effect name is skipped silently.
        if (nameToIndex.ContainsKey(key))
        {
            poolItems[nameToIndex[key]].Activate(position);
        }
    }

    public void DestroyItem(int itemType, Vector3 position)
    {
		if (itemType == 0) {
			Emit ("Explosion_04", position);
		} else if (itemType == 1) {
			Emit ("Explosion_04", position);
		} else if (itemType == 2) {
			Emit ("Explosion_05_large", position);
		}
    }
	public void Collect(int type, Vector3 position)
	{
		if (type == 0) {
			Emit ("collect_0", position);
		}
	}

    public void BulletDamage(int type, Vector3 position)
    {
        if (type == 0)
        {
            Emit("Explosion_01", position);
        }
    }

	public void MonsterDamage(Vector3 position)
	{
		Emit("MonsterHit_simple", position);
	}


    public void BulletFinish(int type, Vector3 position)
    {
		if (type == 1) {
			Emit ("Explosion_03", position);
		}else if (type == 2) {
			Emit ("Explosion_03_large", position);
		}
    }


	public IntIntBool EmitBulletLinkedEffect(int type, float3 position, float lifeTime)
	{
		// Only bullet type 2 gets a linked effect, a smoke rotated -90 degrees about X. When
		// boolValue is false, the index fields stay 0 and must not be used.
		if (type == 2) {
			if (nameToIndex.ContainsKey ("Smoke_01")) {
				int index = nameToIndex [ "Smoke_01"];
                int instanceIndex = poolItems[index].ActivateControlled(position, Quaternion.Euler(-90f, 0f, 0f), lifeTime);
				return new IntIntBool {boolValue = true, intValue01 = index, intValue02 = instanceIndex};
			}
		}
		return new IntIntBool {boolValue = false};
	}

	public void UnlinkEffect(int index, int instanceIndex)
	{
		if (index < 0 || index >= poolItems.Count)
			return;

		poolItems [index].DeactivateControlled (instanceIndex);
	}

	public void SetEffectPosition(int poolIndex, int instanceIndex, float3 position)
	{
		if (poolIndex < 0 || poolIndex >= poolItems.Count)
			return;

		poolItems [poolIndex].SetPosition (instanceIndex, position);
	}

}
}
