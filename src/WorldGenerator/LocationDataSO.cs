/*
 * Asset types for placed objects. Each location has a transform, a minimap name and link, and a
 * list of items, each with its own transform and mesh and material names and links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerator {
	/// <summary>
	/// Serializable so item entries are saved inside the LocationDataSO list.
	/// </summary>
	[Serializable]
	public class ItemSO {
		public string name;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
		public string meshName;
		public string meshLink;
		public string materialName;
		public string materialLink;
	}

	public class LocationDataSO : ScriptableObject {
		public List<ItemSO> items;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
		public string minimapName;
		public string minimapLink;
	}
}
