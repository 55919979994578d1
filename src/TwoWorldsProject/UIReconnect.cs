/*
 * Replaces the text of one Text label with the message passed to SetSecondaryText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TwoWorldsProject
{
	public class UIReconnect : MonoBehaviour {

		public Text secondaryText;

		//--------------------------------------------------------------------------------------------------------------
		public void SetSecondaryText(string message)
		{
			secondaryText.text = message;
		}
	}
}
