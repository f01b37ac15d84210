// Stand-in for PUN 1.x's PhotonPlayer: a player (actor) in a room, the local one or another.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    string nameField;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        this.isLocal = isLocal;
        ID = actorID;
        nameField = name ?? "";
    }

    /// <summary>The actor number in the room; -1 for the local player outside a room (1 in offline mode).</summary>
    public int ID { get; internal set; }
    public readonly bool isLocal;
    public Hashtable customProperties { get; internal set; } = new Hashtable();

    public string name
    {
        get { return nameField; }
        set
        {
            if (!isLocal) { UnityEngine.Debug.LogError("Error: Cannot change the name of a remote player!"); return; }
            nameField = value ?? "";
        }
    }

    public bool isMasterClient { get { return ReferenceEquals(PhotonNetwork.masterClient, this); } }

    /// <summary>Merges the properties (a null value removes the key) and tells the scene OnPhotonPlayerPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (var kv in propertiesToSet)
        {
            if (kv.Value == null) customProperties.Remove(kv.Key);
            else customProperties[kv.Key] = kv.Value;
        }
        PhotonNetwork.SendToScene("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
    }

    /// <summary>The player with this actor number in the current room, or null.</summary>
    public static PhotonPlayer Find(int ID)
    {
        foreach (PhotonPlayer p in PhotonNetwork.playerList) if (p.ID == ID) return p;
        return null;
    }

    public override string ToString()
    {
        return string.Format("#{0:00} '{1}'{2}", ID, name, isMasterClient ? " (master)" : "");
    }
}
