// Stands in for the Photon LoadBalancing API's LoadBalancingClient. Plain stand-in: it talks to the
// in-process LocalPhotonServer. Operations act on the server at once; the client's state changes,
// operation responses and events arrive on its next Service(). Before calling the virtual callbacks
// (OnEvent, OnOperationResponse, OnStatusChanged) the client has already updated its own view
// (State, CurrentRoom, players, properties), so an override need not call the base method.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>A client of the Photon LoadBalancing servers (master, game server, lobby, rooms).</summary>
    public class LoadBalancingClient : IPhotonPeerListener
    {
        internal LocalPhotonServer.ServerRoom _serverRoom;
        internal int _actorNumber;

        private readonly Queue<Action> _incoming = new Queue<Action>();
        private ClientState _state = ClientState.Uninitialized;
        private bool _disconnectRequested;

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            loadBalancingPeer = new LoadBalancingPeer(this, protocol);
            LocalPlayer = new Player(string.Empty, -1, true, null, this);
            RoomInfoList = new Dictionary<string, RoomInfo>();
        }

        public LoadBalancingPeer loadBalancingPeer { get; private set; }

        public string AppId { get; set; }

        public string AppVersion { get; set; }

        public AuthenticationValues AuthValues { get; set; }

        /// <summary>The user id, kept in AuthValues as in Photon.</summary>
        public string UserId
        {
            get
            {
                return AuthValues == null ? null : AuthValues.UserId;
            }

            set
            {
                if (AuthValues == null)
                {
                    AuthValues = new AuthenticationValues();
                }

                AuthValues.UserId = value;
            }
        }

        public string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public bool EnableLobbyStatistics { get; set; }

        public ServerConnection Server { get; private set; }

        public DisconnectCause DisconnectedCause { get; protected set; }

        public Action<ClientState> OnStateChangeAction;

        public Action<EventData> OnEventAction;

        /// <summary>Setting it calls OnStateChangeAction.</summary>
        public ClientState State
        {
            get
            {
                return _state;
            }

            protected set
            {
                _state = value;
                if (OnStateChangeAction != null)
                {
                    OnStateChangeAction(value);
                }
            }
        }

        public bool IsConnected
        {
            get { return State != ClientState.Uninitialized && State != ClientState.Disconnected; }
        }

        public bool IsConnectedAndReady
        {
            get { return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby || State == ClientState.Joined; }
        }

        /// <summary>Rooms of the lobby, refreshed on each Service() while in the lobby.</summary>
        public Dictionary<string, RoomInfo> RoomInfoList { get; private set; }

        public Room CurrentRoom { get; private set; }

        public Player LocalPlayer { get; private set; }

        /// <summary>Clients connected to this process's server and not in a room.</summary>
        public int PlayersOnMasterCount
        {
            get { return LocalPhotonServer.PlayersOnMaster; }
        }

        /// <summary>
        /// Connects: as each hop is a round trip, the first Service() reaches the name server and
        /// authenticates, the next one goes on through the master to JoinedLobby.
        /// </summary>
        public virtual bool ConnectToRegionMaster(string region)
        {
            if (IsConnected)
            {
                return false;
            }

            DisconnectedCause = DisconnectCause.None;
            _disconnectRequested = false;
            Server = ServerConnection.NameServer;
            State = ClientState.ConnectingToNameServer;
            Post(() =>
            {
                if (_disconnectRequested)
                {
                    return;
                }

                State = ClientState.ConnectedToNameServer;
                OnStatusChanged(StatusCode.Connect);
                State = ClientState.Authenticating;
                Post(() =>
                {
                    if (_disconnectRequested)
                    {
                        return;
                    }

                    State = ClientState.DisconnectingFromNameServer;
                    State = ClientState.ConnectingToMasterserver;
                    EnterMaster();
                });
            });
            return true;
        }

        /// <summary>Leaves (as inactive) any room and disconnects; Disconnected follows on the next Service().</summary>
        public void Disconnect()
        {
            if (!IsConnected || State == ClientState.Disconnecting)
            {
                return;
            }

            _disconnectRequested = true;
            LocalPhotonServer.Disconnect(this);
            State = ClientState.Disconnecting;
            Post(() =>
            {
                CurrentRoom = null;
                State = ClientState.Disconnected;
                OnStatusChanged(StatusCode.Disconnect);
            });
        }

        /// <summary>Not Photon API (test hook): the connection drops as on a timeout; Disconnected follows on the next Service().</summary>
        public void SimulateConnectionLoss()
        {
            if (!IsConnected)
            {
                return;
            }

            _disconnectRequested = true;
            LocalPhotonServer.Disconnect(this);
            Post(() =>
            {
                DisconnectedCause = DisconnectCause.TimeoutDisconnect;
                OnStatusChanged(StatusCode.TimeoutDisconnect);
                CurrentRoom = null;
                State = ClientState.Disconnected;
                OnStatusChanged(StatusCode.Disconnect);
            });
        }

        /// <summary>Delivers what arrived since the last call: state changes, operation responses and events.</summary>
        public virtual void Service()
        {
            int count = _incoming.Count;
            while (count-- > 0 && _incoming.Count > 0)
            {
                _incoming.Dequeue()();
            }

            if (State == ClientState.JoinedLobby)
            {
                RoomInfoList = LocalPhotonServer.Lobby();
            }
        }

        public virtual bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            if (!OnMaster)
            {
                return false;
            }

            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            return EnterRoom(OperationCode.CreateGame, name, 0, roomOptions ?? new RoomOptions());
        }

        /// <summary>expectedUsers is accepted and ignored: the stand-in keeps no seats for expected users.</summary>
        public virtual bool OpJoinRoom(string roomName, string[] expectedUsers = null)
        {
            return OpJoinRoom(roomName, 0, expectedUsers);
        }

        /// <summary>Joins a room; an actor number above 0 takes back that (inactive) seat.</summary>
        public virtual bool OpJoinRoom(string roomName, int actorNumber, string[] expectedUsers = null)
        {
            if (!OnMaster || roomName == null)
            {
                return false;
            }

            return EnterRoom(OperationCode.JoinGame, roomName, actorNumber, null);
        }

        /// <summary>Leaves the room (inactive when willComeBack); back in the lobby on the next Service().</summary>
        public virtual bool OpLeaveRoom(bool willComeBack)
        {
            if (_serverRoom == null)
            {
                return false;
            }

            LocalPhotonServer.Leave(this, willComeBack);
            State = ClientState.Leaving;
            Post(() =>
            {
                CurrentRoom = null;
                LocalPlayer.RoomReference = null;
                LocalPlayer.ID = -1;
                if (_disconnectRequested)
                {
                    return;
                }

                Respond(OperationCode.Leave, 0, null, null, true);
                State = ClientState.DisconnectingFromGameserver;
                State = ClientState.ConnectingToMasterserver;
                EnterMaster();
            });
            return true;
        }

        public virtual bool OpSetCustomPropertiesOfRoom(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
        {
            return CurrentRoom != null && CurrentRoom.SetCustomProperties(propertiesToSet, expectedValues, webForward);
        }

        public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            return loadBalancingPeer.OpRaiseEvent(eventCode, customEventContent, sendReliable, raiseEventOptions);
        }

        /// <summary>
        /// Calls a web service through the server. "GetGameList" answers (OperationCode.WebRpc, on the next
        /// Service()) with the rooms that hold this user: WebRpcParameters is a Dictionary&lt;string, object&gt;
        /// room name → Dictionary&lt;string, object&gt; { "ActorNr": int, "Properties": Dictionary&lt;string, object&gt; }.
        /// </summary>
        public virtual bool OpWebRpc(string uriPath, object parameters)
        {
            if (!IsConnectedAndReady)
            {
                return false;
            }

            if (uriPath == "GetGameList")
            {
                Dictionary<byte, object> answer = new Dictionary<byte, object>
                {
                    { ParameterCode.UriPath, uriPath },
                    { ParameterCode.WebRpcReturnCode, (byte)0 },
                    { ParameterCode.WebRpcParameters, LocalPhotonServer.GameList(UserId) }
                };
                Respond(OperationCode.WebRpc, 0, null, answer);
            }
            else
            {
                Respond(OperationCode.WebRpc, ErrorCode.ExternalHttpCallFailed, "No web service for " + uriPath, new Dictionary<byte, object> { { ParameterCode.UriPath, uriPath } });
            }

            return true;
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
        }

        /// <summary>Called for each operation response, after the client updated its own view.</summary>
        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
        }

        /// <summary>Called on connect and disconnect, after the client updated its own view.</summary>
        public virtual void OnStatusChanged(StatusCode statusCode)
        {
        }

        /// <summary>Called for each event (joins, leaves, property changes, raised events), after the client updated its own view.</summary>
        public virtual void OnEvent(EventData photonEvent)
        {
        }

        internal void Post(Action action)
        {
            _incoming.Enqueue(action);
        }

        /// <summary>Updates the room and players for a server event, then hands it to OnEvent.</summary>
        internal void DispatchEvent(EventData photonEvent)
        {
            if (CurrentRoom != null)
            {
                int actor = photonEvent[ParameterCode.ActorNr] is int ? (int)photonEvent[ParameterCode.ActorNr] : 0;
                switch (photonEvent.Code)
                {
                    case EventCode.Join:
                        Player joiner = CurrentRoom.GetPlayer(actor);
                        Hashtable joinerProperties = (Hashtable)photonEvent[ParameterCode.PlayerProperties];
                        if (joiner == null)
                        {
                            joiner = new Player(null, actor, false, joinerProperties, this) { RoomReference = CurrentRoom };
                            CurrentRoom.Players[actor] = joiner;
                        }
                        else
                        {
                            joiner.ApplyProperties(joinerProperties);
                        }

                        joiner.IsInactive = false;
                        CurrentRoom.SetMasterClient((int)photonEvent[ParameterCode.MasterClientId]);
                        break;
                    case EventCode.Leave:
                        if ((bool)photonEvent[ParameterCode.IsInactive])
                        {
                            Player leaver = CurrentRoom.GetPlayer(actor);
                            if (leaver != null)
                            {
                                leaver.IsInactive = true;
                            }
                        }
                        else
                        {
                            CurrentRoom.Players.Remove(actor);
                        }

                        CurrentRoom.SetMasterClient((int)photonEvent[ParameterCode.MasterClientId]);
                        break;
                    case EventCode.PropertiesChanged:
                        int target = (int)photonEvent[ParameterCode.TargetActorNr];
                        Hashtable properties = (Hashtable)photonEvent[ParameterCode.Properties];
                        if (target == 0)
                        {
                            CurrentRoom.ApplyProperties(properties);
                        }
                        else if (CurrentRoom.GetPlayer(target) != null)
                        {
                            CurrentRoom.GetPlayer(target).ApplyProperties(properties);
                        }

                        break;
                }
            }

            OnEvent(photonEvent);
            if (OnEventAction != null)
            {
                OnEventAction(photonEvent);
            }
        }

        internal bool SetRoomProperties(Room room, Hashtable properties, Hashtable expectedValues)
        {
            if (room != CurrentRoom || _serverRoom == null)
            {
                room.ApplyProperties(properties);
                return false;
            }

            if (!LocalPhotonServer.SetRoomProperties(this, properties, expectedValues))
            {
                return false;
            }

            room.ApplyProperties(properties);
            return true;
        }

        internal bool SetPlayerProperties(Player player, Hashtable properties, Hashtable expectedValues)
        {
            if (_serverRoom == null)
            {
                player.ApplyProperties(properties);
                return false;
            }

            int actorNumber = player.IsLocal ? _actorNumber : player.ID;
            if (!LocalPhotonServer.SetActorProperties(this, actorNumber, properties, expectedValues))
            {
                return false;
            }

            player.ApplyProperties(properties);
            return true;
        }

        /// <summary>On the master as the client knows it: a room asked for is entered on the next Service().</summary>
        private bool OnMaster
        {
            get { return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby; }
        }

        private void EnterMaster()
        {
            Server = ServerConnection.MasterServer;
            LocalPhotonServer.Connect(this);
            LocalPlayer.UserId = UserId;
            State = ClientState.ConnectedToMaster;
            if (State == ClientState.ConnectedToMaster)
            {
                RoomInfoList = LocalPhotonServer.Lobby();
                State = ClientState.JoinedLobby;
                Respond(OperationCode.JoinLobby, 0, null, null, true);
            }
        }

        /// <summary>Asks the server to create or join; the room is entered (or the error answered) on the next Service().</summary>
        private bool EnterRoom(byte operationCode, string roomName, int actorNumber, RoomOptions createOptions)
        {
            if (_serverRoom != null)
            {
                // A room asked for before is still being entered: the master refuses this one.
                Respond(operationCode, createOptions != null && roomName == _serverRoom.Name ? ErrorCode.GameIdAlreadyExists : ErrorCode.OperationNotAllowedInCurrentState, "Could not enter room '" + roomName + "': another is being entered", null);
                return true;
            }

            short error = LocalPhotonServer.Join(this, roomName, actorNumber, createOptions);
            if (error != 0)
            {
                Respond(operationCode, error, "Could not enter room '" + roomName + "': error " + error, null);
                return true;
            }

            int number = _actorNumber;
            LocalPhotonServer.ServerRoom serverRoom = _serverRoom;
            Post(() =>
            {
                if (_serverRoom != serverRoom)
                {
                    return;
                }

                Hashtable roomProperties;
                Hashtable playerProperties;
                LocalPhotonServer.Snapshot(this, out roomProperties, out playerProperties);

                State = ClientState.DisconnectingFromMasterserver;
                State = ClientState.ConnectingToGameserver;
                Server = ServerConnection.GameServer;
                State = ClientState.ConnectedToGameserver;
                State = ClientState.Joining;

                Room room = new Room(roomName, this, roomProperties);
                LocalPlayer.ID = number;
                LocalPlayer.IsInactive = false;
                LocalPlayer.RoomReference = room;
                LocalPlayer.CustomProperties = new Hashtable();
                foreach (KeyValuePair<object, object> entry in playerProperties)
                {
                    Hashtable properties = (Hashtable)entry.Value;
                    Player player = (int)entry.Key == number ? LocalPlayer : new Player(null, (int)entry.Key, false, null, this);
                    player.ApplyProperties(properties);
                    player.RoomReference = room;
                    room.Players[player.ID] = player;
                }

                CurrentRoom = room;
                State = ClientState.Joined;
                Dictionary<byte, object> answer = new Dictionary<byte, object>
                {
                    { ParameterCode.ActorNr, number },
                    { ParameterCode.RoomName, roomName },
                    { ParameterCode.GameProperties, roomProperties },
                    { ParameterCode.PlayerProperties, playerProperties }
                };
                Respond(operationCode, 0, null, answer, true);
            });
            LocalPhotonServer.AnnounceJoin(this);
            return true;
        }

        /// <summary>Hands an operation response to OnOperationResponse, now or on the next Service().</summary>
        private void Respond(byte operationCode, int returnCode, string message, Dictionary<byte, object> parameters, bool now = false)
        {
            OperationResponse response = new OperationResponse
            {
                OperationCode = operationCode,
                ReturnCode = (short)returnCode,
                DebugMessage = message,
                Parameters = parameters ?? new Dictionary<byte, object>()
            };
            Action deliver = () =>
            {
                if (returnCode != 0)
                {
                    DebugReturn(DebugLevel.ERROR, response.ToString());
                }

                OnOperationResponse(response);
            };

            if (now)
            {
                deliver();
            }
            else
            {
                Post(deliver);
            }
        }
    }
}
