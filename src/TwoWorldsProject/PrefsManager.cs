/*
 * Stores the volume setting in PlayerPrefs under the "volume" key, and reads 50 when nothing is
 * saved.
 */
using UnityEngine;

namespace TwoWorldsProject
{
	public static class PrefsManager
	{
		//Get/save volume parameter
        public static int GetVolume()
		{
			if (PlayerPrefs.HasKey("volume"))
				return PlayerPrefs.GetInt("volume");
			return 50;
		}
        public static void SetVolume(int volume)
        {
            PlayerPrefs.SetInt("volume", volume);
        }

    }
}
