// Stand-in for PUN 1.x's small types: PhotonTargets, ConnectionState, PeerState, ViewSynchronization, Photon.MonoBehaviour,
// and Unity 4's [RPC] attribute (UnityEngine.RPC), which marks the methods a PhotonView may call.
namespace UnityEngine
{
    /// <summary>Unity 4's RPC attribute: PUN calls only methods marked with it.</summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class RPC : System.Attribute { }
}

namespace Photon
{
    /// <summary>PUN's MonoBehaviour.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}

/// <summary>Who an RPC goes to. Buffered ones would also reach later joiners; ViaServer ones come back to the sender too.</summary>
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }

/// <summary>The detailed client state (PhotonNetwork.connectionStateDetailed).</summary>
public enum PeerState
{
    Uninitialized, PeerCreated, Connecting, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby,
    Joining, Joined, Leaving, Disconnecting, Disconnected
}

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
