/*
 * Writes one player's name and kill and death counts into six Text labels, turning each number
 * into text with ToString. UIKillsDataController calls SetData once for each row it shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TwoWorldsProject
{
	public class UIKillsItemController : MonoBehaviour
	{
		public Text nameLabel;
		public Text killsTotalLabel;
		public Text killsPlayersLabel;
		public Text killsMonstersLabel;
		public Text killsTowersLabel;
		public Text deathsLabel;

		//--------------------------------------------------------------------------------------------------------------
		public void SetData (string playerName, int totalKills, int playerKills, int monsterKills, int towerKills, int deaths)
		{
			nameLabel.text = playerName;
			killsTotalLabel.text = totalKills.ToString();
			killsPlayersLabel.text = playerKills.ToString();
			killsMonstersLabel.text = monsterKills.ToString ();
			killsTowersLabel.text = towerKills.ToString ();
			deathsLabel.text = deaths.ToString ();
		}
	}
}
