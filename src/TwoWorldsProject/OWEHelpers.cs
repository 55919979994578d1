using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace TwoWorldsProject
{
	/// <summary>
	/// Helpers of the network and location loading code: logging, location load order, bundle
	/// bookkeeping and parsing of transforms and vectors.
	/// </summary>
	public static class OWEHelpers
	{
		/// <summary>
		/// isImportant marks failures and other notable steps; they are logged with a "Warning: " mark.
		/// </summary>
		public static void Log(string message, bool isImportant = false)
		{
			Debug.Log(isImportant ? "Warning: " + message : message);
		}

		/// <summary>
		/// The location (u, v) first, then the ones around it, leaving out any outside the bounds
		/// (bounds included).
		/// </summary>
		public static IntInt[] FormLoadSequence(int u, int v, int minU, int maxU, int minV, int maxV)
		{
			List<IntInt> sequence = new List<IntInt>();
			int[] shifts = new int[] { 0, 0, -1, 0, 1, 0, 0, -1, 0, 1, -1, -1, 1, -1, -1, 1, 1, 1 };
			for (int i = 0; i < shifts.Length; i += 2)
			{
				int lu = u + shifts[i];
				int lv = v + shifts[i + 1];
				if (lu >= minU && lu <= maxU && lv >= minV && lv <= maxV)
				{
					sequence.Add(new IntInt { value01 = lu, value02 = lv });
				}
			}
			return sequence.ToArray();
		}

		/// <summary>
		/// The last folder name of a path, a trailing slash ignored: "a/b/Bundles/" gives "Bundles".
		/// </summary>
		public static string GetLastFolder(string path)
		{
			string trimmed = path.TrimEnd('/', '\\');
			return trimmed.Substring(trimmed.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		}

		public static string ListToString(List<Vector3> list)
		{
			return string.Join(", ", list);
		}

		public static string GetKeysString(Dictionary<string, AssetBundle> dictionary)
		{
			return string.Join(", ", dictionary.Keys);
		}

		/// <summary>
		/// Bundle lists are kept per occurrence (each one is counted once when loaded and released
		/// once when unloaded), so the lists are joined, not de-duplicated.
		/// </summary>
		public static string[] UnionArrays(string[] a, string[] b)
		{
			string[] result = new string[a.Length + b.Length];
			a.CopyTo(result, 0);
			b.CopyTo(result, a.Length);
			return result;
		}

		public static void IncreaseCounter(Dictionary<string, int> counters, string key)
		{
			if (counters.ContainsKey(key))
				counters[key]++;
			else
				counters.Add(key, 1);
		}

		/// <summary>
		/// Bundle links name their kind: a link containing "texture", "shader", "material" or
		/// "mesh" (any case) is of that type; anything else is Unknown.
		/// </summary>
		public static AssetType GetAssetTypeFromLink(string link)
		{
			string l = link.ToLowerInvariant();
			if (l.Contains("texture"))
				return AssetType.Texture;
			if (l.Contains("shader"))
				return AssetType.Shader;
			if (l.Contains("material"))
				return AssetType.Material;
			if (l.Contains("mesh"))
				return AssetType.Mesh;
			return AssetType.Unknown;
		}

		static float ReadAttribute(XmlAttributeCollection attributes, string name, float defaultValue)
		{
			XmlNode node = attributes == null ? null : attributes.GetNamedItem(name);
			return node == null ? defaultValue : float.Parse(node.Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A transform node in the attribute style of the location XML: position_x/_y/_z,
		/// rotation_x/_y/_z (Euler degrees, or a quaternion when rotation_w is given) and
		/// scale_x/_y/_z; missing attributes keep the identity values.
		/// </summary>
		public static Matrix4x4 NodeToMatrix(XmlNode transformNode)
		{
			XmlAttributeCollection attr = transformNode.Attributes;
			Vector3 position = new Vector3(ReadAttribute(attr, "position_x", 0f), ReadAttribute(attr, "position_y", 0f), ReadAttribute(attr, "position_z", 0f));
			float rx = ReadAttribute(attr, "rotation_x", 0f);
			float ry = ReadAttribute(attr, "rotation_y", 0f);
			float rz = ReadAttribute(attr, "rotation_z", 0f);
			Quaternion rotation = (attr != null && attr.GetNamedItem("rotation_w") != null) ? new Quaternion(rx, ry, rz, ReadAttribute(attr, "rotation_w", 1f)) : Quaternion.Euler(rx, ry, rz);
			Vector3 scale = new Vector3(ReadAttribute(attr, "scale_x", 1f), ReadAttribute(attr, "scale_y", 1f), ReadAttribute(attr, "scale_z", 1f));
			return Matrix4x4.TRS(position, rotation, scale);
		}

		public static Vector3 TfmToPosition(Matrix4x4 tfm)
		{
			return new Vector3(tfm.m03, tfm.m13, tfm.m23);
		}

		public static Quaternion TfmToRotation(Matrix4x4 tfm)
		{
			return tfm.rotation;
		}

		public static Vector3 TfmToScale(Matrix4x4 tfm)
		{
			return tfm.lossyScale;
		}

		/// <summary>
		/// Parses "x, y, z", with or without brackets (invariant culture); missing or bad parts are 0.
		/// </summary>
		public static Vector3 StringToVector3(string value)
		{
			string[] parts = value.Trim().Trim('(', ')', '[', ']').Split(',', ';');
			float[] xyz = new float[3];
			for (int i = 0; i < parts.Length && i < 3; i++)
			{
				float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i]);
			}
			return new Vector3(xyz[0], xyz[1], xyz[2]);
		}
	}
}
