/*
 * Static HUD access for the player's name and health and a pop-up enemy bar. Init stores the UI
 * references, hides the enemy bar and enables the player functions, which do nothing until Init
 * runs or after Deinit. The enemy bar is shown on the first update and hidden on request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TwoWorldsProject {
	public static class UITopbarController {
		/// <summary>
		/// Gates SetName and UpdateLife, so calls made before Init or after Deinit are dropped.
		/// </summary>
		private static bool isInit;
		private static GameSceneController game;
		private static Text myNameText;
		private static Image myHealthImage;
		private static Text myHealthText;
		private static RectTransform enemyBarRoot;
		private static Text enemyText;
		private static Image enemyHealth;
		private static Text enemyHealthText;
		private static bool isEnemyActive;

		public static void Init(GameSceneController gameLink, Text myNameLink, Image myHealthLink, Text myHealthTextLink, RectTransform enemyBarRootLink, Text enemyNameLink, Image enemyHealthLink, Text enemyHealthTextLink) {
			isInit = true;
			game = gameLink;
			myNameText = myNameLink;
			myHealthImage = myHealthLink;
			myHealthText = myHealthTextLink;
			enemyBarRoot = enemyBarRootLink;
			enemyText = enemyNameLink;
			enemyHealth = enemyHealthLink;
			enemyHealthText = enemyHealthTextLink;
			isEnemyActive = false;
			// The enemy bar starts hidden, matching isEnemyActive being false.
			enemyBarRoot.gameObject.SetActive(false);
		}

		public static void Deinit() {
			isInit = false;
		}

		private static string FormLifeString(int life, int maxLife) {
			return life.ToString() + " / " + maxLife.ToString();
		}

		//USER FUNCTIONS
		public static void SetName(string name) {
			if(isInit) {
				myNameText.text = name;
			}
		}

		public static void UpdateLife(int life, int maxLife) {
			if(isInit) {
				myHealthText.text = FormLifeString(life, maxLife);
				// Float division, so life 30 of maxLife 120 gives fill 0.25. A maxLife of 0 yields
				// infinity or NaN rather than an exception.
				myHealthImage.fillAmount = (float)life / (float)maxLife;
			}
		}

		public static void DeactiveEnemyBar() {
			// The flag avoids calling SetActive again when the bar is already hidden.
			if(isEnemyActive) {
				enemyBarRoot.gameObject.SetActive(false);
				isEnemyActive = false;
			}
		}

		/// <summary>
		/// The first call after Init or after DeactiveEnemyBar makes the bar visible, and later
		/// calls only refresh its text and fill.
		/// </summary>
		public static void UpdateEnemyBar(string name, int life, int maxLife) {
			if(!isEnemyActive) {
				isEnemyActive = true;
				enemyBarRoot.gameObject.SetActive(true);
			}
			enemyText.text = name;
			enemyHealth.fillAmount = (float)life / (float)maxLife;
			enemyHealthText.text = FormLifeString(life, maxLife);
		}
	}
}
