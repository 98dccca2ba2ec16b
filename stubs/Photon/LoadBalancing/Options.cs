// Stands in for the Photon LoadBalancing API's option and value classes (RoomOptions, TypedLobby,
// RaiseEventOptions, AuthenticationValues). Plain stand-in: they only carry values.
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
    }

    /// <summary>A lobby: the stand-in has only the default one.</summary>
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    /// <summary>How a raised event is cached, and the actors it goes to (else all the others).</summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public EventCaching CachingOption;

        public int[] TargetActors;
    }

    /// <summary>Credentials sent when connecting.</summary>
    public class AuthenticationValues
    {
        public AuthenticationValues()
        {
            AuthType = CustomAuthenticationType.None;
        }

        public CustomAuthenticationType AuthType { get; set; }

        public string AuthGetParameters { get; set; }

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
}
