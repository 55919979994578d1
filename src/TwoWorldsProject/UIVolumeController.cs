/*
 * Keeps a volume slider, its label, a mute icon, the stored preference and the global audio volume
 * in step. Start loads the stored value, and UpdateVolumeValue, which also serves as the slider
 * handler, applies it everywhere.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TwoWorldsProject {
	public class UIVolumeController : MonoBehaviour {
		public Text volumeValue;
		public Slider volumeSlider;
		public Image volumeIcon;
		public Sprite volumeOnSprite;
		public Sprite volumeOffSprite;

		private void Start() {
			int volume = PrefsManager.GetVolume();
			volumeSlider.value = volume;
			UpdateVolumeValue();
		}

		public void UpdateVolumeValue() {
			volumeValue.text = volumeSlider.value.ToString("0");
			// Values below 0.5 display as 0 and show the off icon.
			if(volumeSlider.value < 0.5f) {
				volumeIcon.sprite = volumeOffSprite;
			} else {
				volumeIcon.sprite = volumeOnSprite;
			}
			PrefsManager.SetVolume(Convert.ToInt32(volumeSlider.value));
			// The slider value is divided by 100, so 75 gives an AudioListener volume of 0.75.
			AudioListener.volume = volumeSlider.value / 100;
		}
	}
}
