// Stands in for the Photon LoadBalancing API's LoadBalancingPeer. Plain stand-in: operations are
// handed to the owning client, which talks to the in-process server.
namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>The peer of a LoadBalancingClient; raises events in the current room.</summary>
    public class LoadBalancingPeer : PhotonPeer
    {
        public LoadBalancingPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType) : base(listener, protocolType)
        {
        }

        /// <summary>Sends the event to the room's other clients (or the target actors); false when not in a room.</summary>
        public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            LoadBalancingClient client = Listener as LoadBalancingClient;
            return client != null && LocalPhotonServer.RaiseEvent(client, eventCode, customEventContent, raiseEventOptions ?? RaiseEventOptions.Default);
        }
    }
}
