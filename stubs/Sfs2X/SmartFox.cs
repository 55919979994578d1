// Replaces the SmartFoxServer 2X client API (Sfs2X.SmartFox): a TCP client of the stand-in game server.
// The network thread only queues; ProcessEvents() applies the changes (users, items, rooms) and calls the listeners
// on the caller's thread (ThreadSafeMode; with it off, events are handled at once on the network thread).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		readonly Queue<SFSObject> queue = new Queue<SFSObject>();
		readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
		readonly Dictionary<int, MMOItem> items = new Dictionary<int, MMOItem>();
		readonly List<double> lags = new List<double>();
		readonly object writeLock = new object();
		TcpClient tcp;
		Timer pinger;
		int lagQueueSize = 10;
		volatile bool connected, manual;
		volatile string lostReason;

		public ConfigData Config { get; private set; }
		public bool ThreadSafeMode { get; set; } = true;
		/// <summary>
		/// A fixed text here, unlike the real client, which reports its own API version.
		/// </summary>
		public string Version { get { return "1.0.0 (stand-in)"; } }
		/// <summary>
		/// Always socket here; the real client can also report an HTTP (BlueBox) connection.
		/// </summary>
		public string ConnectionMode { get { return "socket"; } }
		public bool IsConnected { get { return connected; } }
		public User MySelf { get; private set; }
		public Room LastJoinedRoom { get; private set; }

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			listeners.TryGetValue(eventType, out EventListenerDelegate d);
			listeners[eventType] = d + listener;
		}

		public void RemoveEventListener(string eventType, EventListenerDelegate listener)
		{
			if (listeners.TryGetValue(eventType, out EventListenerDelegate d)) listeners[eventType] = d - listener;
		}

		public void Connect(ConfigData cfg)
		{
			if (connected) return;
			Config = cfg;
			manual = false;
			lostReason = null;
			new Thread(() =>
			{
				var client = new TcpClient();
				try
				{
					if (!client.ConnectAsync(cfg.Host, cfg.Port).Wait(5000)) throw new TimeoutException("connection timed out");
				}
				catch (Exception e)
				{
					client.Dispose();
					Post(Msg(SFSEvent.CONNECTION, "success", false, "errorMessage", e.GetBaseException().Message));
					return;
				}
				tcp = client;
				connected = true;
				Post(Msg(SFSEvent.CONNECTION, "success", true));
				try
				{
					for (SFSObject m; (m = Wire.Read(client.GetStream())) != null;) Receive(m);
				}
				catch (Exception) { }
				connected = false;
				client.Dispose();
				if (!manual) Post(Msg(SFSEvent.CONNECTION_LOST, "reason", lostReason ?? ClientDisconnectionReason.UNKNOWN));
			}) { IsBackground = true, Name = "Sfs2X network" }.Start();
		}

		public void Disconnect()
		{
			if (!connected) return;
			manual = true;
			connected = false;
			EnableLagMonitor(false);
			tcp?.Close();
			Post(Msg(SFSEvent.CONNECTION_LOST, "reason", ClientDisconnectionReason.MANUAL));
		}

		public void Send(IRequest request)
		{
			SFSObject m = ((BaseRequest)request).msg;
			if (m.GetUtfString("t") == "login" && m.GetUtfString("zone") == null) m.PutUtfString("zone", Config?.Zone ?? "");
			Write(m);
		}

		// Sends a ping every interval seconds; PING_PONG gives the average round trip (ms) of the last queueSize pings.
		public void EnableLagMonitor(bool enabled, int interval = 4, int queueSize = 10)
		{
			pinger?.Dispose();
			pinger = null;
			lock (lags) lags.Clear();
			lagQueueSize = Math.Max(1, queueSize);
			if (enabled)
			{
				int ms = Math.Max(1, interval) * 1000;
				pinger = new Timer(_ => Write(Msg("ping", "ts", NowMs())), null, ms, ms);
			}
		}

		public void ProcessEvents()
		{
			SFSObject[] batch;
			lock (queue) { batch = queue.ToArray(); queue.Clear(); }
			foreach (SFSObject m in batch) Handle(m);
		}

		void Write(SFSObject m)
		{
			if (!connected) return;
			try { lock (writeLock) Wire.Write(tcp.GetStream(), m); }
			catch (Exception) { tcp?.Close(); }   // the network thread then reports the lost connection
		}

		static double NowMs() { return Stopwatch.GetTimestamp() * 1000.0 / Stopwatch.Frequency; }

		static SFSObject Msg(string type, params object[] kv)
		{
			var m = new SFSObject();
			m.data["t"] = type;
			for (int i = 0; i < kv.Length; i += 2) m.data[(string)kv[i]] = kv[i + 1];
			return m;
		}

		// Network thread: the server's disconnection reason and pongs are taken here, the rest is queued.
		void Receive(SFSObject m)
		{
			string t = m.GetUtfString("t");
			if (t == "dc") lostReason = m.GetUtfString("reason");
			else if (t == "pong")
			{
				int avg;
				lock (lags)
				{
					lags.Add(NowMs() - m.GetDouble("ts"));
					while (lags.Count > lagQueueSize) lags.RemoveAt(0);
					avg = (int)Math.Round(lags.Average());
				}
				Post(Msg(SFSEvent.PING_PONG, "lagValue", avg));
			}
			else Post(m);
		}

		void Post(SFSObject m)
		{
			if (ThreadSafeMode) lock (queue) queue.Enqueue(m);
			else Handle(m);
		}

		SFSUser UserOf(ISFSObject snap, List<string> changed = null)
		{
			if (snap == null) return null;
			int id = snap.GetInt("id");
			if (!users.TryGetValue(id, out SFSUser u)) users[id] = u = new SFSUser(id);
			if (snap.GetUtfString("n") != null) u.Name = snap.GetUtfString("n");
			u.Apply((SFSObject)snap.GetSFSObject("v"), changed);
			return u;
		}

		MMOItem ItemOf(ISFSObject snap, List<string> changed = null)
		{
			int id = snap.GetInt("id");
			if (!items.TryGetValue(id, out MMOItem it)) items[id] = it = new MMOItem(id);
			it.Apply((SFSObject)snap.GetSFSObject("v"), changed);
			return it;
		}

		List<T> ListOf<T>(ISFSArray a, Func<ISFSObject, T> f)
		{
			var list = new List<T>();
			for (int i = 0; i < (a?.Count ?? 0); i++) list.Add(f(a.GetSFSObject(i)));
			return list;
		}

		// Caller's thread: applies one message to the client's state, then raises its event.
		void Handle(SFSObject m)
		{
			string t = m.GetUtfString("t");
			var p = new Dictionary<string, object>();
			var changed = new List<string>();
			if (t == SFSEvent.CONNECTION)
			{
				p["success"] = m.GetBool("success");
				if (!m.GetBool("success")) p["errorMessage"] = m.GetUtfString("errorMessage");
			}
			else if (t == SFSEvent.CONNECTION_LOST)
			{
				p["reason"] = m.GetUtfString("reason");
				MySelf = null;
				LastJoinedRoom = null;
			}
			else if (t == SFSEvent.LOGIN)
			{
				MySelf = UserOf(m.GetSFSObject("user"));
				p["user"] = MySelf;
				p["zone"] = m.GetUtfString("zone");
				p["data"] = m.GetSFSObject("data") ?? new SFSObject();
			}
			else if (t == SFSEvent.LOGIN_ERROR || t == SFSEvent.ROOM_JOIN_ERROR)
			{
				p["errorMessage"] = m.GetUtfString("errorMessage");
				p["errorCode"] = (short)m.GetInt("errorCode");
			}
			else if (t == SFSEvent.LOGOUT)
			{
				p["zoneName"] = m.GetUtfString("zone");
				MySelf = null;
				LastJoinedRoom = null;
			}
			else if (t == SFSEvent.ROOM_JOIN)
			{
				// Every joined room becomes an MMORoom with only id and name here, whatever its
				// kind; the real client builds the room from the server's full room data.
				LastJoinedRoom = new MMORoom(m.GetInt("id"), m.GetUtfString("name"));
				p["room"] = LastJoinedRoom;
			}
			else if (t == SFSEvent.USER_EXIT_ROOM)
			{
				p["user"] = UserOf(m.GetSFSObject("user"));
				p["room"] = LastJoinedRoom;
			}
			else if (t == SFSEvent.USER_VARIABLES_UPDATE)
			{
				p["user"] = UserOf(m.GetSFSObject("user"), changed);
				p["changedVars"] = changed;
			}
			else if (t == SFSEvent.MMOITEM_VARIABLES_UPDATE)
			{
				p["mmoItem"] = ItemOf(m.GetSFSObject("item"), changed);
				p["changedVars"] = changed;
				p["room"] = LastJoinedRoom;
			}
			else if (t == SFSEvent.PROXIMITY_LIST_UPDATE)
			{
				p["room"] = LastJoinedRoom;
				p["addedUsers"] = ListOf<User>(m.GetSFSArray("addedUsers"), s => UserOf(s));
				p["removedUsers"] = ListOf<User>(m.GetSFSArray("removedUsers"), s => UserOf(s));
				p["addedItems"] = ListOf<IMMOItem>(m.GetSFSArray("addedItems"), s => ItemOf(s));
				p["removedItems"] = ListOf<IMMOItem>(m.GetSFSArray("removedItems"), s => ItemOf(s));
			}
			else if (t == SFSEvent.EXTENSION_RESPONSE)
			{
				p["cmd"] = m.GetUtfString("cmd");
				p["params"] = m.GetSFSObject("params");
			}
			else if (t == SFSEvent.ADMIN_MESSAGE || t == SFSEvent.MODERATOR_MESSAGE || t == SFSEvent.PRIVATE_MESSAGE || t == SFSEvent.PUBLIC_MESSAGE)
			{
				p["message"] = m.GetUtfString("message");
				p["sender"] = UserOf(m.GetSFSObject("sender"));
				// Always an empty object here, whereas the real message events carry the extra
				// parameters sent with the message.
				p["data"] = new SFSObject();
			}
			else if (t == SFSEvent.PING_PONG) p["lagValue"] = m.GetInt("lagValue");
			else return;
			if (listeners.TryGetValue(t, out EventListenerDelegate d) && d != null) d(new SFSEvent(t, p));
		}
	}
}
