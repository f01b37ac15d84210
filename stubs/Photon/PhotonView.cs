// Stand-in for PUN 1.x's PhotonView (a networked object's identity, owner, RPCs and observed component), PhotonStream
// (the values one OnPhotonSerializeView writes or reads) and PhotonMessageInfo (who sent an RPC or update, and when).
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    /// <summary>View IDs are owner actor number * 1000 + n; IDs below 1000 belong to the scene (the master client).</summary>
    public const int MaxViewIds = 1000;

    [SerializeField] int viewIdField;
    public int ownerId;
    public int group;
    public int prefix = -1;
    public int instantiationId;
    public Component observed;
    public ViewSynchronization synchronization = ViewSynchronization.UnreliableOnChange;
    object[] instantiationDataField;

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonNetwork.UnregisterView(this);
            viewIdField = value;
            ownerId = value / MaxViewIds;
            if (gameObject != null && gameObject.inScene) PhotonNetwork.RegisterView(this);
        }
    }

    internal void SetIdentity(int id, int instId, int viewGroup)
    {
        viewIdField = id;
        ownerId = id / MaxViewIds;
        instantiationId = instId;
        group = viewGroup;
    }

    public bool isSceneView { get { return viewIdField > 0 && viewIdField < MaxViewIds; } }

    /// <summary>The player who created the object; null for scene objects (which have no owner).</summary>
    public PhotonPlayer owner { get { return ownerId == 0 ? null : PhotonPlayer.Find(ownerId); } }

    /// <summary>True when the local player owns the view, for scene views on the master client, and in offline mode.</summary>
    public bool isMine
    {
        get
        {
            return PhotonNetwork.offlineMode || ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient);
        }
    }

    /// <summary>The data given to PhotonNetwork.Instantiate; shared by all views of one instantiated object.</summary>
    public object[] instantiationData
    {
        get { return instantiationDataField ?? PhotonNetwork.InstantiationData(instantiationId); }
        set { instantiationDataField = value; }
    }

    void Awake() { if (viewIdField != 0) PhotonNetwork.RegisterView(this); }
    void OnDestroy() { PhotonNetwork.UnregisterView(this); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }

    public static PhotonView Find(int viewID) { return PhotonNetwork.FindView(viewID); }

    public override string ToString()
    {
        return string.Format("View ({0}){1} on {2}{3}", prefix, viewID, gameObject != null ? gameObject.name : "GO==null",
            isSceneView ? " (scene)" : "");
    }
}

public class PhotonStream
{
    readonly List<object> data;
    readonly bool write;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }
    public int Count { get { return data.Count; } }

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to this stream as it's not writing. Check isWriting."); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream for OnPhotonSerializeView as it's writing. Check isWriting."); return null; }
        if (readIndex >= data.Count) { Debug.LogError("Error: PhotonStream.ReceiveNext read past the " + data.Count + " values sent."); return null; }
        return data[readIndex++];
    }

    public object[] ToArray() { return data.ToArray(); }
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
    public PhotonView photonView;
    readonly double time;

    public PhotonMessageInfo() { time = PhotonNetwork.time; }

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        time = timestamp;
        photonView = view;
    }

    /// <summary>When the message was sent, in PhotonNetwork.time seconds.</summary>
    public double timestamp { get { return time; } }

    public override string ToString() { return string.Format("[PhotonMessageInfo: player='{0}' timestamp={1}]", sender, timestamp); }
}
