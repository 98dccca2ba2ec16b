// Stands in for the Photon LoadBalancing API's option and value classes (RoomOptions, TypedLobby,
// RaiseEventOptions, AuthenticationValues, WebRpcResponse). Plain stand-in: they only carry values.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Settings of a room to create.</summary>
    public class RoomOptions
    {
        public RoomOptions()
        {
            IsVisible = true;
            IsOpen = true;
            CleanupCacheOnLeave = true;
            CustomRoomPropertiesForLobby = new string[0];
        }

        public bool IsVisible { get; set; }

        public bool IsOpen { get; set; }

        public byte MaxPlayers { get; set; }

        /// <summary>Accepted, not enforced: a player who leaves to come back keeps the seat.</summary>
        public int PlayerTtl { get; set; }

        /// <summary>Accepted, not enforced: a room lives while it has any player, active or not.</summary>
        public int EmptyRoomTtl { get; set; }

        /// <summary>Accepted, not enforced: cached events stay in the room.</summary>
        public bool CleanupCacheOnLeave { get; set; }

        public Hashtable CustomRoomProperties { get; set; }

        public string[] CustomRoomPropertiesForLobby { get; set; }

        public string[] Plugins { get; set; }

        public bool SuppressRoomEvents { get; set; }

        public bool PublishUserId { get; set; }

        public bool CheckUserOnJoin { get; set; }
    }

    /// <summary>A named lobby.</summary>
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();

        public string Name;

        public LobbyType Type;

        public TypedLobby()
        {
            Name = string.Empty;
        }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        public bool IsDefault
        {
            get { return string.IsNullOrEmpty(Name) && Type == LobbyType.Default; }
        }
    }

    /// <summary>How a raised event is cached and who receives it.</summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public EventCaching CachingOption;

        public byte InterestGroup;

        public int[] TargetActors;

        public ReceiverGroup Receivers;

        public byte SequenceChannel;

        public bool ForwardToWebhook;
    }

    /// <summary>Credentials sent when connecting.</summary>
    public class AuthenticationValues
    {
        public AuthenticationValues()
        {
            AuthType = CustomAuthenticationType.None;
        }

        public AuthenticationValues(string userId) : this()
        {
            UserId = userId;
        }

        public CustomAuthenticationType AuthType { get; set; }

        public string AuthGetParameters { get; set; }

        public object AuthPostData { get; set; }

        public string Token { get; set; }

        public string UserId { get; set; }

        public virtual void AddAuthParameter(string key, string value)
        {
            string separator = string.IsNullOrEmpty(AuthGetParameters) ? string.Empty : "&";
            AuthGetParameters = AuthGetParameters + separator + System.Uri.EscapeDataString(key) + "=" + System.Uri.EscapeDataString(value);
        }

        public override string ToString()
        {
            return "AuthenticationValues UserId: " + UserId + ", GetParameters: " + AuthGetParameters;
        }
    }

    /// <summary>The answer to OpWebRpc, read from its OperationResponse.</summary>
    public class WebRpcResponse
    {
        public WebRpcResponse(OperationResponse response)
        {
            Name = response[ParameterCode.UriPath] as string;
            object code = response[ParameterCode.WebRpcReturnCode];
            ReturnCode = code == null ? -1 : (byte)code;
            Parameters = response[ParameterCode.WebRpcParameters] as Dictionary<string, object>;
            DebugMessage = response[ParameterCode.WebRpcReturnMessage] as string;
        }

        public string Name { get; private set; }

        public int ReturnCode { get; private set; }

        public string DebugMessage { get; private set; }

        public Dictionary<string, object> Parameters { get; private set; }

        public string ToStringFull()
        {
            return Name + "=" + ReturnCode + ": " + DebugMessage;
        }
    }
}
