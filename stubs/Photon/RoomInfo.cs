// Stand-in for PUN 1.x's RoomInfo (a room as the lobby lists it) and Room (the room the client is in, and the in-process
// cloud's record of every room).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
    protected string nameField;
    protected int maxPlayersField;
    protected bool openField = true, visibleField = true;
    protected Hashtable customPropertiesField = new Hashtable();
    int listedPlayerCount;

    public RoomInfo(string roomName, Hashtable properties)
    {
        nameField = roomName;
        if (properties != null) foreach (var kv in properties) customPropertiesField[kv.Key] = kv.Value;
    }

    /// <summary>A lobby list entry: a copy of the room as it is now, with the properties listed in the lobby.</summary>
    internal RoomInfo(Room room) : this(room.name, null)
    {
        maxPlayersField = room.maxPlayers;
        openField = room.open;
        visibleField = room.visible;
        listedPlayerCount = room.playerCount;
        foreach (var kv in room.customProperties)
            if (room.propertiesListedInLobby == null || System.Array.IndexOf(room.propertiesListedInLobby, kv.Key as string) >= 0)
                customPropertiesField[kv.Key] = kv.Value;
    }

    public string name { get { return nameField; } }
    public virtual int playerCount { get { return listedPlayerCount; } }
    /// <summary>0 means no limit.</summary>
    public int maxPlayers { get { return maxPlayersField; } }
    public bool open { get { return openField; } }
    public bool visible { get { return visibleField; } }
    public Hashtable customProperties { get { return customPropertiesField; } }

    public override string ToString()
    {
        return string.Format("Room: '{0}' visible: {1} open: {2} max: {3} count: {4} customProps: {5}",
            name, visible, open, maxPlayers, playerCount, customProperties);
    }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId, nextActorId = 1;
    internal bool offline;

    internal Room(string roomName, Hashtable properties, bool isVisible, bool isOpen, int maxPlayers, string[] propsToListInLobby)
        : base(roomName, properties)
    {
        visibleField = isVisible;
        openField = isOpen;
        maxPlayersField = maxPlayers;
        propertiesListedInLobby = propsToListInLobby;
    }

    public new string name { get { return nameField; } set { nameField = value; Changed(); } }
    public new bool open { get { return openField; } set { openField = value; Changed(); } }
    public new bool visible { get { return visibleField; } set { visibleField = value; Changed(); } }
    public new int maxPlayers { get { return maxPlayersField; } set { maxPlayersField = value; Changed(); } }
    public override int playerCount { get { return players.Count; } }

    /// <summary>The property keys the lobby shows. Null shows them all (PUN would show none; the stand-in is lenient).</summary>
    public string[] propertiesListedInLobby { get; private set; }

    internal bool IsFull { get { return maxPlayersField > 0 && players.Count >= maxPlayersField; } }

    /// <summary>Merges the properties (a null value removes the key) and tells the scene OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (var kv in propertiesToSet)
        {
            if (kv.Value == null) customPropertiesField.Remove(kv.Key);
            else customPropertiesField[kv.Key] = kv.Value;
        }
        if (ReferenceEquals(PhotonNetwork.room, this)) PhotonNetwork.SendToScene("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
        else Changed();
    }

    // A change seen from the lobby: a client in the lobby gets a new room list.
    void Changed() { if (!offline && PhotonCloud.rooms.Contains(this)) PhotonCloud.RoomListChanged(); }
}
