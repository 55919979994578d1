/*
 * Holds the game scene's shared static state and passes server events on to the scene. Init takes
 * the controller links and clears the per-id dictionaries left from an earlier game scene, so it
 * must run before any event handler. Each handler first updates the dictionaries keyed by server
 * id (players, monsters, towers, bullets). It then forwards to ServerDataProcessor, the minimap,
 * SelectorController and the effect and sound controllers, skipping any controller whose link is
 * null. Deaths and respawns of my unit also switch isGameActive off, then back on through the
 * block screen and FinishBlocker.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using Sfs2X.Entities.Data;
using UIChat;

namespace TwoWorldsProject
{
	/// <summary>
	/// Shared game state of the game scene and the link from server events and ECS systems to the
	/// scene's controllers (effects, sounds, chat, kills table, top bar, minimap).
	/// </summary>
	public static class GameData
	{
		//Scene links
		static GameSceneController game;
		/// <summary>
		/// Found by type in Init. Each use is null-checked, so a scene without one of these
		/// controllers just loses its effects, sounds or chat.
		/// </summary>
		static EffectsController effects;
		static SoundController sounds;
		static ChatController chat;
		/// <summary>
		/// Public because the camera position is read outside this class; stays null when the scene
		/// gives no camera transform.
		/// </summary>
		public static Camera mainCamera;

		//Constants of the movement systems
		public static float acceleration = 10f;
		public static float interpolationSpeed = 0.5f;
		public static float interpolationLimit = 0.1f;
		public static float rotationSpeed = 6.28f;
		public static float myRotationSpeed = 12.56f;
		public static float localServerDistanceControl = 4f;

		//Parameters set by the game scene (defaults are used when remote start is off)
		public static string chatMessageColor = "#ffffff";
		public static string chatMessageAdminColor = "#ff4040";
		public static float lineBulletDistance;
		public static float rocketBulletRadius;
		public static float rocketBulletDistance;
		public static float rocketBulletSpeed;
		public static float groundForce = 9.81f;
		public static float rocketBulletStartHeight;
		public static float rocketBulletPathWidth;
		public static float groundDeltaShift = 0.01f;
		public static float explosionHeightShift;
		public static float3 flash0ParentShift;
		public static float3 flash1ParentShift;
		public static float3 bullet0ParentShift;
		public static float3 bullet1ParentShift;
		public static float flash0Scale = 1f;
		public static float flash1Scale = 1f;
		public static bool unitShadows;
		public static float verticalBulletSpeed;
		public static float monsterDeleteDelayTime;
		public static float monsterAtackSpeedCoeeficient = 1f;
		public static float itemRadiusIncrease;

		//State
		public static bool drawDebug;
		public static bool skipReloading;
		public static bool skipLoadLocations;
		public static bool initLocations;
		public static float locationSize;
		public static string serverIP;
		public static bool isGameActive;
		public static bool isTotalGameActive;
		public static bool isChatActive;
		/// <summary>
		/// -1 means no unit of mine yet; Init sets it back.
		/// </summary>
		public static int myId = -1;
		public static float3 myPosition;
		public static float myFireCoolDown;
		public static float myLastFireTime;
		public static float currentInputAngle;
		/// <summary>
		/// -1 means standing still; UpdateMyMovement compares each new direction with it.
		/// </summary>
		static int myDirection = -1;
		// Seconds the input stays blocked after my unit comes back to life.
		const float resurectBlockTime = 0.5f;

		//Items (0 player, 1 monster, 2 tower)
		public static Dictionary<int, float3> playerPositions = new Dictionary<int, float3>();
		public static Dictionary<int, float> playerRadiuses = new Dictionary<int, float>();
		public static Dictionary<int, int> playerLives = new Dictionary<int, int>();
		public static Dictionary<int, string> playerNames = new Dictionary<int, string>();
		public static Dictionary<int, float3> monsterPositions = new Dictionary<int, float3>();
		public static Dictionary<int, float> monsterRadiuses = new Dictionary<int, float>();
		public static Dictionary<int, string> monsterNames = new Dictionary<int, string>();
		public static Dictionary<int, float3> towerPositions = new Dictionary<int, float3>();
		public static Dictionary<int, float> towerRadiuses = new Dictionary<int, float>();
		public static Dictionary<int, string> towerNames = new Dictionary<int, string>();
		static Dictionary<int, float3> bulletPositions = new Dictionary<int, float3>();

		/// <summary>
		/// Takes the scene's links and clears what is left from an earlier game scene, since static
		/// data survives scene reloads.
		/// </summary>
		public static void Init(GameSceneController gameLink)
		{
			game = gameLink;
			// GetComponentInChildren checks cameraTfm's own object first, and a scene without
			// cameraTfm leaves mainCamera null.
			mainCamera = game.cameraTfm != null ? game.cameraTfm.gameObject.GetComponentInChildren<Camera>() : null;
			effects = Object.FindObjectOfType<EffectsController>();
			sounds = Object.FindObjectOfType<SoundController>();
			chat = game.chatController;
			drawDebug = true;

			// Resetting myDirection to -1 makes the first "no direction" report of a new game a
			// no-op instead of a stop message.
			myId = -1;
			myDirection = -1;
			myLastFireTime = 0f;
			isChatActive = false;

			// All id dictionaries are emptied, including the private bullet one, so ids from the
			// last game cannot match new ones.
			playerPositions.Clear();
			playerRadiuses.Clear();
			playerLives.Clear();
			playerNames.Clear();
			monsterPositions.Clear();
			monsterRadiuses.Clear();
			monsterNames.Clear();
			towerPositions.Clear();
			towerRadiuses.Clear();
			towerNames.Clear();
			bulletPositions.Clear();
		}

		static Vector3 ExplosionPosition(float3 position)
		{
			// Only y moves: with explosionHeightShift 0.5, a point at y 0 explodes at y 0.5.
			return new Vector3(position.x, position.y + explosionHeightShift, position.z);
		}

		//CHAT
		public static void MessageCome(string message, string senderName, MessageTypes type)
		{
			// Administrators and moderators get the admin colour. With the default, a message "hi"
			// from Player1 becomes <color=#ffffff>Player1: hi</color>.
			string color = (type == MessageTypes.Administrator || type == MessageTypes.Moderator) ? chatMessageAdminColor : chatMessageColor;
			if (chat != null)
			{
				chat.ShowMessage("<color=" + color + ">" + senderName + ": " + message + "</color>");
			}
		}

		public static void ActivateChat()
		{
			if (chat != null)
			{
				chat.PressActiveButton();
			}
		}

		public static void DeactivateChat()
		{
			if (chat != null)
			{
				chat.PressDeactiveButton();
			}
		}

		//MY MOVEMENT
		/// <summary>
		/// Called every frame with the pressed direction (-1 none); acts only when it changes.
		/// </summary>
		public static void UpdateMyMovement(int dirIndex)
		{
			// Holding direction 2 sends it once. Going from 2 to 3 sends again but leaves the
			// sound on, 3 to -1 sends a stop and silences the move sound, and -1 to 2 starts the
			// sound again.
			if (dirIndex == myDirection)
				return;

			// Local movement starts before the server hears of it, and the send carries the
			// current aim angle.
			ServerDataProcessor.StartLocalMoving(dirIndex);
			if (NetworkController.network != null)
			{
				NetworkController.network.SendDirection(dirIndex, currentInputAngle);
			}
			if (sounds != null)
			{
				if (dirIndex == -1)
					sounds.StopMoving();
				else if (myDirection == -1)
					sounds.StartMoving();
			}
			// Stored last, so the sound checks above still compare against the previous direction.
			myDirection = dirIndex;
		}

		public static void FinishBlocker()
		{
			// The input comes back only while the game scene is still running.
			if (isTotalGameActive)
			{
				isGameActive = true;
			}
		}

		//PLAYERS
		public static void AddPlayerPosition(int id, float3 position)
		{
			playerPositions[id] = position;
			// My own position is mirrored into myPosition as well.
			if (id == myId)
			{
				myPosition = position;
			}
		}

		public static void CreatePlayer(int id, float3 position)
		{
			AddPlayerPosition(id, position);
			// Only CreatePlayer adds the minimap point; later position updates go through
			// AddPlayerPosition alone.
			UIMinimapController.AddPlayer(id, position);
		}

		/// <summary>
		/// Every player dictionary drops the id, the minimap point is removed, and the selector is
		/// marked for a refresh.
		/// </summary>
		public static void RemovePlayer(int id)
		{
			playerPositions.Remove(id);
			playerRadiuses.Remove(id);
			playerLives.Remove(id);
			playerNames.Remove(id);
			UIMinimapController.RemovePlayer(id);
			SelectorController.SetDirty();
		}

		public static void AddPlayerName(int id, string name)
		{
			playerNames[id] = name;
		}

		public static void UpdateName(int type, int id, string name)
		{
			// Type uses the same scheme as the item dictionaries: 0 player, 1 monster, 2 tower.
			// Any other type changes nothing but still marks the selector dirty, and only my own
			// name reaches the top bar.
			if (type == 0)
			{
				playerNames[id] = name;
				if (id == myId)
				{
					UITopbarController.SetName(name);
				}
			}
			else if (type == 1)
			{
				monsterNames[id] = name;
			}
			else if (type == 2)
			{
				towerNames[id] = name;
			}
			SelectorController.SetDirty();
		}

		public static void UpdatePlayerData(int id, float radius, int life, int maxLife)
		{
			// Stores the radius, then shares the life update with the overload below.
			playerRadiuses[id] = radius;
			UpdatePlayerData(id, life, maxLife);
		}

		public static void UpdatePlayerData(int id, int life, int maxLife)
		{
			playerLives[id] = life;
			if (id == myId)
			{
				UITopbarController.UpdateLife(life, maxLife);
			}
			SelectorController.SetDirty();
		}

		public static void PlayerDead(int id, float3 localPosition, float3 serverPosition)
		{
			if (effects != null)
			{
				// Index 0 is used for players here, 1 for monsters and 2 for towers, matching the
				// item scheme.
				effects.DestroyItem(0, ExplosionPosition(localPosition));
			}
			if (sounds != null)
			{
				sounds.DestroyItem(0, localPosition);
			}
			AnalyticsController.PlayerDead(id);

			if (id == myId)
			{
				// My unit stops and the input is blocked until it comes back to life.
				UpdateMyMovement(-1);
				isGameActive = false;
				if (game != null)
				{
					// The block screen comes from the game scene controller; without one, only the
					// input is blocked.
					game.EmitBlockScreen();
				}
			}
		}

		public static void ResurectPlayer(float3 position, bool isMine)
		{
			if (isMine)
			{
				// ResumeGame waits for the location under myPosition before it lifts the block screen.
				myPosition = position;
				if (game != null)
				{
					game.ResumeGame();
				}
				// With blocker entities on, the input stays blocked for resurectBlockTime (0.5 s)
				// after the respawn; otherwise FinishBlocker restores it at once. A respawn of
				// another player's unit does nothing here.
				if (ServerDataProcessor.initBlockerEntiy)
				{
					ServerDataProcessor.CreateBlocker(resurectBlockTime);
				}
				else
				{
					FinishBlocker();
				}
			}
		}

		//MONSTERS
		public static void AddMonsterPosition(int id, float3 position)
		{
			// A removed monster's entities stay for the delete delay; they must not come back here.
			if (monsterPositions.ContainsKey(id))
			{
				monsterPositions[id] = position;
			}
		}

		public static void CreateMonster(int id, float3 position)
		{
			// Creating is the only way a monster id enters monsterPositions, so AddMonsterPosition
			// cannot bring back a removed one.
			monsterPositions[id] = position;
			UIMinimapController.AddMonster(id, position);
		}

		public static void RemoveMonster(int id)
		{
			monsterPositions.Remove(id);
			monsterRadiuses.Remove(id);
			monsterNames.Remove(id);
			UIMinimapController.RemoveMonster(id);
			SelectorController.SetDirty();
		}

		public static void AddMonsterName(int id, string name)
		{
			monsterNames[id] = name;
		}

		public static void UpdateMonsterData(int id, float radius, int life)
		{
			monsterRadiuses[id] = radius;
			SelectorController.SetDirty();
		}

		public static void UpdateMonsterData(int id, int life, int maxLife)
		{
			SelectorController.SetDirty();
		}

		public static void MonsterDead(int id)
		{
			// The position is read first: the processor's MonsterDead removes the monster from here.
			bool isKnown = monsterPositions.ContainsKey(id);
			// An unknown monster still goes to the processor but gets no explosion or sound, since
			// there is no position to place them at.
			float3 position = isKnown ? monsterPositions[id] : float3.zero;

			ServerDataProcessor.MonsterDead(id);

			if (isKnown)
			{
				if (effects != null)
				{
					effects.DestroyItem(1, ExplosionPosition(position));
				}
				if (sounds != null)
				{
					sounds.DestroyItem(1, position);
				}
			}
		}

		public static void MonsterStartAtack(int monsterId, int targetType, int targetId, float atackTime)
		{
			ServerDataProcessor.StartMonsterAtack(monsterId, atackTime);
		}

		//TOWERS
		public static void CreateTower(int id)
		{
			// The tower gets an empty name until UpdateTowerData brings the real one with its
			// position.
			towerNames[id] = "";
		}

		public static void UpdateTowerData(int id, string name, float3 position, float radius, float monsterMinRadius, float monsterMaxRadius, float atackRadius)
		{
			towerNames[id] = name;
			towerPositions[id] = position;
			towerRadiuses[id] = radius;
			// The minimap is told of the tower, with its radius, on every data update.
			UIMinimapController.AddTower(id, position, radius);
			SelectorController.SetDirty();
		}

		public static void RemoveTower(int id)
		{
			towerNames.Remove(id);
			towerPositions.Remove(id);
			towerRadiuses.Remove(id);
			UIMinimapController.RemoveTower(id);
			SelectorController.SetDirty();
		}

		public static void ResurectTower(int id, float3 position)
		{
			ServerDataProcessor.EmitVisualTower(id, position);
		}

		public static void TowerDead(int id, float3 position)
		{
			if (effects != null)
			{
				effects.DestroyItem(2, ExplosionPosition(position));
			}
			if (sounds != null)
			{
				sounds.DestroyItem(2, position);
			}
			AnalyticsController.DestroyTower(id);
		}

		//BULLETS
		public static void CreateBullet(int id, int type, float3 startPosition, int hostType, int hostId, float delay)
		{
			// The start position is kept per bullet id until DestroyBullet or
			// RemoveBulletPositions drops it.
			bulletPositions[id] = startPosition;
			// A player's shot flashes at the muzzle of the host.
			if (hostType == 0)
			{
				// Bullet type 0 takes flash0ParentShift; every other type takes flash1ParentShift.
				ServerDataProcessor.CreateFlash(type, hostId, type == 0 ? flash0ParentShift : flash1ParentShift);
			}
			if (sounds != null)
			{
				sounds.BulletStart(type, startPosition);
			}
		}

		public static void RemoveBulletPositions(int id)
		{
			bulletPositions.Remove(id);
		}

		public static void DestroyBullet(int id, int type, float3 position, bool hasLinkedEffect, int effectPoolIndex, int effectInstanceIndex)
		{
			bulletPositions.Remove(id);
			if (effects != null)
			{
				if (hasLinkedEffect)
				{
					// A linked effect is unlinked by its pool and instance indexes before the
					// finish effect plays at the raised position.
					effects.UnlinkEffect(effectPoolIndex, effectInstanceIndex);
				}
				effects.BulletFinish(type, ExplosionPosition(position));
			}
			if (sounds != null)
			{
				sounds.BulletFinish(type, position);
			}
		}

		public static IntIntBool LinkBulletGOEffect(int type, float3 position, float lifeTime)
		{
			if (effects != null)
			{
				return effects.EmitBulletLinkedEffect(type, position, lifeTime);
			}
			// Without an effects controller the caller gets boolValue false, and the index fields
			// keep their defaults.
			return new IntIntBool { boolValue = false };
		}

		public static void SetEffectPosition(int effectPoolIndex, int effectInstanceIndex, float3 position)
		{
			if (effects != null)
			{
				effects.SetEffectPosition(effectPoolIndex, effectInstanceIndex, position);
			}
		}

		/// <summary>
		/// A bullet (or a hit without one) landed: each hitData entry carries "type" (byte: 0 player,
		/// 1 monster, 2 tower), "id", "life" (after the hit) and "maxLife".
		/// </summary>
		public static void ComeDamage(bool useBullet, int bulletId, int bulletType, float3 position, ISFSArray hitData)
		{
			if (useBullet)
			{
				ServerDataProcessor.RemoveBullet(bulletId, true);
			}
			if (effects != null)
			{
				effects.BulletDamage(bulletType, ExplosionPosition(position));
			}
			if (sounds != null)
			{
				sounds.BulletDamage(bulletType, position);
			}

			// A null hitData still gets the impact effect and sound, but no life changes and no
			// selector refresh.
			if (hitData == null)
				return;

			for (int i = 0; i < hitData.Count; i++)
			{
				ISFSObject hit = hitData.GetSFSObject(i);
				// type is read as a byte and widened to int; the other three fields are ints.
				int type = hit.GetByte("type");
				int id = hit.GetInt("id");
				int life = hit.GetInt("life");
				int maxLife = hit.GetInt("maxLife");

				if (type == 0)
				{
					// A life at or below 0 is passed as the death flag, so a hit leaving life at
					// -5 reports the unit dead.
					ServerDataProcessor.UpdatePlayerLife(id, life, maxLife, life <= 0);
				}
				else if (type == 1)
				{
					// Hit effects need the monster's position, so only known monsters get them,
					// while the life update always goes through.
					if (monsterPositions.ContainsKey(id))
					{
						if (effects != null)
						{
							effects.MonsterDamage(monsterPositions[id]);
						}
						if (sounds != null)
						{
							sounds.MonsterDamageEffect(monsterPositions[id]);
						}
					}
					ServerDataProcessor.UpdateMonsterLife(id, life, maxLife, life <= 0);
				}
				else if (type == 2)
				{
					ServerDataProcessor.UpdateTowerLife(id, life, maxLife, life <= 0);
				}
			}
			// One refresh covers all the hits in the array.
			SelectorController.SetDirty();
		}

		//KILLS
		public static void UpdateKillsNotifications(ISFSArray killsArray)
		{
			// Kills updates are dropped when the scene or its kills table link is missing.
			if (game != null && game.killsShowController != null)
			{
				game.killsShowController.UpdateKillItemsData(killsArray);
			}
		}

		//COLLECTABLES
		public static void AppearDisappearCollectable(int id, int type, double x, double y, float radius, bool emit)
		{
			// emit true adds the collectable. False removes it and plays the collect effect and
			// sound at (x, 0, y), with the server's y becoming world z.
			if (emit)
			{
				ServerDataProcessor.AddCollectable(id, type, (float)x, (float)y, radius);
			}
			else
			{
				ServerDataProcessor.RemoveCollectable(id);
				Vector3 position = new Vector3((float)x, 0f, (float)y);
				if (effects != null)
				{
					effects.Collect(type, position);
				}
				if (sounds != null)
				{
					sounds.Collect(type, position);
				}
			}
		}
	}
}
