/*
 * Tracks which other player, monster or tower lies under a world point and keeps the top bar's
 * enemy display in step with it. UpdateSelection scans the positions in GameData for the nearest
 * target within its radius. SetSelection then refreshes the bar only when the selection changes or
 * SetDirty has marked it stale. Init sets the empty selection (-1, -1) and the dirty flag; without
 * it the static fields start at 0.
 */
using UnityEngine;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    /// <summary>
    /// Выполняет работу с выделением героев и башен
    /// </summary>
    public static class SelectorController
    {
        //(-1 -empty, 0 - player, 1 - monster, 2 - tower)
        static int currentType;
        /// <summary>
        /// Together with currentType names the selected object; -1 in either means nothing is
        /// selected.
        /// </summary>
        static int currentId;
        /// <summary>
        /// Makes the next non-empty SetSelection redraw the bar even when the target is unchanged.
        /// </summary>
        static bool isDirty;

        public static void Init()
        {
            currentType = -1;
            currentId = -1;
            isDirty = true;
        }

        public static void SetDirty()
        {
            isDirty = true;
        }

        static void SetSelection(int selectType, int selectId)
        {
            // Any -1 counts as empty. The bar is hidden once, on the change to empty, and repeated
            // empty calls do nothing.
            if (selectType == -1 || selectId == -1)
            {
                if (currentType != selectType || currentId != selectId)
                {
                    UITopbarController.DeactiveEnemyBar();
                    isDirty = false;
                    currentType = selectType;
                    currentId = selectId;
                }
            }
            else
            {
                // A new or dirty selection fetches life data. The bar updates only when its bool
                // is set, but the selection is stored either way, so the same target is not
                // fetched again until marked dirty.
                if (isDirty || currentType != selectType || currentId != selectId)
                {
                    IntIntBool lifeData = ServerDataProcessor.GetItemLife(selectType, selectId);
                    if (lifeData.boolValue)
                    {
                        // Type codes pick the name table: 2 towers, 1 monsters, 0 players.
                        string name = selectType == 2 ? GameData.towerNames[selectId] : selectType == 1 ? GameData.monsterNames[selectId] : selectType == 0 ? GameData.playerNames[selectId] : "Unknown";
                        UITopbarController.UpdateEnemyBar(name, lifeData.intValue01, lifeData.intValue02);
                    }
                    isDirty = false;
                    currentType = selectType;
                    currentId = selectId;
                }
            }
        }

        public static void UpdateSelection(float3 point)
        {
            int type = -1;
            int id = -1;

            // -1 means no candidate yet, since real distances are never negative.
            float minValue = -1f;

            foreach(int key in GameData.playerPositions.Keys)
            {
                // Players count only with a known radius, life above zero, and an id other than
                // the local player's.
                if (GameData.playerRadiuses.ContainsKey(key) && GameData.playerLives.ContainsKey(key) && GameData.playerLives[key] > 0 && key != GameData.myId)
                {
                    float distance = math.distance(GameData.playerPositions[key], point);
                    // A target is hit when the point lies within its radius plus
                    // itemRadiusIncrease; e.g. radius 1.0 and increase 0.5 accept distances below
                    // 1.5.
                    if (distance < GameData.playerRadiuses[key] + GameData.itemRadiusIncrease)
                    {
                        if (minValue < 0f || distance < minValue)
                        {
                            type = 0;
                            id = key;
                            minValue = distance;
                        }
                    }
                }
            }

            // Monsters and towers need only a known radius, not life. All three loops compete on
            // distance alone, and with strict < a tie keeps the earlier find, so players beat
            // monsters and monsters beat towers.
            foreach(int key in GameData.monsterPositions.Keys)
            {
                if (GameData.monsterRadiuses.ContainsKey(key))
                {
                    float distance = math.distance(GameData.monsterPositions[key], point);
                    if (distance < GameData.monsterRadiuses[key] + GameData.itemRadiusIncrease)
                    {
                        if (minValue < 0f || distance < minValue)
                        {
                            type = 1;
                            id = key;
                            minValue = distance;
                        }
                    }
                }
            }

            foreach(int key in GameData.towerPositions.Keys)
            {
                if (GameData.towerRadiuses.ContainsKey(key))
                {
                    float distance = math.distance(GameData.towerPositions[key], point);
                    if (distance < GameData.towerRadiuses[key] + GameData.itemRadiusIncrease)
                    {
                        if (minValue < 0f || distance < minValue)
                        {
                            type = 2;
                            id = key;
                            minValue = distance;
                        }
                    }
                }
            }

            SetSelection(type, id);
        }
    }
}
