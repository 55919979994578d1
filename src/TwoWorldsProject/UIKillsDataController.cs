/*
 * Shows one row per entry whose name is non-empty. Rows from earlier calls are reused, and the
 * prefab is instantiated under this object when more rows are needed. Surplus rows are destroyed
 * from the end of the list, so row order follows the order of the named entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TwoWorldsProject
{
	public class UIKillsDataController : MonoBehaviour
	{
		public GameObject itemPrefab;

		List<UIKillsItemController> items;

		//--------------------------------------------------------------------------------------------------------------
		void Awake ()
		{
			// The row list is created in Awake so it already exists when UpdateKillsData first
			// runs.
			items = new List<UIKillsItemController> ();
		}

		//--------------------------------------------------------------------------------------------------------------
		public void UpdateKillsData (KillItemData[] itemsToShow)
		{
			int currentCount = 0;

			for (int i = 0; i < itemsToShow.Length; i++) {
				// An empty name marks a free slot in the ranking array and gets no row.
				if (itemsToShow [i].name.Length > 0) {
					if (currentCount >= items.Count) {
						GameObject nextItem = Instantiate (itemPrefab, gameObject.transform);
						items.Add (nextItem.GetComponent<UIKillsItemController> ());
					}

					items [currentCount].SetData (itemsToShow [i].name, itemsToShow [i].totalKills, itemsToShow [i].playerKills, itemsToShow [i].monsterKills, itemsToShow [i].towerKills, itemsToShow [i].deaths);

					currentCount++;
				}
			}

			// With 5 rows from a previous call and 3 named entries now, diffItems is 2, so the
			// last two rows are destroyed and removed.
			int diffItems = items.Count - currentCount;
			if (diffItems > 0) {
				for (int k = 0; k < diffItems; k++) {
					int deleteIndex = items.Count - 1;
					Destroy (items [deleteIndex].gameObject);
					items.RemoveAt (deleteIndex);
				}
			}
		}
	}
}
