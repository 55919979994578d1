/*
 * Plays several particle systems as one pooled effect and tells its pool when all have stopped.
 * Awake gives each system's ParticlesCallbacks its array index and hides the system. Play clears
 * the finished flags and starts every system, and each stop callback sets its flag. Once all flags
 * are set, the pool's FinishEffect receives this effect's id, but only if Init supplied a pool.
 */
using UnityEngine;
using TwoWorldsProject;

public class ParticlesController : MonoBehaviour
{
	public ParticleSystem[] particles;

	bool[] finished;

	PoolEffectClass parentPool;
	int myId;


    private void Awake()
    {
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].gameObject.GetComponent<ParticlesCallbacks>().Init(this, i);
			particles[i].gameObject.SetActive(false);
		}

		finished = new bool[particles.Length];
		for (int i = 0; i < particles.Length; i++)
		{
			finished[i] = false;
		}
	}


	public void Init(PoolEffectClass pool, int id)
    {
		parentPool = pool;
		myId = id;
    }


    public void Play()
    {
		for (int i = 0; i < particles.Length; i++)
		{
			finished[i] = false;
			particles[i].gameObject.SetActive(true);
			particles[i].Play();
		}
	}


	public void Stop()
    {
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].Stop();
		}
	}


	bool IsAllFinish()
    {
		for (int i = 0; i < finished.Length; i++)
		{
			if(finished[i] == false)
            {
				return false;
            }
		}
		return true;
    }


	public void EventFinish(int particleId)
    {
		finished[particleId] = true;
		if (IsAllFinish())
        {
			OnFinish();
        }
    }


	void OnFinish()
    {
		if(parentPool != null)
        {
			parentPool.FinishEffect(myId);
        }
    }
}
