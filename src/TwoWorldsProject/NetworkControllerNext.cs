/*
 * Connects a SmartFox client to a server as a Unity component, logs in and logs the server's
 * events. ConnectCommand builds the connection settings, disposes any earlier client, creates a
 * new one, hooks the handlers and starts the connection. OnConnection then sends a login request
 * when the connection succeeded. Because thread-safe mode is on, events are queued and reach the
 * handlers only when FixedUpdate pumps them. OnApplicationQuit disposes the client.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using Sfs2X.Requests;
using Sfs2X.Logging;
using UnityEngine;

namespace TwoWorldsProject
{
    public class NetworkControllerNext : MonoBehaviour
    {
        public string serverIP;
        /// <summary>
        /// The same zone name goes into the connection settings and into the login request.
        /// </summary>
        public string connectZone;
        /// <summary>
        /// Null until ConnectCommand runs and again after DisposeSFS, which is why FixedUpdate uses
        /// a null-conditional call.
        /// </summary>
        private SmartFox sfs;

        void Start()
        {
            // Keeps Unity updating while the window is unfocused, so FixedUpdate keeps pumping
            // network events.
            Application.runInBackground = true;
        }

        void FixedUpdate()
        {
            // In thread-safe mode the client queues its events, and ProcessEvents dispatches them
            // here on Unity's main thread, once per fixed timestep.
            sfs?.ProcessEvents();
        }

        private void DebugLog(string message)
        {
            Debug.Log(message);
        }

        public void ConnectCommand()
        {
            DebugLog("Click connect");
            ConfigData connectData = new ConfigData();
            connectData.Host = serverIP;
            connectData.Zone = connectZone;
            // The port is fixed; only the host and zone come from the inspector fields.
            connectData.Port = 9933;

            // An earlier client is disconnected first, so its socket does not stay open.
            DisposeSFS();
            // Initialize SFS2X client and add listeners
            sfs = new SmartFox();
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
            sfs.AddEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnMMOItemVarsUpdate);
            sfs.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnProximityListUpdate);
            // Set before Connect, so events raised during the connection are queued for
            // FixedUpdate.
            sfs.ThreadSafeMode = true;

            //Connect to SFS2X
            sfs.Connect(connectData);
        }

        /// <summary>
        /// Disconnects, unhooks the handlers and clears the field; does nothing when no client
        /// exists. Called before each new connection and on quit.
        /// </summary>
        private void DisposeSFS()
        {
            if (sfs != null)
            {
                sfs.Disconnect();

                sfs.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
                sfs.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
                sfs.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
                sfs.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
                sfs.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
                sfs.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
                sfs.RemoveEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnMMOItemVarsUpdate);
                sfs.RemoveEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnProximityListUpdate);
                sfs = null;
            }
        }


        #region SFS methods

        private void OnConnection(BaseEvent evt)
        {
            DebugLog("Connect to server: " + evt.Params["success"]);
            DebugLog("SFS2X API version: " + sfs.Version);
            DebugLog("Connection mode is: " + sfs.ConnectionMode);
            // The success flag is boxed in the event parameters; on a failed connection no login
            // is sent.
            if (!(bool)evt.Params["success"])
                return;

            ISFSObject loginParams = new SFSObject();
            // Extra login data sent to the server's zone alongside the user name.
            loginParams.PutInt("model_index", 0);

            // Logs in as "test" with an empty password into the zone from the connection settings;
            // the result arrives as a LOGIN or LOGIN_ERROR event.
            sfs.Send(new LoginRequest("test", "", connectZone, loginParams));

        }

        private void OnConnectionLost(BaseEvent evt)
        {
            DebugLog("Connection lost: " + (string)evt.Params["reason"]);
        }

        private void OnLogin(BaseEvent evt)
        {
            DebugLog("Login success");
        }

        private void OnLoginError(BaseEvent evt)
        {
            string errorMessage = evt.Params["errorMessage"] as string;
            DebugLog("Login error: " + errorMessage);
        }

        private void OnLogout(BaseEvent evt)
        {
        }

        private void OnRoomJoin(BaseEvent evt)
        {
            // The joined room is read as an MMORoom, the room type that sends proximity updates.
            MMORoom room = evt.Params["room"] as MMORoom;
            DebugLog("Join to the room " + room.Name);
        }

        private void OnRoomJoinError(BaseEvent evt)
        {
            string errorMessage = evt.Params["errorMessage"] as string;
            DebugLog("Room join error: " + errorMessage);
        }

        public void OnApplicationQuit()
        {
            // Time.time is the seconds since the game started.
            Debug.Log("Application ending after " + Time.time + " seconds");
            DisposeSFS();
        }

        public void OnUserVarsUpdate(BaseEvent evt)
        {
            User user = evt.Params["user"] as User;
            DebugLog("User data updates: " + user.Name);
        }

        public void OnMMOItemVarsUpdate(BaseEvent evt)
        {
            IMMOItem mmoItem = (IMMOItem)evt.Params["mmoItem"];
            DebugLog("MMOItem data updates: " + mmoItem.Id);
        }

        public void OnProximityListUpdate(BaseEvent evt)
        {
            // A proximity update carries four lists: users and MMO items that left or entered the
            // user's area of interest.
            List<User> removedUsers = (List<User>)evt.Params["removedUsers"];
            List<User> addedUsers = (List<User>)evt.Params["addedUsers"];
            List<IMMOItem> removedItems = (List<IMMOItem>)evt.Params["removedItems"];
            List<IMMOItem> addedItems = (List<IMMOItem>)evt.Params["addedItems"];

            DebugLog("Proximity list update");
        }



        #endregion
    }
}
