// Stands in for the Photon LoadBalancing API's RoomInfo, Room and Player. Plain stand-in: each
// client holds its own copies; changes go through the client to the in-process server, which passes
// them to the other clients of the room.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>A room as listed in the lobby.</summary>
    public class RoomInfo
    {
        protected byte _maxPlayers;
        protected bool _isOpen = true;
        protected bool _isVisible = true;
        private byte _playerCount;

        protected internal RoomInfo(string roomName, Hashtable properties)
        {
            Name = roomName;
            CustomProperties = new Hashtable();
            ApplyProperties(properties);
        }

        public string Name { get; private set; }

        /// <summary>Custom (string-keyed) properties; a room in the lobby shows none.</summary>
        public Hashtable CustomProperties { get; private set; }

        public byte MaxPlayers
        {
            get { return _maxPlayers; }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
        }

        public virtual byte PlayerCount
        {
            get { return _playerCount; }
        }

        /// <summary>Merges properties: string keys into CustomProperties (null removes), byte keys into built-in values.</summary>
        internal virtual void ApplyProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }

            foreach (KeyValuePair<object, object> entry in properties)
            {
                if (entry.Key is string)
                {
                    MergeCustom(CustomProperties, entry);
                }
                else if (entry.Key is byte)
                {
                    switch ((byte)entry.Key)
                    {
                        case GamePropertyKey.MaxPlayers:
                            _maxPlayers = (byte)entry.Value;
                            break;
                        case GamePropertyKey.IsOpen:
                            _isOpen = (bool)entry.Value;
                            break;
                        case GamePropertyKey.IsVisible:
                            _isVisible = (bool)entry.Value;
                            break;
                        case GamePropertyKey.PlayerCount:
                            _playerCount = (byte)entry.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>Merges one string-keyed property into a custom property table: null removes it.</summary>
        internal static void MergeCustom(Hashtable custom, KeyValuePair<object, object> entry)
        {
            if (entry.Value == null)
            {
                custom.Remove(entry.Key);
            }
            else
            {
                custom[entry.Key] = entry.Value;
            }
        }

        public override string ToString()
        {
            return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers + " players.";
        }
    }

    /// <summary>The room a client is in, with its players.</summary>
    public class Room : RoomInfo
    {
        internal readonly LoadBalancingClient _client;

        protected internal Room(string roomName, LoadBalancingClient client, Hashtable properties) : base(roomName, null)
        {
            _client = client;
            Players = new Dictionary<int, Player>();
            ApplyProperties(properties);
        }

        /// <summary>Every player of the room, inactive ones included, by actor number.</summary>
        public Dictionary<int, Player> Players { get; private set; }

        public int MasterClientId { get; private set; }

        /// <summary>Number of players, inactive ones included.</summary>
        public override byte PlayerCount
        {
            get { return (byte)Players.Count; }
        }

        public new byte MaxPlayers
        {
            get { return _maxPlayers; }
            set { SetBuiltIn(GamePropertyKey.MaxPlayers, value); }
        }

        public new bool IsOpen
        {
            get { return _isOpen; }
            set { SetBuiltIn(GamePropertyKey.IsOpen, value); }
        }

        public new bool IsVisible
        {
            get { return _isVisible; }
            set { SetBuiltIn(GamePropertyKey.IsVisible, value); }
        }

        public Player GetPlayer(int id)
        {
            Player player;
            Players.TryGetValue(id, out player);
            return player;
        }

        /// <summary>Merges the properties here at once and passes them to the other clients; with expected values, only when they match the room's.</summary>
        public virtual bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
        {
            Hashtable custom = new Hashtable();
            foreach (KeyValuePair<object, object> entry in propertiesToSet)
            {
                if (entry.Key is string)
                {
                    custom[entry.Key] = entry.Value;
                }
            }

            // The webForward argument is ignored in this stub, while Photon sends it with the
            // operation so the server forwards the property change to the app's web hooks.
            return _client.SetRoomProperties(this, custom, expectedValues);
        }

        internal override void ApplyProperties(Hashtable properties)
        {
            base.ApplyProperties(properties);
            if (properties == null)
            {
                return;
            }

            if (properties[GamePropertyKey.MasterClientId] != null)
            {
                MasterClientId = (int)properties[GamePropertyKey.MasterClientId];
            }
        }

        internal void SetMasterClient(int actorNumber)
        {
            MasterClientId = actorNumber;
        }

        private void SetBuiltIn(byte key, object value)
        {
            Hashtable properties = new Hashtable();
            properties[key] = value;
            _client.SetRoomProperties(this, properties, null);
        }
    }

    /// <summary>A player (actor) of a room.</summary>
    public class Player
    {
        internal readonly LoadBalancingClient _client;
        private string _nickName;

        protected internal Player(string nickName, int actorID, bool isLocal, Hashtable actorProperties, LoadBalancingClient client)
        {
            _nickName = nickName;
            ID = actorID;
            IsLocal = isLocal;
            _client = client;
            CustomProperties = new Hashtable();
            ApplyProperties(actorProperties);
        }

        /// <summary>Actor number in the room; -1 for the local player outside a room.</summary>
        public int ID { get; internal set; }

        public bool IsLocal { get; private set; }

        public bool IsInactive { get; internal set; }

        public string UserId { get; internal set; }

        public Hashtable CustomProperties { get; internal set; }

        public Room RoomReference { get; internal set; }

        public string NickName
        {
            get
            {
                return _nickName;
            }

            set
            {
                Hashtable properties = new Hashtable();
                properties[ActorProperties.PlayerName] = value;
                SetProperties(properties, null);
            }
        }

        /// <summary>Old name of NickName.</summary>
        public string Name
        {
            get { return NickName; }
            set { NickName = value; }
        }

        public bool IsMasterClient
        {
            get { return RoomReference != null && RoomReference.MasterClientId == ID; }
        }

        /// <summary>Merges the properties here at once and passes them to the other clients of the room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
        {
            Hashtable custom = new Hashtable();
            foreach (KeyValuePair<object, object> entry in propertiesToSet)
            {
                if (entry.Key is string)
                {
                    custom[entry.Key] = entry.Value;
                }
            }

            // As in Room.SetCustomProperties, webForward is ignored here, while Photon passes it
            // on so the server forwards the change to the web hooks.
            return SetProperties(custom, expectedValues);
        }

        internal void ApplyProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }

            foreach (KeyValuePair<object, object> entry in properties)
            {
                if (entry.Key is string)
                {
                    RoomInfo.MergeCustom(CustomProperties, entry);
                }
                else if (entry.Key is byte)
                {
                    switch ((byte)entry.Key)
                    {
                        case ActorProperties.PlayerName:
                            _nickName = (string)entry.Value;
                            break;
                        case ActorProperties.IsInactive:
                            IsInactive = (bool)entry.Value;
                            break;
                        case ActorProperties.UserId:
                            UserId = (string)entry.Value;
                            break;
                    }
                }
            }
        }

        private bool SetProperties(Hashtable properties, Hashtable expectedValues)
        {
            // The local player's changes go to the server from the moment it is in a room there, even before the join arrives here.
            bool inRoom = RoomReference != null && RoomReference == _client.CurrentRoom;
            if (inRoom || (IsLocal && _client._serverRoom != null))
            {
                return _client.SetPlayerProperties(this, properties, expectedValues);
            }

            ApplyProperties(properties);
            return true;
        }

        public override bool Equals(object p)
        {
            Player other = p as Player;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }

        public override string ToString()
        {
            return "#" + ID.ToString("00") + " '" + NickName + "'" + (IsInactive ? " (inactive)" : string.Empty);
        }
    }
}
