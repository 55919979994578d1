/*
 * Loads the scene at build index 0 when ReloadCommand is called, but not sooner than delayTime
 * seconds after Init. An earlier call waits out the remaining time in a coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace TwoWorldsProject
{
	public class UIRetry : MonoBehaviour
	{
		float startTime;
		public float delayTime;

		bool isActive;

		//--------------------------------------------------------------------------------------------------------------
		public void Init ()
		{
			startTime = Time.time;
		}

		//--------------------------------------------------------------------------------------------------------------
		public void ReloadCommand ()
		{
			// isActive lets only the first call trigger a load. With delayTime 2, a call 0.5 s
			// after Init waits 1.5 s; if Init was never called, startTime stays 0.
			if (!isActive) {
				float passTime = Time.time - startTime;
				if (passTime > delayTime) {
					SceneManager.LoadScene (0);
				}
				else
					StartCoroutine (WaitAndLoad (delayTime - passTime));

				isActive = true;
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		IEnumerator WaitAndLoad (float time)
		{
			yield return new WaitForSeconds (time);
			SceneManager.LoadScene (0);
		}
	}
}
