/*
 * Builds a leaderboard of at most maxItemsCount entries from an SFS array of player stats, ranked
 * by a weighted score. It passes the leaderboard to UIKillsDataController while the panel is
 * shown. Start restores the show or hide choice from the PlayerPrefs key "show_stats", which
 * defaults to shown and is saved on first run. Start also allocates the ranking array, so it has
 * to run before UpdateKillItemsData. The show and hide buttons flip the choice, save it, and
 * toggle the buttons and the zone; showing also pushes the current list to the display.
 */
using UnityEngine;

namespace TwoWorldsProject
{
	public class UIKillsShowController : MonoBehaviour 
	{
		public GameObject zone;
		public GameObject showButtonGO;
		public GameObject hideButtonGO;

		public UIKillsDataController killsController;

		/// <summary>
		/// Kept sorted by score, highest first. Slots whose name is empty count as free.
		/// </summary>
		KillItemData[] itemsToShow;
		public int maxItemsCount;

		public float playerPrice;
		public float monsterPrice;
		public float towerPrice;
		public float deathPrice;

		bool isShow;

		//--------------------------------------------------------------------------------------------------------------
		void Start ()
		{
			if (PlayerPrefs.HasKey ("show_stats"))
				isShow = PlayerPrefs.GetInt ("show_stats") == 1;
			else {
				isShow = true;
				SaveStatsValue ();
			}

			// A maxItemsCount of zero gives an empty array, so nothing is ever ranked or shown.
			itemsToShow = new KillItemData[maxItemsCount];
			for (int i = 0; i < itemsToShow.Length; i++) {
				itemsToShow [i] = new KillItemData ();
				itemsToShow [i].name = "";
			}

			UpdateStats ();
		}

		//--------------------------------------------------------------------------------------------------------------
		public void UpdateKillItemsData (Sfs2X.Entities.Data.ISFSArray dataArray)
		{
			// Each call rebuilds the ranking from scratch by marking every slot free.
			ClearShowItems ();

			for (int i = 0; i < dataArray.Count; i++) {
				Sfs2X.Entities.Data.ISFSObject rec = dataArray.GetSFSObject (i);

				int id = rec.GetInt ("id");
				string name = rec.GetUtfString ("name");
				int totalKills = rec.GetInt ("totalKills");
				int playerKills = rec.GetInt ("playerKills");
				int monsterKills = rec.GetInt ("monsterKills");
				int towerKills = rec.GetInt ("towerKills");
				int deaths = rec.GetInt ("death");

				// With playerPrice 2 and monsterPrice 1, a record with 3 player kills, 4 monster
				// kills and no other counts scores 3*2 + 4*1 = 10.
				float score = (float)playerKills * playerPrice + (float)monsterKills * monsterPrice + (float)towerKills * towerPrice + (float)deaths * deathPrice;

				KillItemData newItem = new KillItemData ();
				newItem.name = name;
				newItem.totalKills = totalKills;
				newItem.playerKills = playerKills;
				newItem.monsterKills = monsterKills;
				newItem.towerKills = towerKills;
				newItem.deaths = deaths;
				newItem.score = score;

				// The new item goes into the first free slot, or into the first slot with a lower
				// score; in that case later entries shift down one and the last one drops out.
				// Setting k to the length ends the scan. On equal scores the earlier record stays
				// ahead, and a record that beats nothing in a full list is dropped.
				for (int k = 0; k < itemsToShow.Length; k++) {
					if (itemsToShow [k].name.Length == 0) {
						itemsToShow [k] = newItem;
						k = itemsToShow.Length;
					}
					else if (itemsToShow [k].score < score) {
						for (int f = itemsToShow.Length - 1; f > k; f--) {
							itemsToShow [f] = itemsToShow [f - 1];
						}

						itemsToShow [k] = newItem;
						k = itemsToShow.Length;
					}
				}
			}

			// While the panel is hidden the ranking is still rebuilt; it reaches the display when
			// ClickShowButton calls UpdateStats.
			if (isShow)
				killsController.UpdateKillsData (itemsToShow);
		}

		//--------------------------------------------------------------------------------------------------------------
		void ClearShowItems ()
		{
			for (int i = 0; i < itemsToShow.Length; i++) {
				itemsToShow [i].name = "";
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		void SaveStatsValue ()
		{
			PlayerPrefs.SetInt ("show_stats", isShow ? 1 : 0);
		}

		//--------------------------------------------------------------------------------------------------------------
		void UpdateStats ()
		{
			showButtonGO.SetActive (!isShow);
			hideButtonGO.SetActive (isShow);
			zone.SetActive (isShow);

			if (isShow) {
				killsController.UpdateKillsData (itemsToShow);
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public void ClickShowButton ()
		{
			isShow = true;
			SaveStatsValue ();
			UpdateStats ();
		}

		//--------------------------------------------------------------------------------------------------------------
		public void ClickHideButton ()
		{
			isShow = false;
			SaveStatsValue ();
			UpdateStats ();
		}
	}
}
