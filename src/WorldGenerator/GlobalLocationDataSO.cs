/*
 * Asset holding integer U/V bounds, a float size, a navmesh name and link, and a list of start
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerator {
	public class GlobalLocationDataSO : ScriptableObject {
		public int minU;
		public int minV;
		public int maxU;
		public int maxV;
		public float size;
		public string navmeshName;
		public string navmeshLink;
		public List<Vector3> startPositions;
	}
}
