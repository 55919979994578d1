// Replaces the SmartFoxServer 2X client API (Sfs2X.Entities.Data): typed key/value objects and arrays, as the project puts and gets them.
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
	/// <summary>
	/// The real ISFSObject also handles other value types, such as GetLong and PutLong, and has
	/// checks such as ContainsKey; this stub offers only these getters and putters.
	/// </summary>
	public interface ISFSObject
	{
		byte GetByte(string key); bool GetBool(string key); int GetInt(string key); float GetFloat(string key); double GetDouble(string key);
		string GetUtfString(string key); double[] GetDoubleArray(string key); ISFSObject GetSFSObject(string key); ISFSArray GetSFSArray(string key);
		void PutByte(string key, byte val); void PutBool(string key, bool val); void PutInt(string key, int val); void PutFloat(string key, float val);
		void PutDouble(string key, double val); void PutUtfString(string key, string val); void PutDoubleArray(string key, double[] val);
		void PutSFSObject(string key, ISFSObject val); void PutSFSArray(string key, ISFSArray val);
	}

	/// <summary>
	/// The real ISFSArray also holds values of plain types, through methods such as AddInt and
	/// GetInt; this stub's array holds only objects.
	/// </summary>
	public interface ISFSArray
	{
		int Count { get; }
		ISFSObject GetSFSObject(int index);
		void AddSFSObject(ISFSObject val);
	}

	public class SFSObject : ISFSObject
	{
		// Values keep their exact boxed type (byte, bool, int, float, double, string, double[], SFSObject, SFSArray).
		internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
		public static SFSObject NewInstance() { return new SFSObject(); }
		T Get<T>(string key) { return data.TryGetValue(key, out object v) && v != null ? (T)v : default; }
		public byte GetByte(string key) { return Get<byte>(key); }
		public bool GetBool(string key) { return Get<bool>(key); }
		public int GetInt(string key) { return Get<int>(key); }
		public float GetFloat(string key) { return Get<float>(key); }
		public double GetDouble(string key) { return Get<double>(key); }
		public string GetUtfString(string key) { return Get<string>(key); }
		public double[] GetDoubleArray(string key) { return Get<double[]>(key); }
		public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }
		public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
		public void PutByte(string key, byte val) { data[key] = val; }
		public void PutBool(string key, bool val) { data[key] = val; }
		public void PutInt(string key, int val) { data[key] = val; }
		public void PutFloat(string key, float val) { data[key] = val; }
		public void PutDouble(string key, double val) { data[key] = val; }
		public void PutUtfString(string key, string val) { data[key] = val; }
		public void PutDoubleArray(string key, double[] val) { data[key] = val; }
		public void PutSFSObject(string key, ISFSObject val) { data[key] = val; }
		public void PutSFSArray(string key, ISFSArray val) { data[key] = val; }
	}

	public class SFSArray : ISFSArray
	{
		internal readonly List<object> data = new List<object>();
		public static SFSArray NewInstance() { return new SFSArray(); }
		public int Count { get { return data.Count; } }
		public ISFSObject GetSFSObject(int index) { return (ISFSObject)data[index]; }
		public void AddSFSObject(ISFSObject val) { data.Add(val); }
	}
}
