/*
 * Drives a SmartFoxServer 2X client session through a numbered load state. It looks up the server
 * address over HTTP, connects, logs in, joins a room, and tears the session down on failure,
 * timeout or disconnection. SetLoadState records each step and, unless a wait flag is set,
 * CheckState performs the action for that state, while the client's event callbacks move the state
 * forward. Event handlers pass game data on to PlayerUpdates, MMOItemUpdates, ServerToClientCalls
 * and GameData, and the Send methods push movement, fire and chat to the server. The scene
 * controllers linked through SetStartLink and SetGameLink receive progress, errors and
 * disconnects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Mathematics;
using Sfs2X;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine.Networking;

namespace TwoWorldsProject
{
    /// <summary>
    /// Kept as one instance across scene loads; other code reaches it through the static network
    /// field.
    /// </summary>
    public class NetworkController : MonoBehaviour
    {
        [Tooltip("IP address or domain name of the SmartFoxServer 2X instance")]
        public string Host = "127.0.0.1";

        /// <summary>
        /// When true, the address found by GetIP is still stored in GameData, but Host keeps its
        /// inspector value.
        /// </summary>
        public bool forceLocalIP = false;
        /// <summary>
        /// When true, GetIP skips the HTTP lookup and connects straight to the current Host.
        /// </summary>
        public bool ignoreFindServerIp = false;
        /// <summary>
        /// URL requested by GetIP; its response text must pass Calculator.IsIP before it is used as
        /// the server address.
        /// </summary>
        public string getTPCommand;

        [Tooltip("WebSocket port listened by the SmartFoxServer 2X instance; used for in WebGL build only")]
        public int WSPort = 8888;
        public int WSSPort = 8443;
        /// <summary>
        /// Selects BlueBox over HTTP on httpPort instead of the socket port; SetConnectionPort
        /// keeps this flag and connectionPort in step.
        /// </summary>
        public bool useBlueBox = false;
        /// <summary>
        /// Overrides useBlueBox in ConnectSFS, forcing a plain socket connection on socketPort.
        /// </summary>
        public bool ignoreBluebox = false;

        /// <summary>
        /// Chosen from useBlueBox in Awake or by SetConnectionPort; not used when ignoreBluebox is
        /// set.
        /// </summary>
        private int connectionPort;

        public LogLevel logLevel = LogLevel.DEBUG;

        [Tooltip("Use WSS connection for WebGL build or not")]
        public bool secureWS = false;
        [Tooltip("If true, then location content will be loaded from https, other - http")]
        public bool loadContentSecure = false;

        public int httpPort;
        public int socketPort;

        /// <summary>
        /// Written by OnPingPong as half of the reported lag value.
        /// </summary>
        [Tooltip("Lag between client and server")]
        public int clientServerLag = 0;

        public string zoneName;
        public string adminName;

        public string reconnectSecondaryMessage;

        private SmartFox sfs;
        private bool isSFSInit = false;

        /// <summary>
        /// Singleton reference, set in Awake by the first controller created.
        /// </summary>
        public static NetworkController network;
        /// <summary>
        /// Seconds WaitConnectionDelay waits before it abandons a connect or reconnect attempt that
        /// has not reached a settled state.
        /// </summary>
        public float waitConnectionTime;
        /// <summary>
        /// Step of the connect flow: 0 connect, 1 connected, 2 log in, 3 logged in, 4 room joined,
        /// 5 reconnect, 6 reconnected and logging in; -1, -2 and -3 are the disconnect,
        /// lost-session and room-join-failure outcomes.
        /// </summary>
        public int loadState;
        /// <summary>
        /// While set, SetLoadState only records the state; OffSecondaryWait later runs the pending
        /// CheckState.
        /// </summary>
        private bool secondaryWait;
        /// <summary>
        /// Set while the first connection attempt of state 0 is in flight; like secondaryWait, it
        /// keeps SetLoadState from running CheckState.
        /// </summary>
        private bool mainWait;
        private GameSceneController gameScene;
        private StartSceneController startScene;
        /// <summary>
        /// Lets the start scene's NoConnection prompt appear only once until the flag is reset.
        /// </summary>
        private bool emitRetry = false;
        public int selectedModelIndex = 1;
        string selectedName = "";
        /// <summary>
        /// Built by the error handlers and handed to the game scene when state -2 is handled, then
        /// cleared.
        /// </summary>
        private string messageToShow;

        // This will enable the Lag Monitor on all new SmartFoxServer objects
        // This is for demo purposes in this example, by default the lag monitor is off
        public bool enableLagMonitor = false;

        /// <summary>
        /// When false, OnPingPong leaves clientServerLag unchanged.
        /// </summary>
        public bool pingPongEnable = true;
        /// <summary>
        /// When false, LoginCommand sends nothing, so state 2 stalls.
        /// </summary>
        public bool loginProcess = true;
        /// <summary>
        /// When false, the login event does not advance the state to 3.
        /// </summary>
        public bool loginPostProcess = true;
        /// <summary>
        /// When false, a room join does not advance the state to 4.
        /// </summary>
        public bool joinRoomPostProcess = true;

        //--------------------------------------
        // PUBLIC METHODS
        //--------------------------------------
        void Awake()
        {
            // The first instance becomes the singleton and survives scene changes; runInBackground
            // keeps the game running, and so events keep being processed, when the window loses
            // focus.
            if (network == null)
            {
                DontDestroyOnLoad(this);
                Application.runInBackground = true;
                network = this;
            }
            else
            {
                DestroyImmediate(this);
            }
            // The initial port follows the inspector's useBlueBox setting.
            connectionPort = useBlueBox ? httpPort : socketPort;
            gameScene = null;
            startScene = null;
            secondaryWait = false;
            mainWait = false;
            emitRetry = false;
            // Drops any client left over so the next ConnectSFS starts from a fresh one.
            if (sfs != null)
            {
                DisposeSFS();
            }
        }

        private void FixedUpdate()
        {
            // With ThreadSafeMode on, SmartFox queues its events, and they are dispatched here on
            // the main thread once per fixed step; before ConnectSFS there is no client to poll.
            if (isSFSInit)
                sfs.ProcessEvents();
        }

        public void OnApplicationQuit()
        {
            if (isSFSInit)
            {
                DisposeSFS();
            }
        }
        public void SetEmitRetry(bool value)
        {
            emitRetry = value;
        }
        /// <summary>
        /// Takes effect at the next ConnectSFS; for example, passing true connects through BlueBox
        /// on httpPort unless ignoreBluebox overrides it.
        /// </summary>
        public void SetConnectionPort(bool useHTTP)
        {
            if (useHTTP)
            {
                connectionPort = httpPort;
                useBlueBox = true;
            }
            else
            {
                connectionPort = socketPort;
                useBlueBox = false;
            }
        }
        public bool IsConnected()
        {
            // Checks isSFSInit first so a disposed or never-created client is not dereferenced.
            return isSFSInit && sfs.IsConnected;
        }
        public void SetGameLink(GameSceneController _link)
        {
            gameScene = _link;
        }
        public void SetStartLink(StartSceneController _link)
        {
            startScene = _link;
        }
        public bool IsUserMine(User user)
        {
            // Compares the event's user with the local user by reference, and answers false
            // whenever there is no live connection.
            return sfs != null && sfs.IsConnected && sfs.MySelf == user;
        }
        public int GetLoadState()
        {
            return loadState;
        }
        void ConnectSFS()
        {
            // Initialize SFS2X client and add listeners
            sfs = new SmartFox();
            // Connection, login and room events drive the load state; the listeners below feed
            // game data and chat.
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            // -------------------------- SFS2X Events -------------------------
            // -----------------------------------------------------------------
            // User variables events
            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
            // User MMOItemVariables update event
            sfs.AddEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnMMOItemVarsUpdate);
            // User AOI List update events
            sfs.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnProximityListUpdate);
            // Extension response
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            // Message events
            sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            sfs.AddEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
            sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            //--------------------------------------------------------
            // Set connection parameters
            ConfigData connectionConfigData = new ConfigData();
            connectionConfigData.Host = Host;
            // ignoreBluebox wins over everything: it forces socketPort with BlueBox off.
            // Otherwise, for example, useBlueBox true connects to httpPort through BlueBox.
            connectionConfigData.Port = ignoreBluebox ? socketPort : connectionPort;
            connectionConfigData.Zone = zoneName;
            connectionConfigData.BlueBox.IsActive = ignoreBluebox ? false : useBlueBox;

            // Set ThreadSafeMode explicitly, or Windows Store builds will get a wrong default value (false)
            sfs.ThreadSafeMode = true;
            // Marked as initialised before Connect, so FixedUpdate starts pumping the events
            // through which the connection result arrives.
            isSFSInit = true;
            sfs.Connect(connectionConfigData);
        }

        void LoginSFS(string userName, string password)
        {
            AnalyticsController.ChosePlayerModel(selectedModelIndex);
            // Set user custom variables (in LoginRequest)
            ISFSObject parameters = new SFSObject();
            // The model index travels as a single byte, so only values 0 to 255 arrive unchanged.
            parameters.PutByte("modelIndex", (byte)selectedModelIndex);
            parameters.PutBool("needMap", false);
            // Login
            sfs.Send(new LoginRequest((userName.Length > 0)?userName:"", password, zoneName, parameters));
        }

        void LogoutSFS()
        {
            sfs.Send(new LogoutRequest());
        }

        void DisposeSFS()
        {
            // Disconnects, detaches handlers, and nulls the client, so FixedUpdate stops polling
            // and the next ConnectSFS builds a new one.
            if (isSFSInit && sfs != null)
            {
                sfs.Disconnect();
                sfs.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
                sfs.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
                sfs.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
                sfs.RemoveEventListener(SFSEvent.PING_PONG, OnPingPong);
                sfs.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
                sfs.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
                sfs.RemoveEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
                sfs.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
                sfs.RemoveEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnMMOItemVarsUpdate);
                sfs.RemoveEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnProximityListUpdate);
                sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
                sfs.RemoveEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
                sfs.RemoveEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
                sfs.RemoveEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
                sfs.RemoveEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
                sfs = null;
                isSFSInit = false;
            }
        }
        public void SendDirection(int dirIndex, float angle)
        {
            if (sfs != null && sfs.IsConnected)
            {
                ISFSObject request = SFSObject.NewInstance();
                // The index is sent one-based: dirIndex 0 goes out as 1, and dirIndex 3 as 4.
                request.PutByte("dirIndex", (byte)(dirIndex + 1));
                request.PutFloat("angle", angle);
                // Handled by the extension of the last joined room, under the command name given
                // here.
                sfs.Send(new ExtensionRequest("RPCClientSendMovementKey", request, sfs.LastJoinedRoom));
            }
        }
        public void SendFire(float3 targetPoint, float modelAngle)
        {
            if (sfs != null && sfs.IsConnected)
            {
                ISFSObject request = SFSObject.NewInstance();
                // Only the x and z components of the target reach the server, as posX and posY; y
                // is dropped.
                request.PutFloat("posX", targetPoint.x);
                request.PutFloat("posY", targetPoint.z);
                request.PutFloat("angle", modelAngle);
                sfs.Send(new ExtensionRequest("RPCFire", request, sfs.LastJoinedRoom));
            }
        }

        public void SendTextMessage(string message)
        {
            if (sfs != null && sfs.IsConnected)
            {
                sfs.Send(new PublicMessageRequest(message));
            }
        }
        //--------------------------------------
        // SFS2X RESPONSE HANDLERS
        //--------------------------------------
        public void OnConnection(BaseEvent evt)
        {
            bool success = (bool)evt.Params["success"];
            OWEHelpers.Log("OnConnection, success: " + success.ToString());
            // On success, state 0 moves to 1 after clearing mainWait, so that SetLoadState can run
            // CheckState; state 5 moves to 6 for a reconnect. Other states are left as they are.
            if (success)
            {
                if (loadState == 0)
                {
                    mainWait = false;
                    SetLoadState(1);
                }
                else if(loadState == 5)
                {
                    SetLoadState(6);
                }
            }
            else
            {
                AnalyticsController.Error(ErrorType.ConnectToServer, sfs.Config.Host + ": " + sfs.Config.Port.ToString());
                // Failure is reported to the start scene only during the first connection attempt,
                // while mainWait is still set.
                if (mainWait)
                {
                    if (startScene != null)
                    {
                        mainWait = false;
                        // Returns to state 0 without running CheckState, which would start another
                        // connection at once.
                        SetLoadState(0, false);
                        if (!emitRetry)
                        {
                            startScene.NoConnection("Unable to connect to " + sfs.Config.Host + ":" + sfs.Config.Port.ToString());
                            emitRetry = true;
                        }
                    }
                    // Ends the attempt as state -2 in every failure case where mainWait was set.
                    DisconnectGame();
                }
            }
            if(gameScene != null)
            {
                // Called after every connection result, so the game scene can refresh its loading
                // display.
                gameScene.SayLocationLoadProgress();
            }
        }

        public void OnLogin(BaseEvent evt)
        {
            if (loginPostProcess)
            {
                User user = evt.Params["user"] as User;
                if (user != null)
                {
                    OWEHelpers.Log("OnLogin, user: " + user.Name);
                    // Starts the lag monitor with a one-second interval, averaging over five
                    // samples.
                    if (enableLagMonitor)
                    {
                        // Start monitoring lag
                        sfs.EnableLagMonitor(true, 1, 5);
                    }
                }

                // CheckState has no action for state 3; the flow resumes when a JoinRoomCommand
                // request produces OnRoomJoin.
                SetLoadState(3);
                if (gameScene != null)
                {
                    gameScene.SayLocationLoadProgress();
                }
            }            
        }

        public void OnPingPong(BaseEvent evt)
        {
            if (pingPongEnable)
            {
                // The round trip is halved to estimate one-way lag, with integer division: a
                // lagValue of 121 gives 60.
                clientServerLag = (int)evt.Params["lagValue"] / 2;
            }
        }

        public void OnRoomJoin(BaseEvent evt)
        {
            if (joinRoomPostProcess)
            {
                MMORoom room = evt.Params["room"] as MMORoom;
                OWEHelpers.Log("OnRoomJoin, room: " + room.Name);
                // State 4 lets CheckState start the game scene's processing.
                SetLoadState(4);
                if (gameScene != null)
                {
                    gameScene.SayLocationLoadProgress();
                }
            }            
        }

        public void OnConnectionLost(BaseEvent evt)
        {
            OWEHelpers.Log("OnConnectionLost, reason: " + (string)evt.Params["reason"]);

            messageToShow = "Connection lost. The reason: " + (string)evt.Params["reason"];
            string reason = (string)evt.Params["reason"];
            // Only non-manual disconnections get a specific explanation and are reported to
            // analytics.
            if (reason != ClientDisconnectionReason.MANUAL)
            {
                if (reason == ClientDisconnectionReason.IDLE)
                {
                    messageToShow += "\nA disconnection occurred due to inactivity";
                }
                else if (reason == ClientDisconnectionReason.KICK)
                {
                    messageToShow += "\nYou have been kicked by the administrator";
                }
                else if (reason == ClientDisconnectionReason.BAN)
                {
                    messageToShow += "\nYou have been banned by the administrator";
                }
                else
                {
                    messageToShow += "\nA disconnection occurred due to unknown reason; please check the server log";
                }
                AnalyticsController.Error(ErrorType.Disconnect, reason);
            }
            else
            {
                messageToShow += "\nManual disconnection";
            }

            // Every lost connection ends as state -2, with messageToShow ready for the game scene.
            DisconnectGame();
        }

        public void OnLoginError(BaseEvent evt)
        {
            string error = evt.Params["errorMessage"] as string;
            messageToShow = "Login error: " + error;
            // The error text is both reported and kept for display before the session is dropped.
            AnalyticsController.Error(ErrorType.Login, error);
            DisconnectGame();
        }

        public void OnLogout(BaseEvent evt)
        {
            DisconnectGame();
        }

        public void OnRoomJoinError(BaseEvent evt)
        {
            string error = evt.Params["errorMessage"] as string;
            AnalyticsController.Error(ErrorType.JoinToTheRoom, error);

            messageToShow = "Room join error: " + error;

            // Room join failures go to state -3 rather than -2, so the game scene can handle them
            // through its RoomIsFull path.
            RoomIsFull();
        }

        public void OnUserExitRoom(BaseEvent evt)
        {
            DisconnectGame();
        }

        public void OnUserVarsUpdate(BaseEvent evt)
        {
            // Each change to a user's variables is passed on to the player tracker.
            PlayerUpdates.UpdatePlayerData(evt.Params["user"] as User);
        }

        public void OnMMOItemVarsUpdate(BaseEvent evt)
        {
            MMOItemUpdates.ChangeData((IMMOItem)evt.Params["mmoItem"]);
        }

        public void OnProximityListUpdate(BaseEvent evt)
        {
            // The four proximity lists are unpacked and handed to the item and player trackers.
            List<User> removedUsers = (List<User>)evt.Params["removedUsers"];
            List<User> addedUsers = (List<User>)evt.Params["addedUsers"];
            List<IMMOItem> removedItems = (List<IMMOItem>)evt.Params["removedItems"];
            List<IMMOItem> addedItems = (List<IMMOItem>)evt.Params["addedItems"];

            MMOItemUpdates.AddItems(addedItems);
            MMOItemUpdates.RemoveItems(removedItems);
            PlayerUpdates.AddPlayers(addedUsers);
            PlayerUpdates.RemovePlayers(removedUsers);
        }

        public void OnExtensionResponse(BaseEvent evt)
        {
            ISFSObject response = (ISFSObject)evt.Params["params"];
            // Every extension reply is routed by its command name, together with its parameter
            // object.
            ServerToClientCalls.RPC((string)evt.Params["cmd"], response);
        }

        public void OnAdminMessage(BaseEvent evt)
        {
            // Admin and moderator messages carry no sender here, so both are shown under
            // adminName.
            GameData.MessageCome((string)evt.Params["message"], adminName, MessageTypes.Administrator);
        }

        public void OnModeratorMessage(BaseEvent evt)
        {
            GameData.MessageCome((string)evt.Params["message"], adminName, MessageTypes.Moderator);
        }

        public void OnPublicMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            // Public and private messages are attributed to the sending user's name.
            GameData.MessageCome((string)evt.Params["message"], sender.Name, MessageTypes.Public);
        }

        public void OnPrivateMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            GameData.MessageCome((string)evt.Params["message"], sender.Name, MessageTypes.Private);
        }

        //--------------------------------------
        // COMMANDS HANDLERS
        //--------------------------------------
        private void RoomIsFull()
        {
            // Disposes the client only while connected; the state is set either way.
            if (isSFSInit && sfs != null && sfs.IsConnected)
            {
                DisposeSFS();
            }
            SetLoadState(-3);
        }
        private void DisconnectGame()
        {
            // Same shape as RoomIsFull and DisconnectCommand; only the resulting state differs: -2
            // here, -3 and -1 there.
            if (isSFSInit && sfs != null && sfs.IsConnected)
            {
                DisposeSFS();
            }
            SetLoadState(-2);
        }
        public void DisconnectCommand()
        {
            if (isSFSInit && sfs != null && sfs.IsConnected)
            {
                DisposeSFS();
            }
            SetLoadState(-1);
        }

        public void ConnectCommand()
        {
            // Runs as a coroutine because the address lookup has to wait for a web request.
            StartCoroutine(GetIP());
        }
        private IEnumerator GetIP()
        {
            bool hasIp = ignoreFindServerIp;
            if (!hasIp)
            {
                using (UnityWebRequest request = UnityWebRequest.Get(getTPCommand))
                {
                    yield return request.SendWebRequest();
                    // Only a successful response whose text is an IP is used; a failed request
                    // instead sets reconnectSecondaryMessage, which NoConnection shows at state
                    // -1.
                    if (!request.isHttpError && !request.isNetworkError && request.downloadHandler != null)
                    {
                        string result = request.downloadHandler.text;
                        OWEHelpers.Log(request.downloadHandler.text);
                        if (Calculator.IsIP(result))
                        {
                            hasIp = true;
                            GameData.serverIP = result;
                            if (gameScene != null)
                            {
                                gameScene.GetComponent<LocationsGameSceneController>().bundleIP = result;
                            }
                            // forceLocalIP keeps the inspector Host while the bundle IP and
                            // GameData still receive the looked-up address.
                            if (!forceLocalIP)
                            {
                                Host = result;
                            }
                        }
                    }
                    else
                    {
                        reconnectSecondaryMessage = "Couldn't get server ip-adress";
                        AnalyticsController.Error(ErrorType.GetIPAdress, getTPCommand);
                    }
                }
            }
            // Without an address, no connection is attempted; in state 0, the WaitConnectionDelay
            // timeout started by CheckState then ends the attempt.
            if (hasIp)
            {
                ConnectSFS();
            }
            yield return -1f;
        }


        public void LoginCommand(string login)
        {
            // Login is attempted only on a live connection and while loginProcess is enabled.
            if (loginProcess && isSFSInit && sfs != null && sfs.IsConnected)
            {
                LoginSFS(login, "");
            }
        }

        public void LogoutCommand()
        {
            if (isSFSInit && sfs != null && sfs.IsConnected)
            {
                LogoutSFS();
            }
        }

        public void JoinRoomCommand(string roomName)
        {
            if (isSFSInit && sfs != null && sfs.IsConnected)
            {
                // The join result comes back through OnRoomJoin or OnRoomJoinError.
                sfs.Send(new JoinRoomRequest(roomName));
            }
        }

        /// <summary>
        /// Entry point of the connect flow: it stores the chosen model and name for LoginSFS, then
        /// enters state 0.
        /// </summary>
        public void SelectCharacterCommand(int modelIndex, string characterName)
        {
            selectedModelIndex = modelIndex;
            selectedName = characterName;
            SetLoadState(0);
        }
        /// <summary>
        /// With update false the state is only recorded. With update true, CheckState still waits
        /// until both wait flags are clear.
        /// </summary>
        public void SetLoadState(int state, bool update = true)
        {
            loadState = state;
            if (update && !secondaryWait && !mainWait)
            {
                CheckState();
            }
        }
        public void OffSecondaryWait()
        {
            // Runs the pending state before clearing the flag; because secondaryWait is still set
            // during this call, a state set from inside it is recorded but not acted on.
            if (!mainWait)
            {
                CheckState();
            }
            secondaryWait = false;
        }
        private void CheckState()
        {
            // Failure states hand off to the game scene when one is linked; otherwise they fall
            // back to DisconnectCommand's state -1.
            if (loadState == -3)
            {
                if (gameScene != null)
                {
                    gameScene.RoomIsFull();
                }
                else
                {
                    DisconnectCommand();
                }
            }
            else if (loadState == -2)
            {
                if (gameScene != null)
                {
                    gameScene.DisconnectGame(messageToShow);
                    messageToShow = "";
                }
                else
                {
                    DisconnectCommand();
                }
            }
            else if (loadState == -1)
            {
                // State -1 shows NoConnection once in scene 0, stops a running game scene, or else
                // reloads scene 0 unless GameData.skipReloading is set.
                if (SceneManager.GetActiveScene().buildIndex == 0 && startScene != null)
                {
                    if (!emitRetry)
                    {
                        startScene.NoConnection(reconnectSecondaryMessage);
                        SetEmitRetry(true);
                    }
                }
                else if (gameScene != null)
                {
                    gameScene.StopGameScene();
                }
                else
                {
                    SetEmitRetry(false);
                    if (!GameData.skipReloading)
                    {
                        SceneManager.LoadScene(0);
                    }
                }
            }
            else if(loadState == 0)
            {
                // Both waits are set before connecting. OnConnection clears mainWait, while
                // secondaryWait stays set until OffSecondaryWait or the timeout clears it.
                secondaryWait = true;
                mainWait = true;
                StartCoroutine(WaitConnectionDelay());
                ConnectCommand();
                // Assumes the start scene is linked, since state 0 is entered from character
                // selection there.
                startScene.EmitFadeScreen();
            }
            else if(loadState == 1)
            {
                // From scene 0, state 1 loads scene 1; in any other scene it moves straight on to
                // login.
                if (SceneManager.GetActiveScene().buildIndex == 0)
                {
                    SetEmitRetry(false);
                    SceneManager.LoadScene(1);
                }
                else
                {
                    SetLoadState(2);
                }
                    
            }
            else if(loadState == 2)
            {
                LoginCommand(selectedName);
            }
            else if(loadState == 4)
            {
                // Game processing starts only in scene 1 with a linked game scene; otherwise state
                // 4 does nothing.
                if (SceneManager.GetActiveScene().buildIndex == 1 && gameScene != null)
                {
                    gameScene.StartProcessCommand();
                }
                    
            }
            else if (loadState == 5)
            {
                // A reconnect starts without a timeout; the timeout is started once the
                // reconnection moves to state 6.
                ConnectCommand();
            }
            else if (loadState == 6)
            {
                StartCoroutine(WaitConnectionDelay());
                LoginCommand(selectedName);
            }
        }

        private IEnumerator WaitConnectionDelay()
        {
            yield return new WaitForSeconds(waitConnectionTime);
            // After the delay, states 7, -3, 1, -1 and -2 count as settled; any other state, for
            // example a 0 left because no connection result arrived, ends with DisconnectGame.
            // Clearing the flags first lets state -2 reach CheckState, and mainWait is cleared
            // only when the state is 0.
            if (!(loadState == 7 || loadState == -3 || loadState == 1 || loadState == -1 || loadState == -2))
            {
                secondaryWait = false;
                if (loadState == 0)
                {
                    mainWait = false;
                }
                DisconnectGame();
            }
        }
    }
}
