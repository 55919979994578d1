// Replaces the SmartFoxServer 2X client API (wire): this stand-in's own format, shared with the stand-in game server.
// A message is one SFSObject sent as a 4-byte big-endian length and UTF-8 JSON in which every value is [typeCode, value]
// (non-finite floats and doubles as the strings "NaN", "Infinity", "-Infinity").
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;

[assembly: InternalsVisibleTo("GameServer")]

namespace Sfs2X
{
	internal static class Wire
	{
		static JsonNode Enc(object v)
		{
			switch (v)
			{
				case byte b: return new JsonArray("b", b);
				case bool z: return new JsonArray("z", z);
				case int i: return new JsonArray("i", i);
				case float f: return new JsonArray("f", float.IsFinite(f) ? f : f.ToString(CultureInfo.InvariantCulture));
				case double d: return new JsonArray("d", Num(d));
				case string s: return new JsonArray("s", s);
				case double[] a: return new JsonArray("D", new JsonArray(a.Select(Num).ToArray()));
				case SFSObject o: return new JsonArray("o", EncObj(o));
				case SFSArray a: return new JsonArray("a", new JsonArray(a.data.Select(Enc).ToArray()));
				default: throw new NotSupportedException("SFS value type " + v?.GetType());
			}
		}

		static JsonNode Num(double d) { return double.IsFinite(d) ? d : d.ToString(CultureInfo.InvariantCulture); }
		static double Dbl(JsonNode v) { return v.GetValueKind() == JsonValueKind.String ? double.Parse((string)v, CultureInfo.InvariantCulture) : v.GetValue<double>(); }

		static JsonObject EncObj(SFSObject o)
		{
			var j = new JsonObject();
			foreach (var kv in o.data) j[kv.Key] = Enc(kv.Value);
			return j;
		}

		static object Dec(JsonNode n)
		{
			JsonNode v = n[1];
			switch ((string)n[0])
			{
				case "b": return v.GetValue<byte>();
				case "z": return v.GetValue<bool>();
				case "i": return v.GetValue<int>();
				case "f": return v.GetValueKind() == JsonValueKind.String ? float.Parse((string)v, CultureInfo.InvariantCulture) : v.GetValue<float>();
				case "d": return Dbl(v);
				case "s": return v.GetValue<string>();
				case "D": return v.AsArray().Select(Dbl).ToArray();
				case "o": return DecObj(v.AsObject());
				case "a": { var a = new SFSArray(); a.data.AddRange(v.AsArray().Select(Dec)); return a; }
				default: throw new InvalidDataException("SFS type code " + n[0]);
			}
		}

		static SFSObject DecObj(JsonObject j)
		{
			var o = new SFSObject();
			foreach (var kv in j) o.data[kv.Key] = Dec(kv.Value);
			return o;
		}

		public static void Write(Stream s, SFSObject m)
		{
			byte[] body = Encoding.UTF8.GetBytes(EncObj(m).ToJsonString());
			byte[] buf = new byte[4 + body.Length];
			BinaryPrimitives.WriteInt32BigEndian(buf, body.Length);
			body.CopyTo(buf, 4);
			s.Write(buf, 0, buf.Length);
			s.Flush();
		}

		// Returns null at the end of the stream. first = a first byte the caller has already read (or -1).
		public static SFSObject Read(Stream s, int first = -1)
		{
			byte[] head = new byte[4];
			int at = 0;
			if (first >= 0) head[at++] = (byte)first;
			if (!Fill(s, head, at)) return null;
			int len = BinaryPrimitives.ReadInt32BigEndian(head);
			if (len < 0 || len > 1 << 24) throw new InvalidDataException("bad frame length " + len);
			byte[] body = new byte[len];
			if (!Fill(s, body, 0)) throw new EndOfStreamException();
			return DecObj(JsonNode.Parse(body).AsObject());
		}

		static bool Fill(Stream s, byte[] buf, int at)
		{
			while (at < buf.Length)
			{
				int n = s.Read(buf, at, buf.Length - at);
				if (n <= 0) return false;
				at += n;
			}
			return true;
		}
	}
}
