/*
 * Plays named positional sound effects from pools and fades a looping movement sound. Start builds
 * one PoolAudioSourceClass per audioSources entry, indexed by the GameObject's name, so the string
 * keys in the event methods must match those names; unknown keys are ignored. StartMoving and
 * StopMoving only set the fade direction and start the fade coroutine if none is running, so a
 * running fade just turns toward the new target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

namespace TwoWorldsProject
{
    /// <summary>
    /// Управляет звуками
    /// </summary>
    public class SoundController : MonoBehaviour
    {
        /// <summary>
        /// Starting size of each pool, passed along with maxDistance.
        /// </summary>
        public int startPoolSize;
        public float maxDistance;
        public AudioSource moveSound;
        public float maxMoveSoundVolume;
        public float moveSoundVolumeChangeSpeed;
        /// <summary>
        /// True fades the movement sound up toward maxMoveSoundVolume, false down to zero.
        /// </summary>
        bool moveSoundVolumeDirection;
        /// <summary>
        /// Keeps a second fade coroutine from starting while one runs.
        /// </summary>
        bool isMoveSoundVolumeChange;

        public GameObject[] audioSources;

        List<PoolAudioSourceClass> poolItems;
        Dictionary<string, int> nameToIndex;

        private void Start()
        {
            poolItems = new List<PoolAudioSourceClass>();
            nameToIndex = new Dictionary<string, int>();
            for(int i = 0; i < audioSources.Length; i++)
            {
                // Dictionary.Add throws on a duplicate key, so each source GameObject needs a
                // distinct name.
                nameToIndex.Add(audioSources[i].name, i);
                poolItems.Add(new PoolAudioSourceClass(startPoolSize, maxDistance, audioSources[i], this));
            }
            // The movement sound starts silent, so the first StartMoving fades it in.
            moveSound.volume = 0f;
        }

        private void OnDestroy()
        {
            for(int i = 0; i < poolItems.Count; i++)
            {
                poolItems[i].Clear();
            }
            poolItems.Clear();
        }

        public void StartMoving()
        {
            moveSoundVolumeDirection = true;
            if (!isMoveSoundVolumeChange)
            {
                StartCoroutine(ChangeMoveSoundTask());
            }
        }

        public void StopMoving()
        {
            moveSoundVolumeDirection = false;
            if (!isMoveSoundVolumeChange)
            {
                StartCoroutine(ChangeMoveSoundTask());
            }
        }

        IEnumerator ChangeMoveSoundTask()
        {
            isMoveSoundVolumeChange = true;
            bool isFinish = false;
            while (!isFinish)
            {
                // Volume changes linearly at moveSoundVolumeChangeSpeed per second; e.g. speed 2
                // and a 0.02 s frame add 0.04 per frame while rising.
                float nextValue = moveSound.volume + (moveSoundVolumeDirection ? 1f : -1f) * Time.deltaTime * moveSoundVolumeChangeSpeed;
                // Reaching or passing the target snaps the volume onto it and ends the loop
                // without another yield.
                if ((moveSoundVolumeDirection && nextValue >= maxMoveSoundVolume) || (!moveSoundVolumeDirection && nextValue <= 0f))
                {
                    moveSound.volume = moveSoundVolumeDirection ? maxMoveSoundVolume : 0f;
                    isFinish = true;
                }
                else
                {
                    moveSound.volume = nextValue;
                    // Unity treats a yielded float like null and resumes on the next frame.
                    yield return -1f;
                }
            }
            // Cleared last, so the next StartMoving or StopMoving can start a fresh fade.
            isMoveSoundVolumeChange = false;
        }

        private void PlaySound(string key, Vector3 position)
        {
            if (nameToIndex.ContainsKey(key))
            {
                poolItems[nameToIndex[key]].Activate(position);
            }
        }

        public void Collect(int type, Vector3 position)
        {
            // Only type 0 has a collect sound; other types are silent.
            if (type == 0)
            {
                PlaySound("AS_Collect_0", position);
            }
        }

        public void BulletStart(int type, Vector3 position)
        {
            if (type == 0)
            {
                PlaySound("AS_Bullet0Start", position);
            }
            else if (type == 1)
            {
                PlaySound("AS_Bullet1Start", position);
            }
            else if(type == 2)
            {
                // Type 2 bullets sound at ground level: y is set to zero.
                PlaySound("AS_Bullet2Start", new Vector3(position.x, 0f, position.z));
            }
        }

        public void DestroyItem(int type, Vector3 position)
        {
            if (type == 0)
            {
                PlaySound("AS_PlayerDie", position);
            }
            else if (type == 1)
            {
                PlaySound("AS_MonsterDie", position);
            }
            else if (type == 2)
            {
                PlaySound("AS_DestroyTower", position);
            }
        }

        public void BulletDamage(int type, Vector3 position)
        {
            if (type == 0)
            {
                PlaySound("AS_Bullet0Damage", position);
            }
        }

        public void MonsterDamageEffect(Vector3 position)
        {
            PlaySound("AS_MonsterHit", position);
        }

        public void BulletFinish(int type, Vector3 position)
        {
            if (type == 1)
            {
                PlaySound("AS_Bullet1End", position);
            }
            else if (type == 2)
            {
                PlaySound("AS_Bullet1End", position);
            }
        }
    }
}
