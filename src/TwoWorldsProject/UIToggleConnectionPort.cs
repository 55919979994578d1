/*
 * Keeps the "http_port" preference, a checkbox and NetworkController's connection port in
 * agreement. On first run, the checkbox's own state seeds the stored value. Each toggle change
 * stores the new value and reapplies it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TwoWorldsProject {
	public class UIToggleConnectionPort : MonoBehaviour {
		private bool useHTTP;
		public Toggle httpCheckbox;

		private void Start() {
			if(PlayerPrefs.HasKey("http_port")) {
				useHTTP = PlayerPrefs.GetInt("http_port") == 1;
			} else {
				// First run: the checkbox's scene state becomes the stored preference.
				useHTTP = httpCheckbox.isOn;
				PlayerPrefs.SetInt("http_port", useHTTP ? 1 : 0);
			}
			httpCheckbox.isOn = useHTTP;

			UpdateNetworkPort();
		}

		/// <summary>
		/// Takes the toggle as an argument so it can be wired as the checkbox's change handler.
		/// </summary>
		public void TogglePort(Toggle checkbox) {
			useHTTP = checkbox.isOn;
			UpdateNetworkPort();
		}

		private void UpdateNetworkPort() {
			PlayerPrefs.SetInt("http_port", useHTTP ? 1 : 0);
			if(NetworkController.network != null) {
				NetworkController.network.SetConnectionPort(useHTTP);
			}
		}
	}
}
