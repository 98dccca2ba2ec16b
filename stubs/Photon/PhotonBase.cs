// Stands in for the Photon client library's base types (namespace ExitGames.Client.Photon):
// Hashtable, PhotonPeer, EventData, OperationResponse, StatusCode and friends. Plain stand-in: no
// network; messages come from the in-process server in LoadBalancing/LocalPhotonServer.cs.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }

            set
            {
                base[key] = value;
            }
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", this.Select(e => e.Key + "=" + e.Value).ToArray()) + "}";
        }
    }

    /// <summary>Transport protocol of a peer.</summary>
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1,
        WebSocket = 4,
        WebSocketSecure = 5
    }

    /// <summary>Level of a debug message.</summary>
    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }

    /// <summary>Connection status reported to OnStatusChanged.</summary>
    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        Exception = 1026,
        ExceptionOnConnect = 1023,
        SecurityExceptionOnConnect = 1022,
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041,
        DisconnectByServerUserLimit = 1042,
        DisconnectByServerLogic = 1043,
        EncryptionEstablished = 1048,
        EncryptionFailedToEstablish = 1049
    }

    /// <summary>Receiver of a peer's callbacks.</summary>
    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);
    }

    /// <summary>A connection to a Photon server.</summary>
    public class PhotonPeer
    {
        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            Listener = listener;
        }

        public IPhotonPeerListener Listener { get; private set; }

        /// <summary>The stand-in has no background thread: nothing to stop.</summary>
        public void StopThread()
        {
        }
    }

    /// <summary>An event sent by the server or another client.</summary>
    public class EventData
    {
        public EventData()
        {
            Parameters = new Dictionary<byte, object>();
        }

        public byte Code { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }

        public object this[byte key]
        {
            get
            {
                object value;
                Parameters.TryGetValue(key, out value);
                return value;
            }

            set
            {
                Parameters[key] = value;
            }
        }

        /// <summary>The content of a raised event (parameter 245).</summary>
        public object CustomData
        {
            get { return this[245]; }
        }

        public override string ToString()
        {
            return "Event " + Code + ": " + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value).ToArray());
        }
    }

    /// <summary>The server's answer to an operation.</summary>
    public class OperationResponse
    {
        public OperationResponse()
        {
            Parameters = new Dictionary<byte, object>();
        }

        public byte OperationCode { get; set; }

        public short ReturnCode { get; set; }

        public string DebugMessage { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }

        public object this[byte parameterCode]
        {
            get
            {
                object value;
                Parameters.TryGetValue(parameterCode, out value);
                return value;
            }

            set
            {
                Parameters[parameterCode] = value;
            }
        }

        public override string ToString()
        {
            return "OperationResponse " + OperationCode + ": ReturnCode: " + ReturnCode + (DebugMessage == null ? string.Empty : " (" + DebugMessage + ")");
        }
    }
}
