/*
 * Routes server item updates to ServerDataProcessor by item kind, as read by GetKind: 0 for
 * monsters, 1 for projectiles, 2 for towers and 3 for collectables. Item changes go through
 * ChangeData, and items entering or leaving the area go through AddItems and RemoveItems. A kind
 * with no matching branch is skipped without any call or error.
 */
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TwoWorldsProject
{
	public static class MMOItemUpdates
	{
		//Data changed for item
		public static void ChangeData(IMMOItem item)
		{
			// ChangeData has no branch for kind 1, so projectile changes and any unknown kind do
			// nothing.
			int kind = ServerDataProcessor.GetKind(item);
			if (kind == 0)   //monster    
				ServerDataProcessor.UpdateMonsterData(item);
			else if (kind == 2)//tower
				ServerDataProcessor.UpdateTowerData(item);
			else if (kind == 3)//collectable
				ServerDataProcessor.UpdateCollectable(item);
		}

		//New items arived - activated
		public static void AddItems(List<IMMOItem> items)
		{
			// Items are handled in list order, one handler call each, and an empty list makes no
			// calls.
			for (int i = 0; i < items.Count; i++)
			{
				IMMOItem currentItem = items[i];
				int kind = ServerDataProcessor.GetKind(currentItem);
				if (kind == 0)   //monster
					ServerDataProcessor.AddMonster(currentItem);
				else if (kind == 1)   //projectile
					ServerDataProcessor.AddBullet(currentItem);
				else if (kind == 2)   //tower
					ServerDataProcessor.AddTower(currentItem);
				else if (kind == 3)   //collectable
					ServerDataProcessor.AddCollectable(currentItem);
			}
		}

		//Some items exited proximate area
		public static void RemoveItems(List<IMMOItem> items)
		{
			// Each item's kind is read again on removal, so an item goes to the remover for
			// whatever kind GetKind returns at that moment.
			for (int i = 0; i < items.Count; i++)
			{
				IMMOItem currentItem = items[i];
				int kind = ServerDataProcessor.GetKind(currentItem);
				if (kind == 0)   //monster
					ServerDataProcessor.RemoveMonster(currentItem);
				else if (kind == 1)   //projectile
					ServerDataProcessor.RemoveBullet(currentItem);
				else if (kind == 2)   //tower
					ServerDataProcessor.RemoveTower(currentItem);
				else if (kind == 3)   //collectable
					ServerDataProcessor.RemoveCollectable(currentItem);
			}
		}
	}
}
