/*
 * Plays a press sound on OnDown and a release sound on OnUp. The release sound comes no sooner
 * than delayTime seconds after the press; an earlier release waits out the remainder in a
 * coroutine. A release with no recorded press plays at once.
 */
using UnityEngine;
using System.Collections;

namespace TwoWorldsProject
{
	public class UIClickController : MonoBehaviour
	{
		public AudioSource downSource;
		public AudioSource upSource;

		public float delayTime;

		float playTime;
		bool isPlay;

		//--------------------------------------------------------------------------------------------------------------
		public void OnDown ()
		{
			downSource.Play ();

			// Marks a press as pending, so OnUp measures its delay from this moment.
			isPlay = true;
			playTime = Time.time;
		}

		//--------------------------------------------------------------------------------------------------------------
		public void OnUp ()
		{
			if (isPlay) {
				float passTime = Time.time - playTime;
				// With delayTime 0.2 and a release 0.05 s after the press, PlayUp waits the
				// remaining 0.15 s; isPlay stays true until it finishes.
				if (passTime > delayTime) {
					upSource.Play ();
					isPlay = false;
				}
				else
					StartCoroutine (PlayUp (delayTime - passTime));
			}
			else
				upSource.Play ();
		}

		//--------------------------------------------------------------------------------------------------------------
		private IEnumerator PlayUp (float delay)
		{
			yield return new WaitForSeconds (delay);
			upSource.Play ();
			isPlay = false;
		}
	}
}
