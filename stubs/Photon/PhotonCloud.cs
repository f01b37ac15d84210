// Stand-in for the rest of a Photon game (not PUN API): the in-process cloud's rooms, and simulated remote players for
// tests and the start program. Their actions take effect at once; RemoteRPC and RemoteSerialize wait while
// PhotonNetwork.isMessageQueueRunning is false. What the local client sends to others is recorded here.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonCloud
{
    /// <summary>An RPC the local client sent to other players: to a target group, or to one player (receiver).</summary>
    public class Message
    {
        public int viewID;
        public string method;
        public object[] args;
        public PhotonTargets target;
        public PhotonPlayer receiver;
        public override string ToString() { return method + "(" + string.Join(", ", args.Select(a => "" + a)) + ") view " + viewID + " to " + (receiver != null ? receiver.ToString() : target.ToString()); }
    }

    /// <summary>RPCs sent to others, oldest first.</summary>
    public static readonly List<Message> sentToOthers = new List<Message>();

    /// <summary>The values last written by OnPhotonSerializeView, per view ID.</summary>
    public static readonly Dictionary<int, object[]> serialized = new Dictionary<int, object[]>();

    internal static readonly List<Room> rooms = new List<Room>();

    // PhotonNetwork sets up the frame and reset hooks (and clears this class) when first used: make sure it comes first.
    static PhotonCloud() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PhotonNetwork).TypeHandle); }

    internal static void Clear() { rooms.Clear(); sentToOthers.Clear(); serialized.Clear(); }

    internal static Room FindRoom(string name) { return rooms.FirstOrDefault(r => r.name == name); }

    internal static void RemoveRoom(Room r) { if (rooms.Remove(r)) RoomListChanged(); }

    internal static void RoomListChanged() { if (PhotonNetwork.insideLobby) PhotonNetwork.SendToScene("OnReceivedRoomListUpdate"); }

    internal static void Sent(int viewID, string method, object[] args, PhotonTargets target, PhotonPlayer receiver)
    {
        sentToOthers.Add(new Message { viewID = viewID, method = method, args = args, target = target, receiver = receiver });
    }

    /// <summary>A room made by other players (the first is its master), listed in the lobby with all its properties.</summary>
    public static Room CreateRemoteRoom(string name, Hashtable props, int players)
    {
        var r = new Room(name, props, true, true, 0, null);
        for (int i = 0; i < System.Math.Max(1, players); i++) r.players.Add(new PhotonPlayer(false, r.nextActorId++, name + " player " + (i + 1)));
        r.masterId = 1;
        rooms.Add(r);
        RoomListChanged();
        return r;
    }

    /// <summary>Another player joins the local client's room: OnPhotonPlayerConnected.</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        Room r = CurrentOnlineRoom();
        var p = new PhotonPlayer(false, r.nextActorId++, name);
        r.players.Add(p);
        PhotonNetwork.SendToScene("OnPhotonPlayerConnected", p);
        return p;
    }

    /// <summary>A remote player instantiates a prefab: its views are theirs (not isMine); OnPhotonInstantiate follows.</summary>
    public static GameObject RemoteInstantiate(PhotonPlayer owner, string prefab, Vector3 position, Quaternion rotation, object[] data)
    {
        CurrentOnlineRoom();
        return PhotonNetwork.DoInstantiate(owner, owner.ID, prefab, position, rotation, 0, data);
    }

    /// <summary>An update from the view's owner: the observed component's OnPhotonSerializeView reads these values.</summary>
    public static void RemoteSerialize(int viewID, params object[] values)
    {
        Deliver(() =>
        {
            PhotonView view = PhotonView.Find(viewID);
            if (view == null) { Debug.LogWarning("Received OnSerialization for view ID " + viewID + ". We have no such PhotonView!"); return; }
            PhotonNetwork.Serialize(view, new PhotonStream(false, values), view.owner);
        });
    }

    /// <summary>An RPC from a remote player, run on the view's [RPC] methods with that sender.</summary>
    public static void RemoteRPC(int viewID, string method, PhotonPlayer sender, params object[] args)
    {
        Deliver(() =>
        {
            PhotonView view = PhotonView.Find(viewID);
            if (view == null) { Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewID + " but this PhotonView does not exist!"); return; }
            PhotonNetwork.ExecuteRpc(view, method, args ?? new object[0], sender);
        });
    }

    static void Deliver(System.Action action) { if (PhotonNetwork.isMessageQueueRunning) action(); else PhotonNetwork.Later(action); }

    static Room CurrentOnlineRoom()
    {
        Room r = PhotonNetwork.room;
        if (r == null || PhotonNetwork.offlineMode) throw new System.InvalidOperationException("PhotonCloud: the local client is not in an online room.");
        return r;
    }
}
