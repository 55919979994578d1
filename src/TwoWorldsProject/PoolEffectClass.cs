using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TwoWorldsProject
{
    /// <summary>
    /// Pool of instances cloned from one prefab; an effect's index is its position in the transform
    /// and controller lists, which stay in step, and usedIndexes holds the indexes currently
    /// playing.
    /// </summary>
    public class PoolEffectClass
    {
        private List<Transform> tfm;
        private List<ParticlesController> particle;
        private List<int> usedIndexes;
        // The activation each controlled index is playing for; its timer only stops that one.
        private Dictionary<int, int> controlledActivations = new Dictionary<int, int>();
        private int activationCount;
        private GameObject _master;
        private GameObject root;
        private MonoBehaviour monobeh;

        public PoolEffectClass(int count, GameObject master, MonoBehaviour _monobeh)
        {
            monobeh = _monobeh;
            // One parent object per pool keeps all clones grouped under a name derived from the
            // prefab.
            root = new GameObject("EffectsPool_" + master.name);

            tfm = new List<Transform>();
            particle = new List<ParticlesController>();
            _master = master;
            for (int i = 0; i < count; i++)
            {
                CreateNewEffect(i);
            }
            // Created after the loop, so every prefilled effect starts free.
            usedIndexes = new List<int>();
        }

        /// <summary>
        /// Only empties the lists; the cloned objects and the root stay in the scene.
        /// </summary>
        public void Clear()
        {
            tfm.Clear();
            particle.Clear();
            usedIndexes.Clear();
            controlledActivations.Clear();
        }

        //Create new particle and add to pool lists
        private void CreateNewEffect(int index)
        {
            // The prefab must carry a ParticlesController, otherwise pc is null and Init throws.
            GameObject go = GameObject.Instantiate(_master);
            go.transform.SetParent(root.transform);
            go.SetActive(false);
            tfm.Add(go.transform);
            ParticlesController pc = go.GetComponent<ParticlesController>();
            // The controller receives the pool and its index so it can report back through
            // FinishEffect when it stops.
            pc.Init(this, index);
            particle.Add(pc);
        }

        /// <summary>
        /// Returns the lowest index not in use, or -1 when every effect is playing.
        /// </summary>
        private int GetFreeIndex()
        {
            //Pool is full
            if (particle.Count == usedIndexes.Count)
                return -1;

            for (int i = 0; i < particle.Count; i++)
            {
                // Linear scan per index, so the cost grows with pool size times used count.
                if (Calculator.IsListContain(usedIndexes, i) == false)
                    return i;
            }
            return -1;
        }

        //Activate effect with preset life time
        public void Activate(Vector3 position)
        {
            int id = GetFreeIndex();
            if (id == -1)
            {
                // The pool grows instead of refusing: with 5 effects all busy, a sixth is created
                // at index 5.
                CreateNewEffect(particle.Count);
                id = particle.Count - 1;
            }
            usedIndexes.Add(id);
            tfm[id].position = position;
            particle[id].gameObject.SetActive(true);
            particle[id].Play();
        }

        //Activate effect with custom live time and controll rotation
        public int ActivateControlled(Vector3 position, Quaternion rotation, float lifeTime)
        {
            int id = GetFreeIndex();
            if (id == -1)
            {
                CreateNewEffect(particle.Count);
                id = particle.Count - 1;
            }
            usedIndexes.Add(id);
            tfm[id].position = position;
            tfm[id].rotation = rotation;
            particle[id].gameObject.SetActive(true);
            particle[id].Play();

            // The timer runs 10% longer than the requested life, e.g. 2 s becomes 2.2 s, to give
            // the effect time to end on its own first.
            controlledActivations[id] = ++activationCount;
            monobeh.StartCoroutine(ControlledLifeTimer(Time.time, lifeTime * 1.1f, id, activationCount));

            return id;
        }

        //Deactivate effect that activated with activateControlled
        public void DeactivateControlled(int index)
        {
            // Out of range indexes are ignored; Stop is expected to lead to FinishEffect.
            if (index >= 0 && index < particle.Count)
            {
                particle[index].Stop();
            }
        }

        //Set position of active effect
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < tfm.Count)
            {
                tfm[index].position = position;
            }
        }

        //Called when effect stopped
        public void FinishEffect(int index)
        {
            //Pool effect can be destroyed due to map Change
            if (index < tfm.Count)
            {
                // The effect is parked at the origin before being hidden.
                tfm[index].position = new Vector3(0f, 0f, 0f);
                particle[index].gameObject.SetActive(false);
            }
            // Runs even when the index is beyond the lists, so a stale index still leaves the used
            // set.
            usedIndexes.Remove(index);
            controlledActivations.Remove(index);
        }

        //Prevent effectd to be hanged
        private IEnumerator ControlledLifeTimer(float startTime, float time, int index, int activation)
        {
            // Waits one frame per iteration until the deadline passes.
            while (Time.time - startTime < time)
            {
                yield return -1;
            }
            // Stops the effect only if it has not already finished and its index has not been
            // reused by another activation since.
            if (usedIndexes.Contains(index) && controlledActivations.TryGetValue(index, out int current) && current == activation)
            {
                DeactivateControlled(index);
            }
        }
    }
}
