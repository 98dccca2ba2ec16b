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

    /// <summary>Who receives a raised event when no target actors are given.</summary>
    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    /// <summary>Kind of lobby.</summary>
    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2,
        AsyncRandomLobby = 3
    }

    /// <summary>How a random room is picked.</summary>
    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2
    }

    /// <summary>Codes of the server's own events.</summary>
    public static class EventCode
    {
        public const byte GameList = 230;
        public const byte GameListUpdate = 229;
        public const byte QueueState = 228;
        public const byte Match = 227;
        public const byte AppStats = 226;
        public const byte LobbyStats = 224;
        public const byte Join = 255;
        public const byte Leave = 254;
        public const byte PropertiesChanged = 253;
        public const byte SetProperties = 253;
        public const byte ErrorInfo = 251;
    }

    /// <summary>Codes of operations.</summary>
    public static class OperationCode
    {
        public const byte Authenticate = 230;
        public const byte JoinLobby = 229;
        public const byte LeaveLobby = 228;
        public const byte CreateGame = 227;
        public const byte JoinGame = 226;
        public const byte JoinRandomGame = 225;
        public const byte Leave = 254;
        public const byte RaiseEvent = 253;
        public const byte SetProperties = 252;
        public const byte GetProperties = 251;
        public const byte FindFriends = 222;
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
        public const byte Broadcast = 250;
        public const byte PlayerProperties = 249;
        public const byte GameProperties = 248;
        public const byte Cache = 247;
        public const byte ReceiverGroup = 246;
        public const byte CustomEventContent = 245;
        public const byte Data = 245;
        public const byte Code = 244;
        public const byte IsInactive = 233;
        public const byte IsComingBack = 233;
        public const byte UserId = 225;
        public const byte GameList = 222;
        public const byte UriPath = 209;
        public const byte WebRpcParameters = 208;
        public const byte WebRpcReturnCode = 207;
        public const byte WebRpcReturnMessage = 206;
        public const byte MasterClientId = 203;
        public const byte NickName = 202;
    }

    /// <summary>Return codes of failed operations.</summary>
    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = -3;
        public const int InvalidOperation = -2;
        public const int InternalServerError = -1;
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int NoRandomMatchFound = 32760;
        public const int GameDoesNotExist = 32758;
        public const int JoinFailedPeerAlreadyJoined = 32750;
        public const int JoinFailedFoundInactiveJoiner = 32749;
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
        public const byte Removed = 251;
        public const byte PropsListedInLobby = 250;
        public const byte CleanupCacheOnLeave = 249;
        public const byte MasterClientId = 248;
        public const byte ExpectedUsers = 247;
    }

    /// <summary>Byte keys of a player's built-in properties.</summary>
    public static class ActorProperties
    {
        public const byte PlayerName = 255;
        public const byte IsInactive = 254;
        public const byte UserId = 253;
    }
}
