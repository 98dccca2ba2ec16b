// Stands in for the Photon LoadBalancing API's enums and code tables (namespace
// ExitGames.Client.Photon.LoadBalancing). Plain stand-in: the numeric codes are Photon's, so code
// that switches on them keeps working.
namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Where a client is in the connect / join / leave flow.</summary>
    public enum ClientState
    {
        Uninitialized,
        PeerCreated,
        Queued,
        Authenticated,
        JoinedLobby,
        DisconnectingFromMasterserver,
        ConnectingToGameserver,
        ConnectedToGameserver,
        Joining,
        Joined,
        Leaving,
        Left,
        DisconnectingFromGameserver,
        ConnectingToMasterserver,
        QueuedComingFromGameserver,
        Disconnecting,
        Disconnected,
        ConnectedToMaster,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        DisconnectingFromNameServer
    }

    /// <summary>Which kind of server a client talks to.</summary>
    public enum ServerConnection
    {
        MasterServer,
        GameServer,
        NameServer
    }

    /// <summary>Why a client was disconnected.</summary>
    public enum DisconnectCause
    {
        None,
        DisconnectByServerUserLimit,
        ExceptionOnConnect,
        DisconnectByServer,
        TimeoutDisconnect,
        Exception,
        InvalidAuthentication,
        MaxCcuReached,
        InvalidRegion,
        OperationNotAllowedInCurrentState,
        CustomAuthenticationFailed
    }

    /// <summary>Kind of custom authentication.</summary>
    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        Steam = 1,
        Facebook = 2,
        Oculus = 3,
        PlayStation = 4,
        Xbox = 5,
        None = byte.MaxValue
    }

    /// <summary>How the server caches a raised event (the stand-in keeps AddToRoomCache and AddToRoomCacheGlobal).</summary>
    public enum EventCaching : byte
    {
        DoNotCache = 0,
        MergeCache = 1,
        ReplaceCache = 2,
        RemoveCache = 3,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6,
        RemoveFromRoomCacheForActorsLeft = 7,
        SliceIncreaseIndex = 10,
        SliceSetIndex = 11,
        SlicePurgeIndex = 12,
        SlicePurgeUpToIndex = 13
    }

    /// <summary>Codes of the server's own events.</summary>
    public static class EventCode
    {
        public const byte Join = 255;
        public const byte Leave = 254;
        public const byte PropertiesChanged = 253;
    }

    /// <summary>Codes of operations.</summary>
    public static class OperationCode
    {
        public const byte JoinLobby = 229;
        public const byte CreateGame = 227;
        public const byte JoinGame = 226;
        public const byte Leave = 254;
        public const byte WebRpc = 219;
    }

    /// <summary>Codes of operation and event parameters.</summary>
    public static class ParameterCode
    {
        public const byte RoomName = 255;
        public const byte ActorNr = 254;
        public const byte TargetActorNr = 253;
        public const byte ActorList = 252;
        public const byte Properties = 251;
        public const byte PlayerProperties = 249;
        public const byte GameProperties = 248;
        public const byte Data = 245;
        public const byte IsInactive = 233;
        public const byte UriPath = 209;
        public const byte WebRpcParameters = 208;
        public const byte WebRpcReturnCode = 207;
        public const byte MasterClientId = 203;
    }

    /// <summary>Return codes of failed operations.</summary>
    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = -3;
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int GameDoesNotExist = 32758;
        public const int JoinFailedPeerAlreadyJoined = 32750;
        public const int JoinFailedWithRejoinerNotFound = 32748;
        public const int ExternalHttpCallFailed = 32744;
    }

    /// <summary>Byte keys of the room's built-in properties.</summary>
    public static class GamePropertyKey
    {
        public const byte MaxPlayers = 255;
        public const byte IsVisible = 254;
        public const byte IsOpen = 253;
        public const byte PlayerCount = 252;
        public const byte MasterClientId = 248;
    }

    /// <summary>Byte keys of a player's built-in properties.</summary>
    public static class ActorProperties
    {
        public const byte PlayerName = 255;
        public const byte IsInactive = 254;
        public const byte UserId = 253;
    }
}
