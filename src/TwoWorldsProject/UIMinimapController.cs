/*
 * Draws a minimap under one root RectTransform: image segments for map locations, plus point
 * markers for towers, monsters and other players. World x and z map to minimap x and y through one
 * scale factor. Tower, monster and player adds made while inactive are held in buffers, and Init
 * replays them once it gets a non-null root. UpdateMinimap scrolls the root against the local
 * player's position and moves the monster and player markers to positions read from GameData.
 * Deinit destroys all markers and segments and empties the buffers.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using System.Collections.Generic;

namespace TwoWorldsProject
{
	public static class UIMinimapController
	{
		/// <summary>
		/// False until Init gets a non-null root, and again after Deinit. While false, tower,
		/// monster and player adds go to the buffers and segment calls do nothing.
		/// </summary>
		static bool isActive;

		/// <summary>
		/// A buffered tower's position and radius are stored under the same id in two dictionaries.
		/// Only the first add for each id is kept.
		/// </summary>
		static Dictionary<int, float3> towerPositionsBuffer = new Dictionary<int, float3> ();
		static Dictionary<int, float> towerRadiusesBuffer = new Dictionary<int, float> ();
		static Dictionary<int, float3> monsterBuffer = new Dictionary<int, float3> ();
		static Dictionary<int, float3> playerBuffer = new Dictionary<int, float3> ();

		static MonoBehaviour monobeh;

		static int zoneSize;

		static Color mapColor;

		static RectTransform minimapRoot;

		static int minimapLocationSize;

		/// <summary>
		/// Minimap units per world unit, minimapLocationSize / locationSize. For example, 100 / 500
		/// = 0.2 maps world x 250, z -100 to minimap (50, -20).
		/// </summary>
		static float locationToMinimapCoefficient;

		//Локации
		static Dictionary<IntInt, RectTransform> minimapSegments;

		//Для компонентов из игры
		static Dictionary<int, RectTransform> towerEntities;
		static Dictionary<int, RectTransform> monsterEntities;
		static Dictionary<int, RectTransform> playerEntities;

		/// <summary>
		/// When false, RemoveTower leaves tower markers in place.
		/// </summary>
		static bool removeNonvisibleTowers;

		static GameObject towerPointPrefab;
		static GameObject monsterPointPrefab;
		static GameObject playerPointPrefab;

		//--------------------------------------------------------------------------------------------------------------
		public static void Init (MonoBehaviour _monobeh, RectTransform _minimapRoot, int _minimapSize, int _minimapLocationSize, float _locationSize, Color _mapColor, bool _removeNonvisibleTowers, GameObject _towerPointPrefab, GameObject _monsterPointPrefab, GameObject _playerPointPrefab)
		{
			// A null root leaves the minimap inactive, so later adds keep going into the buffers.
			if (_minimapRoot != null) {
				monobeh = _monobeh;

				minimapSegments = new Dictionary<IntInt, RectTransform> ();

				towerEntities = new Dictionary<int, RectTransform> ();
				monsterEntities = new Dictionary<int, RectTransform> ();
				playerEntities = new Dictionary<int, RectTransform> ();

				removeNonvisibleTowers = _removeNonvisibleTowers;

				minimapRoot = _minimapRoot;

				zoneSize = _minimapSize;

				minimapLocationSize = _minimapLocationSize;

				mapColor = _mapColor;

				locationToMinimapCoefficient = (float)minimapLocationSize / _locationSize;

				towerPointPrefab = _towerPointPrefab;
				monsterPointPrefab = _monsterPointPrefab;
				playerPointPrefab = _playerPointPrefab;

				// Set before the replay below; the Process methods create markers without checking
				// isActive.
				isActive = true;

				//TOWER
				if (towerPositionsBuffer.Count > 0) {
					// Each buffered id becomes one marker. The buffers are then cleared so the
					// same entries are not created again.
					foreach (int key in towerPositionsBuffer.Keys) {
						AddTowerProcess (key, towerPositionsBuffer [key], towerRadiusesBuffer [key]);
					}
				}

				towerPositionsBuffer.Clear ();
				towerRadiusesBuffer.Clear ();

				//MONSTERS
				if (monsterBuffer.Count > 0) {
					foreach (int key in monsterBuffer.Keys) {
						AddMonsterProcess (key, monsterBuffer [key]);
					}
				}

				monsterBuffer.Clear ();

				//PLAYERS
				if (playerBuffer.Count > 0) {
					foreach (int key in playerBuffer.Keys) {
						AddPlayerProcess (key, playerBuffer [key]);
					}
				}

				playerBuffer.Clear ();
			} else
				isActive = false;
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void Deinit ()
		{
			// The cleanup runs only if Init has created the dictionaries. The null checks skip
			// markers whose GameObjects Unity has already destroyed, because a destroyed
			// UnityEngine.Object compares equal to null.
			isActive = false;

			if (minimapSegments != null) {
				foreach (IntInt key in minimapSegments.Keys) {
					if (minimapSegments [key] != null)
						Object.Destroy (minimapSegments [key].gameObject);
				}
				minimapSegments.Clear ();

				foreach (int key in playerEntities.Keys) {
					if (playerEntities [key] != null)
						Object.Destroy (playerEntities [key].gameObject);
				}
				playerEntities.Clear ();

				foreach (int key in monsterEntities.Keys) {
					if (monsterEntities [key] != null)
						Object.Destroy (monsterEntities [key].gameObject);
				}
				monsterEntities.Clear ();

				foreach (int key in towerEntities.Keys) {
					if (towerEntities [key] != null)
						Object.Destroy (towerEntities [key].gameObject);
				}
				towerEntities.Clear ();

				towerPositionsBuffer.Clear ();
				towerRadiusesBuffer.Clear ();
				monsterBuffer.Clear ();
				playerBuffer.Clear ();
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void UpdateMinimap (Vector2 playerPosition)
		{
			if (isActive) {
				// Shifting the root by the negated, scaled player position keeps the player at the
				// parent's origin. With coefficient 0.2, a player at (250, 100) moves the root to
				// (-50, -20).
				minimapRoot.anchoredPosition = new Vector2 (-playerPosition.x * locationToMinimapCoefficient, -playerPosition.y * locationToMinimapCoefficient);

				// A marker whose id is missing from GameData keeps its last position.
				foreach (int key in monsterEntities.Keys) {
					if (GameData.monsterPositions.ContainsKey (key)) {
						RectTransform entity = monsterEntities [key];
						float3 position = GameData.monsterPositions [key];
						entity.anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
					}
				}

				foreach (int key in playerEntities.Keys) {
					if (GameData.playerPositions.ContainsKey (key)) {
						RectTransform entity = playerEntities [key];
						float3 position = GameData.playerPositions [key];
						entity.anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
					}
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddPlayerProcess (int id, float3 position)
		{
			// Creates a marker without checking for duplicates. Dictionary.Add throws if the id
			// already has one, so AddPlayer checks ContainsKey first. SetAsLastSibling draws the
			// marker above the location segments.
			GameObject pointGO = Object.Instantiate (playerPointPrefab);
			pointGO.transform.SetParent (minimapRoot, false);
			RectTransform pointRT = pointGO.GetComponent<RectTransform> ();
			pointRT.SetAsLastSibling ();

			pointRT.anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
				
			playerEntities.Add (id, pointRT);
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddPlayer (int id, float3 position)
		{
			if (isActive) {
				// The local player never gets a marker and is never buffered; its position drives
				// the root scroll instead.
				if (id != GameData.myId) {
					if (!playerEntities.ContainsKey (id))
						AddPlayerProcess (id, position);
					else
						playerEntities [id].anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
				}
			} else {
				// While inactive, only the first position for each id is kept; later calls for the
				// same id don't update it.
				if (id != GameData.myId && !playerBuffer.ContainsKey (id)) {
					playerBuffer.Add (id, position);
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void RemovePlayer (int id)
		{
			if (isActive) {
				if (id != GameData.myId) {
					if (playerEntities.ContainsKey (id)) {
						Object.Destroy (playerEntities [id].gameObject);
						playerEntities.Remove (id);
					}
				}
			}

			if (playerBuffer.ContainsKey (id))
				playerBuffer.Remove (id);
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddTowerProcess (int id, float3 position, float radius)
		{
			GameObject pointGO = Object.Instantiate (towerPointPrefab);
			pointGO.transform.SetParent (minimapRoot, false);
			RectTransform pointRT = pointGO.GetComponent<RectTransform> ();
			pointRT.SetAsLastSibling ();

			// Width and height both equal the scaled radius, so a radius of 50 at coefficient 0.2
			// gives a 10 by 10 marker.
			pointRT.sizeDelta = new Vector2 (radius * locationToMinimapCoefficient, radius * locationToMinimapCoefficient);
			pointRT.anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);

			towerEntities.Add (id, pointRT);
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddTower (int id, float3 position, float radius)
		{
			if (isActive) {
				// For a tower that already has a marker, only its position is updated; the radius
				// passed in is ignored.
				if (!towerEntities.ContainsKey (id))
					AddTowerProcess (id, position, radius);
				else
					towerEntities [id].anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
			} else {
				if (!towerPositionsBuffer.ContainsKey (id)) {
					towerPositionsBuffer.Add (id, position);
					towerRadiusesBuffer.Add (id, radius);
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void RemoveTower (int id)
		{
			if (isActive && removeNonvisibleTowers) {
				if (towerEntities.ContainsKey (id)) {
					Object.Destroy (towerEntities [id].gameObject);
					towerEntities.Remove (id);
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddMonsterProcess (int id, float3 position)
		{
			GameObject pointGO = Object.Instantiate (monsterPointPrefab);
			pointGO.transform.SetParent (minimapRoot, false);
			RectTransform pointRT = pointGO.GetComponent<RectTransform> ();
			pointRT.SetAsLastSibling ();

			pointRT.anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);

			monsterEntities.Add (id, pointRT);
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddMonster (int id, float3 position)
		{
			if (isActive) {
				if (!monsterEntities.ContainsKey (id))
					AddMonsterProcess (id, position);
				else
					monsterEntities [id].anchoredPosition = new Vector2 (position.x * locationToMinimapCoefficient, position.z * locationToMinimapCoefficient);
			} else {
				if (!monsterBuffer.ContainsKey (id)) {
					monsterBuffer.Add (id, position);
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void RemoveMonster (int id)
		{
			if (isActive) {
				if (monsterEntities.ContainsKey (id)) {
					Object.Destroy (monsterEntities [id].gameObject);
					monsterEntities.Remove (id);
				}
			}

			// Monsters are also dropped from the buffer so one removed before Init is not created
			// later; players do the same, towers have no such step.
			if (monsterBuffer.ContainsKey (id))
				monsterBuffer.Remove (id);
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void AddLocationMinimap (Sprite locSprite, int u, int v)
		{
			// Segments are keyed by grid cell (u, v). A cell that already has a segment is
			// ignored, and so is every call made while inactive.
			IntInt key = new IntInt{ value01 = u, value02 = v };
			if (isActive && !minimapSegments.ContainsKey (key)) {
				GameObject segmentGO = new GameObject ();
				segmentGO.transform.SetParent (minimapRoot, false);

				Image segmentI = segmentGO.AddComponent<Image> ();
				RectTransform segmentRT = segmentGO.GetComponent<RectTransform> ();
				// First sibling, so segments are drawn before and beneath every marker.
				segmentRT.SetAsFirstSibling ();

				minimapSegments.Add (key, segmentRT);

				//основные компоненты компонента
				segmentI.sprite = locSprite;
				segmentI.color = mapColor;

				// Pointer events pass through the segment image.
				segmentI.raycastTarget = false;

				//размеры
				segmentRT.sizeDelta = new Vector2 (minimapLocationSize, minimapLocationSize);
				// Each segment is a minimapLocationSize square placed on the grid. With a size of
				// 100, cell (2, -1) sits at (200, -100).
				segmentRT.anchoredPosition = new Vector2 (u * minimapLocationSize, v * minimapLocationSize);
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		public static void DeleteLocationMinimap (int u, int v)
		{
			// Deletion only happens while active.
			if (isActive) {
				IntInt key = new IntInt{ value01 = u, value02 = v };
				if (minimapSegments.ContainsKey (key)) {
					Object.Destroy (minimapSegments [key].gameObject);
					minimapSegments.Remove (key);
				}
			}
		}
	}
}
