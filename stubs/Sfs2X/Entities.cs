// Replaces the SmartFoxServer 2X client API (Sfs2X.Entities, Sfs2X.Entities.Variables): users, rooms, MMO items and their variables.
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
	public interface Variable
	{
		string Name { get; }
		int GetIntValue(); double GetDoubleValue(); string GetStringValue(); bool GetBoolValue();
	}
	public interface UserVariable : Variable { }
	public interface IMMOItemVariable : Variable { }

	// One variable; the getters cast, so reading a value as another type throws as in the real API (floats travel as doubles).
	internal class SFSVariable : UserVariable, IMMOItemVariable
	{
		internal readonly object value;
		internal SFSVariable(string name, object value) { Name = name; this.value = value; }
		public string Name { get; }
		public int GetIntValue() { return (int)value; }
		public double GetDoubleValue() { return (double)value; }
		public string GetStringValue() { return (string)value; }
		public bool GetBoolValue() { return (bool)value; }
		public override string ToString() { return "[Var: " + Name + "=" + value + "]"; }
	}
}

namespace Sfs2X.Entities
{
	/// <summary>
	/// The real User also has members such as IsItMe and GetVariables; this stub keeps only the id,
	/// the name and the lookup of single variables.
	/// </summary>
	public interface User
	{
		int Id { get; }
		string Name { get; }
		UserVariable GetVariable(string varName);
		bool ContainsVariable(string name);
	}

	/// <summary>
	/// The real Room also reports its users and its variables; in this stub a room has only an id
	/// and a name.
	/// </summary>
	public interface Room
	{
		int Id { get; }
		string Name { get; }
	}

	public interface IMMOItem
	{
		int Id { get; }
		IMMOItemVariable GetVariable(string name);
		bool ContainsVariable(string name);
	}

	public class SFSRoom : Room
	{
		internal SFSRoom(int id, string name) { Id = id; Name = name; }
		public int Id { get; }
		public string Name { get; }
		public override string ToString() { return "[Room: " + Name + ", Id: " + Id + "]"; }
	}

	public class MMORoom : SFSRoom
	{
		internal MMORoom(int id, string name) : base(id, name) { }
	}

	// Variables of a user or an item, updated in place from the server's snapshots.
	internal abstract class VarHolder
	{
		internal readonly Dictionary<string, SFSVariable> vars = new Dictionary<string, SFSVariable>();
		public bool ContainsVariable(string name) { return vars.ContainsKey(name); }
		internal void Apply(SFSObject v, List<string> changed)
		{
			if (v == null) return;
			foreach (var kv in v.data)
			{
				if (!vars.TryGetValue(kv.Key, out SFSVariable old) || !Equals(old.value, kv.Value)) changed?.Add(kv.Key);
				vars[kv.Key] = new SFSVariable(kv.Key, kv.Value);
			}
		}
	}

	internal class SFSUser : VarHolder, User
	{
		internal SFSUser(int id) { Id = id; }
		public int Id { get; }
		public string Name { get; internal set; }
		public UserVariable GetVariable(string varName) { return vars.TryGetValue(varName, out SFSVariable v) ? v : null; }
		public override string ToString() { return "[User: " + Name + ", Id: " + Id + "]"; }
	}

	internal class MMOItem : VarHolder, IMMOItem
	{
		internal MMOItem(int id) { Id = id; }
		public int Id { get; }
		public IMMOItemVariable GetVariable(string name) { return vars.TryGetValue(name, out SFSVariable v) ? v : null; }
		public override string ToString() { return "[MMOItem: " + Id + "]"; }
	}
}
