/*
 * Sets its particle system's stop action to Callback so Unity calls OnParticleSystemStopped, which
 * reports this system's index to its ParticlesController.
 */
using UnityEngine;

public class ParticlesCallbacks : MonoBehaviour
{
	ParticlesController pc;
	int myId;

	public void Init(ParticlesController link, int id)
	{
		pc = link;
		myId = id;
		var main = GetComponent<ParticleSystem>().main;
		main.stopAction = ParticleSystemStopAction.Callback;
	}


	void OnParticleSystemStopped()
    {
		pc.EventFinish(myId);
    }
}
