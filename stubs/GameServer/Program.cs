// Stand-in for the game's server (SmartFoxServer 2X with the game extension, the IP look-up page and the content host):
// one zone, one MMO room and a small world (monsters, towers, collectables), all computed from what clients send.
// Game protocol: the stand-in Sfs2X wire format; HTTP on the same ports (first byte 0 = game frame, else HTTP):
// GET /ip -> "127.0.0.1", GET /content/<path> -> file under the content folder, otherwise 404.
// Settings (NAME=VALUE arguments, else environment): GAME_TCP_PORT 9933, GAME_HTTP_PORT 8080, GAME_ZONE TwoWorlds,
// GAME_ROOM_SIZE 10, GAME_CONTENT ./example/content. Stdin: admin TEXT | mod TEXT | private USERNAME TEXT | kick USERNAME.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;

/// <summary>
/// Runs the whole world in one process: each accepted loopback connection gets its own thread, and
/// its first byte picks between a single HTTP reply and a stream of game frames. Game handlers,
/// stdin commands and the tick every 100 ms all take the one lock L, so the shared lists of
/// players, items and bullets are changed by one caller at a time. A connection reaches its user
/// through Conn.P, and the user reaches its connection back through P.C.
/// </summary>
class Conn { public TcpClient Tcp; public Stream S; public P P; public string Ep; }

class P
{
	public int Id, Model, Life, MaxLife, Dir = -1, PK, MK, TK, Deaths;
	public string Name; public Conn C; public bool InRoom, Dirty;
	public double X, Y, LastFire = -99, RespawnAt; public float A, MA;
	public HashSet<int> SU = new HashSet<int>(), SI = new HashSet<int>();
	public Program.Model M => Program.Models[Model];
}

class Item
{
	public int Id, Kind, Type, Life, MaxLife, State, TargetId = -1, HitTarget, Sync;
	public string Name; public bool Active = true;
	public double X, Y, SX, SY, TX, TY, R, Next, HitAt = -1, BackAt = -1;
}

class Bullet { public int Id, Type, HostType, HostId, Damage; public double X, Y, R, At; }

class Program
{
	public record Model(double Speed, int Life, double Radius, double Cooldown, double Range, double BulletSpeed, int Damage, double DamageRadius);
	// Model 0 shoots straight bullets (type 0), model 1 ballistic rockets (type 1).
	public static readonly Model[] Models = { new Model(6, 100, 1.0, 0.4, 12, 30, 10, 0.5), new Model(5, 150, 1.2, 1.2, 15, 12, 30, 2.0) };
	const double AOI = 30, Bound = 50, MonsterSpeed = 3, MonsterReach = 1, MonsterAggro = 8, MonsterLeash = 20, AtackTime = 0.6, TowerRange = 10;
	const int MonsterLife = 60, MonsterDamage = 8, TowerLife = 300, TowerDamage = 15;
	const string RoomName = "Arena";

	static readonly object L = new object();
	static readonly Stopwatch SW = Stopwatch.StartNew();
	static readonly Random Rnd = new Random();
	static readonly List<P> Players = new List<P>();
	static readonly List<Item> Items = new List<Item>();
	static readonly List<Bullet> Bullets = new List<Bullet>();
	static string[] Args; static string Zone, Content; static int RoomSize, NextUser, NextId;
	static double Now => SW.Elapsed.TotalSeconds;
	static IEnumerable<P> Room => Players.Where(p => p.InRoom);

	static string Cfg(string name, string def) =>
		Args.Select(a => a.Split('=', 2)).Where(kv => kv.Length == 2 && kv[0] == name).Select(kv => kv[1]).LastOrDefault()
		?? Environment.GetEnvironmentVariable(name) ?? def;

	static void Log(string s) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);

	static void Main(string[] args)
	{
		Args = args;
		int tcpPort = int.Parse(Cfg("GAME_TCP_PORT", "9933")), httpPort = int.Parse(Cfg("GAME_HTTP_PORT", "8080"));
		Zone = Cfg("GAME_ZONE", "TwoWorlds");
		RoomSize = int.Parse(Cfg("GAME_ROOM_SIZE", "10"));
		Content = Path.GetFullPath(Cfg("GAME_CONTENT", "example/content"));
		BuildWorld();
		foreach (int port in new[] { tcpPort, httpPort }.Distinct())
		{
			var l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			new Thread(() => { for (;;) { TcpClient c = l.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
		}
		Log($"game server on 127.0.0.1:{tcpPort} and :{httpPort} (HTTP /ip, /content/ from {Content}); zone '{Zone}', room '{RoomName}' max {RoomSize} users");
		foreach (Item i in Items) Log($"item {i.Id}: {i.Name} kind {i.Kind} type {i.Type} at ({i.X}, {i.Y})");
		new Thread(() => { for (;;) { Thread.Sleep(100); lock (L) Tick(); } }) { IsBackground = true }.Start();
		for (string line; (line = Console.ReadLine()) != null;) lock (L) Command(line.Trim());
		Thread.Sleep(Timeout.Infinite);   // stdin closed: keep serving
	}

	static void BuildWorld()
	{
		foreach (var (x, y, t) in new[] { (20.0, 20.0, 0), (-20.0, -20.0, 1) })
			Items.Add(new Item { Id = ++NextId, Kind = 2, Type = t, Name = "Tower " + (t + 1), X = x, Y = y, R = 2, Life = TowerLife, MaxLife = TowerLife });
		foreach (var (x, y) in new[] { (10.0, 0.0), (-10.0, 0.0), (0.0, 12.0), (0.0, -12.0), (16.0, 24.0), (-24.0, -16.0) })
			Items.Add(new Item { Id = ++NextId, Kind = 0, Name = "Monster", X = x, Y = y, SX = x, SY = y, TX = x, TY = y, R = 1, Life = MonsterLife, MaxLife = MonsterLife });
		foreach (var (x, y, t) in new[] { (4.0, 4.0, 0), (-4.0, 4.0, 1), (4.0, -4.0, 0), (-4.0, -4.0, 1) })
			Items.Add(new Item { Id = ++NextId, Kind = 3, Type = t, Name = "Collectable", X = x, Y = y, R = 0.8 });
	}

	// ---- messages (values keep their exact types: byte, bool, int, float, double, string, SFSObject, SFSArray) ----
	static SFSObject Put(SFSObject o, params object[] kv) { for (int i = 0; i < kv.Length; i += 2) o.data[(string)kv[i]] = kv[i + 1]; return o; }
	static SFSObject O(params object[] kv) => Put(new SFSObject(), kv);
	static SFSObject Msg(string t, params object[] kv) => Put(O("t", t), kv);
	static SFSArray Arr(IEnumerable<SFSObject> list) { var a = new SFSArray(); a.data.AddRange(list); return a; }
	static void Send(Conn c, SFSObject m) { try { Wire.Write(c.S, m); } catch (Exception) { c.Tcp.Close(); } }
	static void Send(IEnumerable<P> to, SFSObject m) { foreach (P p in to.Distinct().ToList()) Send(p.C, m); }
	static void Ext(IEnumerable<P> to, string cmd, SFSObject prm) => Send(to, Msg(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", prm));
	static double D(double x1, double y1, double x2, double y2) => Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
	static IEnumerable<P> Near(double x, double y) => Room.Where(p => D(p.X, p.Y, x, y) <= AOI);
	static IEnumerable<P> Viewers(P q) => Room.Where(p => p == q || p.SU.Contains(q.Id));
	static IEnumerable<P> Viewers(Item i) => Room.Where(p => p.SI.Contains(i.Id));

	static SFSObject Snap(P p) => O("id", p.Id, "n", p.Name, "v", O("i", p.Id, "n", p.Name, "x", p.X, "y", p.Y, "a", (double)p.A, "ma", (double)p.MA,
		"im", p.Dir >= 0 && p.Life > 0, "mi", p.Model, "sp", p.M.Speed, "l", p.Life, "ml", p.MaxLife, "r", p.M.Radius, "cd", p.M.Cooldown));

	static SFSObject Snap(Item i)
	{
		SFSObject v = O("sik", i.Kind, "sit", i.Type, "i", i.Id, "n", i.Name, "x", i.X, "y", i.Y, "r", i.R);
		if (i.Kind != 3) Put(v, "l", i.Life, "ml", i.MaxLife);
		if (i.Kind == 0) Put(v, "sp", MonsterSpeed, "st", i.State, "tei", i.TargetId, "tet", i.TargetId >= 0 ? 0 : -1, "tlx", i.TX, "tly", i.TY, "md", MonsterDamage, "mdr", MonsterReach);
		if (i.Kind == 2) Put(v, "tmmi", 3.0, "tmma", 8.0, "tar", TowerRange);
		return O("id", i.Id, "v", v);
	}

	// ---- connections ----
	static void Serve(TcpClient c)
	{
		var conn = new Conn { Tcp = c, S = c.GetStream(), Ep = c.Client.RemoteEndPoint.ToString() };
		bool game = false;
		try
		{
			int b = conn.S.ReadByte();
			if (b > 0) { Http(conn.S, (char)b); return; }
			if (b < 0) return;
			game = true;
			lock (L) Log("connect " + conn.Ep);
			for (SFSObject m = Wire.Read(conn.S, b); m != null; m = Wire.Read(conn.S)) lock (L) Handle(conn, m);
		}
		catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException)) { Log($"bad input from {conn.Ep}: {e.Message}"); }
		catch (Exception) { }
		finally
		{
			if (game) lock (L) { Log($"disconnect {conn.Ep}" + (conn.P != null ? $" '{conn.P.Name}'" : "")); Drop(conn, false); }
			c.Close();
		}
	}

	static void Http(Stream s, char first)
	{
		var r = new StreamReader(s, Encoding.ASCII);
		string[] req = (first + r.ReadLine()).Split(' ');
		while (!string.IsNullOrEmpty(r.ReadLine())) { }
		string path = req.Length > 1 ? Uri.UnescapeDataString(req[1].Split('?')[0]) : "", file = null;
		byte[] body = null;
		if (req[0] == "GET" && path == "/ip") body = Encoding.ASCII.GetBytes("127.0.0.1");
		else if (req[0] == "GET" && path.StartsWith("/content/") && (file = Path.GetFullPath(Path.Combine(Content, path.Substring(9)))).StartsWith(Content + Path.DirectorySeparatorChar) && File.Exists(file))
			body = File.ReadAllBytes(file);
		string head = body != null ? "200 OK" : "404 Not Found";
		body ??= Encoding.ASCII.GetBytes("Not Found");
		byte[] h = Encoding.ASCII.GetBytes($"HTTP/1.1 {head}\r\nContent-Type: {(file == null ? "text/plain" : "application/octet-stream")}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
		s.Write(h, 0, h.Length);
		s.Write(body, 0, body.Length);
		lock (L) Log($"http {req[0]} {path} -> {head}");
	}

	static void Handle(Conn c, SFSObject m)
	{
		string t = m.GetUtfString("t");
		P p = c.P;
		if (t == "ping") Send(c, Msg("pong", "ts", m.GetDouble("ts")));
		else if (t == "login") Login(c, m);
		else if (t == "logout" && p != null)
		{
			Log($"logout '{p.Name}'");
			Drop(c, true);
			Send(c, Msg(SFSEvent.LOGOUT, "zone", Zone));
		}
		else if (t == "join" && p != null)
		{
			string n = m.GetUtfString("name") ?? RoomName;
			if (p.InRoom || n != RoomName)
				Send(c, Msg(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", p.InRoom ? "Already joined in room " + RoomName : $"Room '{n}' does not exist", "errorCode", 19));
			else Join(p);
		}
		else if (t == "ext" && p != null && p.InRoom)
		{
			ISFSObject prm = m.GetSFSObject("params");
			string cmd = m.GetUtfString("cmd");
			if (cmd == "RPCClientSendMovementKey") Move(p, prm.GetByte("dirIndex") - 1, prm.GetFloat("angle"));
			else if (cmd == "RPCFire") Fire(p, prm.GetFloat("posX"), prm.GetFloat("posY"), prm.GetFloat("angle"));
			else Log($"unknown extension command '{cmd}' from '{p.Name}'");
		}
		else if (t == "pub" && p != null && p.InRoom)
		{
			Log($"chat '{p.Name}': {m.GetUtfString("message")}");
			Send(Room, Msg(SFSEvent.PUBLIC_MESSAGE, "message", m.GetUtfString("message"), "sender", O("id", p.Id, "n", p.Name, "v", O())));
		}
	}

	static void Login(Conn c, SFSObject m)
	{
		string zone = m.GetUtfString("zone"), name = (m.GetUtfString("user") ?? "").Trim(), err = null;
		if (c.P != null) err = "Already logged in";
		else if (zone != Zone) err = $"Zone '{zone}' does not exist";
		else if (name.Length > 0 && Players.Any(q => q.Name == name)) err = $"User name '{name}' is already logged in";
		if (err != null)
		{
			Log($"login error ({c.Ep}): {err}");
			Send(c, Msg(SFSEvent.LOGIN_ERROR, "errorMessage", err, "errorCode", zone != Zone ? 2 : 6));
			return;
		}
		var prm = m.GetSFSObject("params") as SFSObject;
		object mi = null;
		prm?.data.TryGetValue("modelIndex", out mi);
		int id = ++NextUser, model = Math.Clamp(mi is byte b ? b : mi is int i ? i : 0, 0, Models.Length - 1);
		var p = new P { Id = id, Name = name.Length > 0 ? name : "Guest#" + id, C = c, Model = model, Life = Models[model].Life, MaxLife = Models[model].Life };
		c.P = p;
		Players.Add(p);
		Log($"login '{p.Name}' id {id} model {model} zone '{zone}' ({c.Ep})");
		Send(c, Msg(SFSEvent.LOGIN, "user", Snap(p), "zone", Zone, "data", O()));
		if (prm != null && prm.GetBool("needMap"))
			Ext(new[] { p }, "RPCMap", O("points", Items.SelectMany(it => new[] { it.X, it.Y }).ToArray()));
		Join(p);
	}

	// The server puts every user into the room right after login.
	static void Join(P p)
	{
		if (Room.Count() >= RoomSize)
		{
			Log($"join error '{p.Name}': room full");
			Send(p.C, Msg(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", $"Room '{RoomName}' is full ({RoomSize} users)", "errorCode", 20));
			return;
		}
		p.InRoom = true;
		Spawn(p);
		Log($"join '{p.Name}' room '{RoomName}' at ({p.X:0.0}, {p.Y:0.0}), {Room.Count()}/{RoomSize}");
		Send(p.C, Msg(SFSEvent.ROOM_JOIN, "id", 1, "name", RoomName));
		Send(p.C, Msg(SFSEvent.USER_VARIABLES_UPDATE, "user", Snap(p)));
		foreach (P q in Room.ToList()) Prox(q);
	}

	static void Spawn(P p)
	{
		p.Life = p.MaxLife;
		p.X = Rnd.NextDouble() * 4 - 2;
		p.Y = Rnd.NextDouble() * 4 - 2;
		p.Dir = -1;
	}

	// exit: the leaving user gets USER_EXIT_ROOM (logout); the others lose it through their proximity lists.
	static void Drop(Conn c, bool exit)
	{
		P p = c.P;
		c.P = null;
		if (p == null) return;
		if (p.InRoom && exit) Send(p.C, Msg(SFSEvent.USER_EXIT_ROOM, "user", Snap(p)));
		p.InRoom = false;
		Players.Remove(p);
		foreach (P q in Room.ToList()) Prox(q);
	}

	// Proximity: users and active items within AOI; sends only the differences.
	static void Prox(P p)
	{
		var us = Room.Where(q => q != p && D(p.X, p.Y, q.X, q.Y) <= AOI).ToList();
		var its = Items.Where(i => i.Active && D(p.X, p.Y, i.X, i.Y) <= AOI).ToList();
		var au = us.Where(q => !p.SU.Contains(q.Id)).Select(Snap).ToList();
		var ru = p.SU.Where(id => !us.Any(q => q.Id == id)).Select(id => O("id", id)).ToList();
		var ai = its.Where(i => !p.SI.Contains(i.Id)).Select(Snap).ToList();
		var ri = p.SI.Where(id => !its.Any(i => i.Id == id)).Select(id => O("id", id)).ToList();
		if (au.Count + ru.Count + ai.Count + ri.Count == 0) return;
		p.SU = us.Select(q => q.Id).ToHashSet();
		p.SI = its.Select(i => i.Id).ToHashSet();
		Send(p.C, Msg(SFSEvent.PROXIMITY_LIST_UPDATE, "addedUsers", Arr(au), "removedUsers", Arr(ru), "addedItems", Arr(ai), "removedItems", Arr(ri)));
	}

	// ---- game ----
	static void Move(P p, int dir, float angle)
	{
		p.A = angle;
		p.Dir = p.Life > 0 ? dir : -1;
		float a = dir * 3.1415926f / 4 + 3.1415926f / 2;   // the client's direction index -> angle
		if (dir >= 0) p.MA = a > 2 * 3.1415926f ? a - 2 * 3.1415926f : a;
		p.Dirty = true;
	}

	static void Fire(P p, double tx, double ty, float angle)
	{
		if (p.Life <= 0 || Now - p.LastFire < p.M.Cooldown * 0.9) return;
		p.LastFire = Now;
		p.A = angle;
		p.Dirty = true;
		double d = D(p.X, p.Y, tx, ty);
		if (d > p.M.Range) { tx = p.X + (tx - p.X) * p.M.Range / d; ty = p.Y + (ty - p.Y) * p.M.Range / d; }
		StartBullet(0, p.Id, angle, p.Model, p.M.BulletSpeed, 0, p.M.DamageRadius, p.M.Damage, p.X, p.Y, tx, ty);
	}

	static void StartBullet(int hostType, int hostId, float angle, int type, double speed, float delay, double radius, int damage, double fx, double fy, double tx, double ty)
	{
		var b = new Bullet { Id = ++NextId, Type = type, HostType = hostType, HostId = hostId, Damage = damage, X = tx, Y = ty, R = radius, At = Now + delay + (hostType == 2 ? 0 : D(fx, fy, tx, ty) / speed) };
		Bullets.Add(b);
		Ext(Near(fx, fy).Concat(Near(tx, ty)), "RPCStartBullet", O("hostType", (byte)hostType, "hostId", hostId, "hostAngle", angle, "id", b.Id, "speed", (float)speed,
			"bulletType", (byte)type, "delay", delay, "damageRadius", (float)radius, "targetX", tx, "targetY", ty));
	}

	static SFSObject Hit(int type, int id, int life, int maxLife) => O("type", (byte)type, "id", id, "life", life, "maxLife", maxLife);

	static SFSObject HitPlayer(P q, int damage, P killer, string by, List<Action> after)
	{
		q.Life = Math.Max(0, q.Life - damage);
		q.Dirty = true;
		if (q.Life == 0)
		{
			q.Dir = -1;
			q.RespawnAt = Now + 5;
			q.Deaths++;
			if (killer != null && killer != q) killer.PK++;
			Log($"'{q.Name}' killed by {by}");
			after.Add(Kills);
		}
		return Hit(0, q.Id, q.Life, q.MaxLife);
	}

	static SFSObject HitItem(Item i, int damage, P killer, List<Action> after)
	{
		i.Life = Math.Max(0, i.Life - damage);
		if (i.Life == 0)
		{
			Log($"{i.Name} {i.Id} destroyed by '{killer?.Name}'");
			if (i.Kind == 0)
			{
				if (killer != null) killer.MK++;
				after.Add(() => { Ext(Viewers(i), "RPCMonsterDead", O("monsterId", i.Id)); i.Active = false; });
				i.BackAt = Now + 15;
			}
			else
			{
				if (killer != null) killer.TK++;
				after.Add(() => Send(Viewers(i), Msg(SFSEvent.MMOITEM_VARIABLES_UPDATE, "item", Snap(i))));
				i.BackAt = Now + 20;
			}
			after.Add(Kills);
		}
		return Hit(i.Kind == 0 ? 1 : 2, i.Id, i.Life, i.MaxLife);
	}

	static void Explode(Bullet b)
	{
		var hits = new List<SFSObject>();
		var after = new List<Action>();
		P host = b.HostType == 0 ? Players.FirstOrDefault(p => p.Id == b.HostId) : null;
		string by = b.HostType == 0 ? $"'{host?.Name}'" : "tower " + b.HostId;
		foreach (P q in Room.Where(q => q.Life > 0 && !(b.HostType == 0 && q.Id == b.HostId) && D(q.X, q.Y, b.X, b.Y) <= b.R + q.M.Radius).ToList())
			hits.Add(HitPlayer(q, b.Damage, host, by, after));
		if (b.HostType == 0)
			foreach (Item i in Items.Where(i => i.Kind != 3 && i.Active && i.Life > 0 && D(i.X, i.Y, b.X, b.Y) <= b.R + i.R).ToList())
				hits.Add(HitItem(i, b.Damage, host, after));
		Ext(Near(b.X, b.Y), "RPCDestoyBullet", O("useBullet", true, "id", b.Id, "type", (byte)b.Type, "x", b.X, "y", b.Y, "hitData", Arr(hits)));
		after.ForEach(a => a());
	}

	static void Kills() => Ext(Room, "RPCKillsMessage", O("killsArray", Arr(Room.Select(p => O("id", p.Id, "name", p.Name,
		"totalKills", p.PK + p.MK + p.TK, "playerKills", p.PK, "monsterKills", p.MK, "towerKills", p.TK, "death", p.Deaths)))));

	static void Tick()
	{
		const double dt = 0.1;
		foreach (P p in Room.ToList())
		{
			if (p.Life <= 0)
			{
				if (Now < p.RespawnAt) continue;
				Spawn(p);
				Log($"respawn '{p.Name}' at ({p.X:0.0}, {p.Y:0.0})");
				Send(Viewers(p), Msg(SFSEvent.USER_VARIABLES_UPDATE, "user", Snap(p)));
				p.Dirty = true;
			}
			if (p.Dir >= 0)
			{
				p.X = Math.Clamp(p.X + Math.Cos(p.MA) * p.M.Speed * dt, -Bound, Bound);
				p.Y = Math.Clamp(p.Y + Math.Sin(p.MA) * p.M.Speed * dt, -Bound, Bound);
				p.Dirty = true;
			}
			foreach (Item c in Items.Where(i => i.Kind == 3 && i.Active && D(i.X, i.Y, p.X, p.Y) <= i.R + p.M.Radius).ToList())
			{
				c.Active = false;
				c.BackAt = Now + 12;
				p.Life = Math.Min(p.MaxLife, p.Life + (c.Type == 0 ? 25 : 50));
				Log($"'{p.Name}' collected {c.Id} (type {c.Type}), life {p.Life}");
				Ext(Viewers(c), "RPCProcessCollect", O("id", c.Id, "type", c.Type, "x", c.X, "y", c.Y, "radius", (float)c.R, "emit", false));
				foreach (P q in Room) q.SI.Remove(c.Id);
			}
		}
		foreach (Item i in Items.ToList())
		{
			if (i.BackAt > 0 && Now >= i.BackAt)
			{
				i.BackAt = -1;
				if (i.Kind == 3)
				{
					i.Active = true;
					var near = Near(i.X, i.Y).ToList();
					near.ForEach(q => q.SI.Add(i.Id));
					Ext(near, "RPCProcessCollect", O("id", i.Id, "type", i.Type, "x", i.X, "y", i.Y, "radius", (float)i.R, "emit", true));
				}
				else if (i.Kind == 2)
				{
					i.Life = i.MaxLife;
					Send(Viewers(i), Msg(SFSEvent.MMOITEM_VARIABLES_UPDATE, "item", Snap(i)));
					Ext(Viewers(i), "RPCTowerResurect", O("id", i.Id, "life", i.Life, "maxLife", i.MaxLife));
				}
				else
				{
					Items.Remove(i);
					Items.Add(new Item { Id = ++NextId, Kind = 0, Name = i.Name, X = i.SX, Y = i.SY, SX = i.SX, SY = i.SY, TX = i.SX, TY = i.SY, R = i.R, Life = i.MaxLife, MaxLife = i.MaxLife });
				}
				Log($"{i.Name} {i.Id} is back");
			}
			if (i.Kind == 0 && i.Active && i.Life > 0) MonsterAI(i, dt);
			if (i.Kind == 2 && i.Life > 0 && Now >= i.Next)
			{
				P t = Room.Where(q => q.Life > 0 && D(q.X, q.Y, i.X, i.Y) <= TowerRange).OrderBy(q => D(q.X, q.Y, i.X, i.Y)).FirstOrDefault();
				if (t != null) { i.Next = Now + 3; StartBullet(2, i.Id, 0, 2, 20, 1, 1.5, TowerDamage, i.X, i.Y, t.X, t.Y); }
			}
		}
		foreach (Bullet b in Bullets.Where(b => Now >= b.At).ToList()) { Bullets.Remove(b); Explode(b); }
		foreach (P p in Room.Where(p => p.Dirty).ToList())
		{
			p.Dirty = false;
			Ext(Viewers(p), "RPCClientUpdate", O("id", p.Id, "life", p.Life, "maxLife", p.MaxLife, "locationX", p.X, "locationY", p.Y,
				"angle", p.A, "moveAngle", p.MA, "isMove", p.Dir >= 0 && p.Life > 0, "speed", (float)p.M.Speed));
		}
		foreach (P p in Room.ToList()) Prox(p);
	}

	// Monsters chase the nearest living player within range (state 2), go back to their spawn (state 1) or stand (state 0) and attack.
	static void MonsterAI(Item m, double dt)
	{
		P t = Room.Where(q => q.Life > 0 && D(q.X, q.Y, m.X, m.Y) <= MonsterAggro && D(q.X, q.Y, m.SX, m.SY) <= MonsterLeash)
			.OrderBy(q => D(q.X, q.Y, m.X, m.Y)).FirstOrDefault();
		int state = 0;
		if (t == null) { m.TX = m.SX; m.TY = m.SY; if (D(m.X, m.Y, m.SX, m.SY) > 0.5) state = 1; }
		else
		{
			m.TX = t.X; m.TY = t.Y;
			if (D(m.X, m.Y, t.X, t.Y) > MonsterReach + m.R + t.M.Radius) state = 2;
			else if (Now >= m.Next && m.HitAt < 0)
			{
				m.Next = Now + 1.5;
				m.HitAt = Now + AtackTime;
				m.HitTarget = t.Id;
				Ext(Viewers(m), "RPCMonsterStartAtack", O("monsterId", m.Id, "targetType", (byte)0, "targetId", t.Id, "atackTime", (float)AtackTime));
			}
		}
		if (state != 0)
		{
			double d = D(m.X, m.Y, m.TX, m.TY), step = Math.Min(d, MonsterSpeed * dt);
			m.X += (m.TX - m.X) / d * step;
			m.Y += (m.TY - m.Y) / d * step;
		}
		if (m.HitAt > 0 && Now >= m.HitAt)
		{
			m.HitAt = -1;
			P q = Room.FirstOrDefault(x => x.Id == m.HitTarget && x.Life > 0);
			if (q != null && D(q.X, q.Y, m.X, m.Y) <= MonsterReach + m.R + q.M.Radius + 0.5)
			{
				var after = new List<Action>();
				SFSObject hit = HitPlayer(q, MonsterDamage, null, "monster " + m.Id, after);
				Ext(Near(q.X, q.Y), "RPCDestoyBullet", O("useBullet", false, "id", m.Id, "type", (byte)3, "x", q.X, "y", q.Y, "hitData", Arr(new[] { hit })));
				after.ForEach(a => a());
			}
		}
		bool changed = state != m.State || (t?.Id ?? -1) != m.TargetId;
		m.State = state;
		m.TargetId = t?.Id ?? -1;
		if (changed || (state != 0 && ++m.Sync % 5 == 0))
			Ext(Viewers(m), "RPCMonsterChangeState", O("id", m.Id, "life", m.Life, "maxLife", m.MaxLife, "state", (byte)state, "speed", (float)MonsterSpeed,
				"targetType", (byte)(m.TargetId >= 0 ? 1 : 0), "targetId", m.TargetId, "targetPositionX", m.TX, "targetPositionY", m.TY, "positionX", m.X, "positionY", m.Y));
	}

	// ---- admin commands (stdin) ----
	static void Command(string line)
	{
		string[] w = line.Split(' ', 2);
		string rest = w.Length > 1 ? w[1].Trim() : "";
		// A user name may hold spaces: the longest logged-in name that starts the rest is taken.
		P who = Players.OrderByDescending(p => p.Name.Length).FirstOrDefault(p => rest == p.Name || rest.StartsWith(p.Name + " "));
		string text = who != null && rest.Length > who.Name.Length ? rest.Substring(who.Name.Length + 1) : "";
		if (w[0] == "admin" || w[0] == "mod")
			Send(Players, Msg(w[0] == "admin" ? SFSEvent.ADMIN_MESSAGE : SFSEvent.MODERATOR_MESSAGE, "message", rest));
		else if (w[0] == "private" && who != null)
			Send(new[] { who }, Msg(SFSEvent.PRIVATE_MESSAGE, "message", text, "sender", O("id", -1, "n", "Admin", "v", O())));
		else if (w[0] == "kick" && who != null)
		{
			Send(who.C, Msg("dc", "reason", "kick"));
			Conn c = who.C;
			Drop(c, false);
			try { c.Tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
		}
		else if (line.Length > 0)
		{
			Log("commands: admin TEXT | mod TEXT | private USERNAME TEXT | kick USERNAME" + (w[0] == "private" || w[0] == "kick" ? " (no such user)" : ""));
			return;
		}
		else return;
		Log("command: " + line);
	}
}
