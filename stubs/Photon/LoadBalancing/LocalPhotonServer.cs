// Not Photon API: the in-process server behind the Photon stand-in (plain stand-in). One registry of
// rooms for the process; every LoadBalancingClient of the process talks to it, so two clients in one
// process can play. The server acts at once; what a client receives waits in its queue until that
// client's next Service().
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Not Photon API: the in-process Photon server that every client of the process shares.</summary>
    public static class LocalPhotonServer
    {
        private static readonly Dictionary<string, ServerRoom> _rooms = new Dictionary<string, ServerRoom>();
        private static readonly List<LoadBalancingClient> _clients = new List<LoadBalancingClient>();

        /// <summary>Test hook: forgets every room and connected client.</summary>
        public static void Reset()
        {
            _rooms.Clear();
            _clients.Clear();
        }

        internal static int PlayersOnMaster
        {
            get { return _clients.Count(c => c._serverRoom == null); }
        }

        internal static void Connect(LoadBalancingClient client)
        {
            if (!_clients.Contains(client))
            {
                _clients.Add(client);
            }
        }

        /// <summary>Drops the connection; a player in a room stays there as inactive.</summary>
        internal static void Disconnect(LoadBalancingClient client)
        {
            if (client._serverRoom != null)
            {
                // Every dropped player stays in the room as inactive here, whatever the room's
                // player time-to-live. In Photon, a PlayerTtl of 0 (the default) removes the
                // player instead.
                Leave(client, true);
            }

            _clients.Remove(client);
        }

        /// <summary>The visible rooms as the lobby lists them (no custom properties).</summary>
        internal static Dictionary<string, RoomInfo> Lobby()
        {
            Dictionary<string, RoomInfo> list = new Dictionary<string, RoomInfo>();
            foreach (ServerRoom room in _rooms.Values.Where(r => r.IsVisible))
            {
                Hashtable properties = new Hashtable();
                properties[GamePropertyKey.MaxPlayers] = room.MaxPlayers;
                properties[GamePropertyKey.IsOpen] = room.IsOpen;
                properties[GamePropertyKey.IsVisible] = room.IsVisible;
                properties[GamePropertyKey.PlayerCount] = (byte)room.Actors.Count;
                list[room.Name] = new RoomInfo(room.Name, properties);
            }

            return list;
        }

        /// <summary>Creates (options given) or joins a room; actorNumber above 0 rejoins that seat. Gives the error code or 0.</summary>
        internal static short Join(LoadBalancingClient client, string roomName, int actorNumber, RoomOptions createOptions)
        {
            ServerRoom room;
            _rooms.TryGetValue(roomName, out room);
            if (createOptions != null)
            {
                if (room != null)
                {
                    return ErrorCode.GameIdAlreadyExists;
                }

                room = new ServerRoom
                {
                    Name = roomName,
                    MaxPlayers = createOptions.MaxPlayers,
                    IsOpen = createOptions.IsOpen,
                    IsVisible = createOptions.IsVisible
                };
                Merge(room.Custom, createOptions.CustomRoomProperties);
                _rooms[roomName] = room;
            }
            else if (room == null)
            {
                return ErrorCode.GameDoesNotExist;
            }

            string userId = client.UserId;
            ServerActor actor = null;
            if (actorNumber > 0)
            {
                if (!room.Actors.TryGetValue(actorNumber, out actor))
                {
                    return ErrorCode.JoinFailedWithRejoinerNotFound;
                }

                if (actor.Client != null)
                {
                    return ErrorCode.JoinFailedPeerAlreadyJoined;
                }
            }
            else if (!string.IsNullOrEmpty(userId))
            {
                actor = room.Actors.Values.FirstOrDefault(a => a.Client == null && a.UserId == userId);
            }

            if (actor == null)
            {
                if (!room.IsOpen)
                {
                    return ErrorCode.GameClosed;
                }

                if (room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers)
                {
                    if (room.Actors.Count == 0)
                    {
                        _rooms.Remove(room.Name);
                    }

                    return ErrorCode.GameFull;
                }

                actor = new ServerActor { Number = room.NextActorNumber++, UserId = userId };
                Merge(actor.Custom, client.LocalPlayer.CustomProperties);
                room.Actors.Add(actor.Number, actor);
            }

            actor.Client = client;
            actor.NickName = client.NickName;
            client._serverRoom = room;
            client._actorNumber = actor.Number;
            UpdateMaster(room);
            return 0;
        }

        /// <summary>What the joining client learns about the room: its properties and every player's.</summary>
        internal static void Snapshot(LoadBalancingClient client, out Hashtable gameProperties, out Hashtable playerProperties)
        {
            ServerRoom room = client._serverRoom;
            gameProperties = RoomTable(room);
            playerProperties = new Hashtable();
            foreach (ServerActor actor in room.Actors.Values)
            {
                playerProperties[actor.Number] = ActorTable(actor);
            }
        }

        /// <summary>Tells every active player of the room (the joiner too) about the join, then gives the joiner the cached events.</summary>
        internal static void AnnounceJoin(LoadBalancingClient client)
        {
            ServerRoom room = client._serverRoom;
            ServerActor joiner = room.Actors[client._actorNumber];
            foreach (ServerActor actor in room.Actors.Values.Where(a => a.Client != null))
            {
                Dictionary<byte, object> parameters = new Dictionary<byte, object>
                {
                    { ParameterCode.ActorNr, joiner.Number },
                    { ParameterCode.PlayerProperties, ActorTable(joiner) },
                    { ParameterCode.ActorList, room.Actors.Keys.ToArray() },
                    { ParameterCode.MasterClientId, room.MasterClientId }
                };
                Send(room, actor, EventCode.Join, parameters);
            }

            foreach (CachedEvent cached in room.Cache.Where(c => c.Targets == null || c.Targets.Contains(joiner.Number)))
            {
                Send(room, joiner, cached.Code, new Dictionary<byte, object> { { ParameterCode.Data, Copy(cached.Content) }, { ParameterCode.ActorNr, cached.Sender } });
            }
        }

        /// <summary>Takes the client out of its room: inactive when it will come back, else removed; the room goes with its last player.</summary>
        internal static void Leave(LoadBalancingClient client, bool willComeBack)
        {
            ServerRoom room = client._serverRoom;
            ServerActor leaver = room.Actors[client._actorNumber];
            client._serverRoom = null;
            leaver.Client = null;
            if (!willComeBack)
            {
                room.Actors.Remove(leaver.Number);
            }

            UpdateMaster(room);
            foreach (ServerActor actor in room.Actors.Values.Where(a => a.Client != null))
            {
                Dictionary<byte, object> parameters = new Dictionary<byte, object>
                {
                    { ParameterCode.ActorNr, leaver.Number },
                    { ParameterCode.IsInactive, willComeBack },
                    { ParameterCode.MasterClientId, room.MasterClientId }
                };
                Send(room, actor, EventCode.Leave, parameters);
            }

            // The room lives on while any inactive seat remains. Photon instead closes a room once
            // no active player is left and its EmptyRoomTtl has run out, inactive seats or not.
            if (room.Actors.Count == 0)
            {
                _rooms.Remove(room.Name);
            }
        }

        /// <summary>Merges room properties (string keys, and MaxPlayers / IsOpen / IsVisible) and tells the other players.</summary>
        internal static bool SetRoomProperties(LoadBalancingClient client, Hashtable properties, Hashtable expectedValues)
        {
            ServerRoom room = client._serverRoom;
            if (room == null || !Matches(RoomTable(room), expectedValues))
            {
                return false;
            }

            Merge(room.Custom, properties);
            foreach (KeyValuePair<object, object> entry in properties.Where(e => e.Key is byte))
            {
                switch ((byte)entry.Key)
                {
                    case GamePropertyKey.MaxPlayers:
                        room.MaxPlayers = (byte)entry.Value;
                        break;
                    case GamePropertyKey.IsOpen:
                        room.IsOpen = (bool)entry.Value;
                        break;
                    case GamePropertyKey.IsVisible:
                        room.IsVisible = (bool)entry.Value;
                        break;
                }
            }

            SendPropertiesChanged(client, room, 0, properties);
            return true;
        }

        /// <summary>Merges a player's properties (string keys and the nick name) and tells the other players.</summary>
        internal static bool SetActorProperties(LoadBalancingClient client, int actorNumber, Hashtable properties, Hashtable expectedValues)
        {
            ServerRoom room = client._serverRoom;
            ServerActor actor;
            if (room == null || !room.Actors.TryGetValue(actorNumber, out actor) || !Matches(ActorTable(actor), expectedValues))
            {
                return false;
            }

            Merge(actor.Custom, properties);
            if (properties[ActorProperties.PlayerName] != null)
            {
                actor.NickName = (string)properties[ActorProperties.PlayerName];
            }

            SendPropertiesChanged(client, room, actorNumber, properties);
            return true;
        }

        /// <summary>Passes an event to the room's other active players, or to the target actors; cached events are kept for later joiners.</summary>
        internal static bool RaiseEvent(LoadBalancingClient client, byte eventCode, object content, RaiseEventOptions options)
        {
            ServerRoom room = client._serverRoom;
            if (room == null)
            {
                return false;
            }

            int sender = client._actorNumber;
            IEnumerable<ServerActor> receivers = room.Actors.Values.Where(a => a.Client != null);
            if (options.TargetActors != null)
            {
                receivers = receivers.Where(a => options.TargetActors.Contains(a.Number));
            }
            else
            {
                receivers = receivers.Where(a => a.Number != sender);
            }

            foreach (ServerActor actor in receivers.ToList())
            {
                Send(room, actor, eventCode, new Dictionary<byte, object> { { ParameterCode.Data, Copy(content) }, { ParameterCode.ActorNr, sender } });
            }

            // Only these two caching options store anything here; every other option, including
            // the ones that remove cached events, is ignored, unlike Photon. The stored events
            // also outlive their sender. Photon by default drops an actor's AddToRoomCache events
            // when that actor leaves for good.
            if (options.CachingOption == EventCaching.AddToRoomCache || options.CachingOption == EventCaching.AddToRoomCacheGlobal)
            {
                room.Cache.Add(new CachedEvent { Code = eventCode, Content = Copy(content), Sender = sender, Targets = options.TargetActors });
            }

            return true;
        }

        /// <summary>The rooms that have (or had, while inactive) a player with this user id: name → { "ActorNr", "Properties" }.</summary>
        internal static Dictionary<string, object> GameList(string userId)
        {
            Dictionary<string, object> games = new Dictionary<string, object>();
            foreach (ServerRoom room in _rooms.Values)
            {
                ServerActor actor = room.Actors.Values.FirstOrDefault(a => a.UserId == userId);
                if (actor == null || string.IsNullOrEmpty(userId))
                {
                    continue;
                }

                Dictionary<string, object> properties = new Dictionary<string, object>();
                foreach (KeyValuePair<object, object> entry in room.Custom)
                {
                    object value = entry.Value;
                    properties[(string)entry.Key] = value is byte || value is short ? Convert.ToInt32(value) : Copy(value);
                }

                games[room.Name] = new Dictionary<string, object> { { "ActorNr", actor.Number }, { "Properties", properties } };
            }

            return games;
        }

        /// <summary>A copy of a property or event value, as the server's serialization would give the receiver.</summary>
        internal static object Copy(object value)
        {
            Hashtable table = value as Hashtable;
            if (table != null)
            {
                Hashtable copy = new Hashtable();
                foreach (KeyValuePair<object, object> entry in table)
                {
                    copy[entry.Key] = Copy(entry.Value);
                }

                return copy;
            }

            Dictionary<string, object> dictionary = value as Dictionary<string, object>;
            if (dictionary != null)
            {
                return dictionary.ToDictionary(e => e.Key, e => Copy(e.Value));
            }

            object[] objects = value as object[];
            if (objects != null)
            {
                return objects.Select(Copy).ToArray();
            }

            Array array = value as Array;
            return array != null ? array.Clone() : value;
        }

        private static void SendPropertiesChanged(LoadBalancingClient client, ServerRoom room, int target, Hashtable properties)
        {
            foreach (ServerActor actor in room.Actors.Values.Where(a => a.Client != null && a.Client != client))
            {
                Dictionary<byte, object> parameters = new Dictionary<byte, object>
                {
                    { ParameterCode.TargetActorNr, target },
                    { ParameterCode.Properties, Copy(properties) },
                    { ParameterCode.ActorNr, client._actorNumber }
                };
                Send(room, actor, EventCode.PropertiesChanged, parameters);
            }
        }

        private static void Send(ServerRoom room, ServerActor actor, byte code, Dictionary<byte, object> parameters)
        {
            LoadBalancingClient client = actor.Client;
            EventData eventData = new EventData { Code = code, Parameters = parameters };
            client.Post(() =>
            {
                // Messages of a room the client has left since are dropped, as a closed connection drops them.
                if (client._serverRoom == room)
                {
                    client.DispatchEvent(eventData);
                }
            });
        }

        private static void UpdateMaster(ServerRoom room)
        {
            ServerActor master;
            if (!room.Actors.TryGetValue(room.MasterClientId, out master) || master.Client == null)
            {
                ServerActor first = room.Actors.Values.FirstOrDefault(a => a.Client != null);
                if (first != null)
                {
                    room.MasterClientId = first.Number;
                }
            }
        }

        private static bool Matches(Hashtable current, Hashtable expectedValues)
        {
            return expectedValues == null || expectedValues.All(e => Equals(current[e.Key], e.Value));
        }

        private static void Merge(Hashtable target, Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }

            foreach (KeyValuePair<object, object> entry in properties.Where(e => e.Key is string))
            {
                // A null value always deletes the key here. Photon keeps null-valued properties
                // unless the room was created with DeleteNullProperties.
                if (entry.Value == null)
                {
                    target.Remove(entry.Key);
                }
                else
                {
                    target[entry.Key] = Copy(entry.Value);
                }
            }
        }

        private static Hashtable RoomTable(ServerRoom room)
        {
            Hashtable properties = (Hashtable)Copy(room.Custom);
            properties[GamePropertyKey.MaxPlayers] = room.MaxPlayers;
            properties[GamePropertyKey.IsOpen] = room.IsOpen;
            properties[GamePropertyKey.IsVisible] = room.IsVisible;
            properties[GamePropertyKey.PlayerCount] = (byte)room.Actors.Count;
            properties[GamePropertyKey.MasterClientId] = room.MasterClientId;
            return properties;
        }

        private static Hashtable ActorTable(ServerActor actor)
        {
            Hashtable properties = (Hashtable)Copy(actor.Custom);
            properties[ActorProperties.PlayerName] = actor.NickName;
            properties[ActorProperties.IsInactive] = actor.Client == null;
            properties[ActorProperties.UserId] = actor.UserId;
            return properties;
        }

        /// <summary>A room as the server keeps it.</summary>
        internal class ServerRoom
        {
            public string Name;
            public readonly Hashtable Custom = new Hashtable();
            public byte MaxPlayers;
            public bool IsOpen;
            public bool IsVisible;
            public int MasterClientId;
            public int NextActorNumber = 1;
            public readonly SortedDictionary<int, ServerActor> Actors = new SortedDictionary<int, ServerActor>();
            public readonly List<CachedEvent> Cache = new List<CachedEvent>();
        }

        /// <summary>A seat in a room; Client is null while the player is inactive.</summary>
        internal class ServerActor
        {
            public int Number;
            public string UserId;
            public string NickName;
            public LoadBalancingClient Client;
            public readonly Hashtable Custom = new Hashtable();
        }

        /// <summary>An event kept for players who join later.</summary>
        internal class CachedEvent
        {
            public byte Code;
            public object Content;
            public int Sender;
            public int[] Targets;
        }
    }
}
