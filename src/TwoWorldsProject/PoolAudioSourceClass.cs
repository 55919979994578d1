using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TwoWorldsProject
{
    /// <summary>
    /// Pool of audio sources cloned from one prefab, built like PoolEffectClass: a sound's index is
    /// its position in the transform and source lists, and usedIndexes holds the indexes playing.
    /// A source is freed by a coroutine on the host once it has stopped playing.
    /// </summary>
    public class PoolAudioSourceClass
    {
        private List<Transform> tfm;
        private List<AudioSource> sources;
        private List<int> usedIndexes;
        private GameObject _master;
        private GameObject root;
        private float maxDistance;
        private MonoBehaviour monobeh;

        public PoolAudioSourceClass(int count, float _maxDistance, GameObject master, MonoBehaviour _monobeh)
        {
            monobeh = _monobeh;
            maxDistance = _maxDistance;
            root = new GameObject("AudioSourcesPool_" + master.name);

            tfm = new List<Transform>();
            sources = new List<AudioSource>();
            usedIndexes = new List<int>();
            _master = master;
            for (int i = 0; i < count; i++)
            {
                CreateNewSource();
            }
        }

        /// <summary>
        /// Only empties the lists; the cloned objects and the root stay in the scene.
        /// </summary>
        public void Clear()
        {
            tfm.Clear();
            sources.Clear();
            usedIndexes.Clear();
        }

        //Create new audio source and add to pool lists
        private void CreateNewSource()
        {
            GameObject go = GameObject.Instantiate(_master);
            go.transform.SetParent(root.transform);
            go.SetActive(false);
            tfm.Add(go.transform);
            AudioSource source = go.GetComponent<AudioSource>();
            source.maxDistance = maxDistance;
            sources.Add(source);
        }

        private int GetFreeIndex()
        {
            for (int i = 0; i < sources.Count; i++)
            {
                if (!usedIndexes.Contains(i))
                    return i;
            }
            return -1;
        }

        //Play the sound at the position; the pool grows when every source is playing
        public void Activate(Vector3 position)
        {
            int id = GetFreeIndex();
            if (id == -1)
            {
                CreateNewSource();
                id = sources.Count - 1;
            }
            usedIndexes.Add(id);
            tfm[id].position = position;
            sources[id].gameObject.SetActive(true);
            sources[id].Play();
            monobeh.StartCoroutine(WaitFinish(id));
        }

        //Free the source when it stops playing
        private IEnumerator WaitFinish(int index)
        {
            while (index < sources.Count && sources[index].isPlaying)
            {
                yield return null;
            }
            //Pool can be cleared meanwhile
            if (index < sources.Count)
            {
                sources[index].gameObject.SetActive(false);
            }
            usedIndexes.Remove(index);
        }
    }
}
