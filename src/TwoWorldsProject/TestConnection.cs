/*
 * Test client for a SmartFox server. Start creates the client and subscribes a handler to each
 * event, and Update pumps queued events every frame. ConnectCommand connects over TCP, and a
 * successful connection triggers a login. After login the lag monitor sends ping-pong events,
 * which are logged. The other handlers only read their event parameters or log a short message.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using Sfs2X.Requests;

namespace TwoWorldsProject
{
	public class TestConnection : MonoBehaviour
	{
		public string Host = "127.0.0.1";
		public int TcpPort = 9933;
		public int WSPort = 8080;
		public int WSSPort = 8443;

		/// <summary>
		/// Created in Start, so calling ConnectCommand before Start runs would hit a null client.
		/// </summary>
		SmartFox sfs;
		public bool secureWS;
		public string zoneName;

		// Use this for initialization
		void Start()
		{
			sfs = new SmartFox();
			sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
			sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
			sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
			sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
			sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
			sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
			sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
			sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
			sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
			sfs.AddEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnMMOItemVarsUpdate);
			sfs.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnProximityListUpdate);
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		}

		// Update is called once per frame
		void Update()
		{
			if (sfs != null)
			{
				// As Unity is not thread safe, we process the queued up callbacks on every frame
				sfs.ProcessEvents();
			}
		}

		public void ConnectCommand()
		{
			// The config is built only from Host, TcpPort and zoneName, with BlueBox enabled so
			// SmartFox can tunnel over HTTP when a direct socket is blocked.
			ConfigData cfg = new ConfigData();
			cfg.Host = Host;
			cfg.Port = TcpPort;
			cfg.Zone = zoneName;
			cfg.BlueBox.IsActive = true;
			// In thread-safe mode, callbacks wait in a queue until ProcessEvents runs in Update,
			// so every handler runs on Unity's main thread.
			sfs.ThreadSafeMode = true;
			sfs.Connect(cfg);
		}

		public void OnConnection(BaseEvent evt)
		{
			// The login request is sent only on success.
			bool success = (bool)evt.Params["success"];
			Debug.Log("Connect: " + success);
			if (!success)
				return;
			ISFSObject parameters = new SFSObject();
			// Login extras are a byte modelIndex of 1 and needMap set to false, sent with the
			// fixed name "test user" and an empty password.
			parameters.PutByte("modelIndex", 1);
			parameters.PutBool("needMap", false);
			sfs.Send(new Sfs2X.Requests.LoginRequest("test user", "", zoneName, parameters));
		}

		public void OnLogin(BaseEvent evt)
		{
			User user = evt.Params["user"] as User;
			if (user != null)
			{
				OWEHelpers.Log("OnLogin, user: " + user.Name, false);
				string username = user.Name;
 
				// The lag monitor pings every 1 second and averages over 5 samples, which raises
				// the PING_PONG events handled by OnPingPong.
				sfs.EnableLagMonitor(true, 1, 5);
				object parameters = evt.Params["data"];
			}
		}
		public void OnConnectionLost(BaseEvent evt)
		{
			string reason = (string)evt.Params["reason"];
		}

		public void OnLoginError(BaseEvent evt)
		{
			object error = evt.Params["errorMessage"];
		}

		public void OnLogout(BaseEvent evt)
		{
		}

		public void OnRoomJoinError(BaseEvent evt)
		{
			object error = evt.Params["errorMessage"];
		}

		public void OnUserExitRoom(BaseEvent evt)
		{
		}

		public void OnPingPong(BaseEvent evt)
		{
			int lagValue = (int)evt.Params["lagValue"];
			// lagValue is a round trip, so halving it gives a one-way estimate; 81 ms logs 40
			// because the division is on integers.
			Debug.Log("Server lag: " + (lagValue / 2));
		}

		public void OnRoomJoin(BaseEvent evt)
		{
			object room = evt.Params["room"];
		}
		public void OnUserVarsUpdate(BaseEvent evt)
		{
			User user = evt.Params["user"] as User;
			// The as-cast can give null, and string concatenation then logs only "Update user ".
			Debug.Log("Update user " + user);
		}

		public void OnMMOItemVarsUpdate(BaseEvent evt)
		{
			IMMOItem item = (IMMOItem)evt.Params["mmoItem"];
			Debug.Log("Update mmo item " + item);
		}

		//we request items and events from server. This event arrives when ProximityList is updated in the server
		public void OnProximityListUpdate(BaseEvent evt)
		{
			List<User> removedUsers = (List<User>)evt.Params["removedUsers"];
			List<User> addedUsers = (List<User>)evt.Params["addedUsers"];
			List<IMMOItem> removedItems = (List<IMMOItem>)evt.Params["removedItems"];
			List<IMMOItem> addedItems = (List<IMMOItem>)evt.Params["addedItems"];
			Debug.Log("Update aoi");
		}

		//extension responses arrive from server here
		public void OnExtensionResponse(BaseEvent evt)
		{
			// Only the command name is logged; the response object is read but not inspected.
			ISFSObject response = (ISFSObject)evt.Params["params"];
			string command = (string)evt.Params["cmd"];			
			Debug.Log("Extension responce: " + command);
		}
	}
}
