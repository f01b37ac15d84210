// Stand-in for PUN 1.x's PhotonNetwork: the one local client of an in-process Photon "cloud" (see PhotonCloud). Connection
// and room operations complete on the next frame (in Engine.FrameHooks); offline mode works at once, as PUN's does.
// Callbacks go, as in PUN, to every MonoBehaviour of the active scene objects that has a method of that name.
// RPCs to targets that include the local client run at once (as PUN runs them: All, AllBuffered, MasterClient on the
// master, the local player); the ViaServer targets come back on the next frame, except offline, where they run at once.
// What goes to other players is recorded in PhotonCloud.sentToOthers; OnPhotonSerializeView runs every
// 1/sendRateOnSerialize seconds in an online room, and what it writes is kept in PhotonCloud.serialized.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    static PeerState state;
    static bool offline;
    static Room currentRoom;
    static PhotonPlayer localPlayer;
    static double nextSerializeTime;
    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<int, GameObject> instantiated = new Dictionary<int, GameObject>();
    static readonly Dictionary<int, object[]> instantiationData = new Dictionary<int, object[]>();
    static readonly Dictionary<string, MethodInfo[]> rpcMethods = new Dictionary<string, MethodInfo[]>();

    public static bool autoJoinLobby;
    /// <summary>
    /// This stub only stores sendRate and never reads it. PUN's setter uses it to set how often the
    /// client sends outgoing data.
    /// </summary>
    public static int sendRate, sendRateOnSerialize;
    public static bool isMessageQueueRunning;
    public static bool automaticallySyncScene;
    public static bool autoCleanUpPlayerObjects;

    static PhotonNetwork()
    {
        Engine.FrameHooks += Tick;
        Engine.ResetHooks += ResetAll;
        ResetAll();
    }

    static void ResetAll()
    {
        state = PeerState.Uninitialized;
        offline = false;
        currentRoom = null;
        localPlayer = new PhotonPlayer(true, -1, "");
        nextSerializeTime = 0;
        pending.Clear();
        views.Clear();
        instantiated.Clear();
        instantiationData.Clear();
        autoJoinLobby = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
        isMessageQueueRunning = true;
        automaticallySyncScene = false;
        autoCleanUpPlayerObjects = true;
        ServerAddress = "";
        PhotonCloud.Clear();
    }

    // ---- connection ----

    /// <summary>The server connected to: the cloud, or the address given to Connect (any address connects in-process).</summary>
    public static string ServerAddress { get; private set; }
    public static string gameVersion { get; private set; }

    /// <summary>
    /// This stub reads no server settings: it always connects to a fixed address and port with an
    /// empty app ID. PUN takes these values from its PhotonServerSettings asset.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion) { return Connect("PhotonCloud", 5055, "", gameVersion); }

    /// <summary>
    /// The appID argument is never read here and no server is contacted. In PUN the app ID goes to
    /// the server to identify the application.
    /// </summary>
    public static bool Connect(string serverAddress, int port, string appID, string gameVersion)
    {
        if (state != PeerState.Uninitialized && state != PeerState.Disconnected)
        {
            Debug.LogWarning("Connect() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        if (offline) { Debug.LogWarning("Connect() disabled the offline mode. No longer offline."); offlineMode = false; }
        ServerAddress = serverAddress + ":" + port;
        PhotonNetwork.gameVersion = gameVersion;
        state = PeerState.Connecting;
        Later(() =>
        {
            if (state != PeerState.Connecting) return;
            SendToScene("OnConnectedToPhoton");
            ArriveOnMaster();
        });
        return true;
    }

    // On the master server: into the lobby when autoJoinLobby, else OnConnectedToMaster.
    static void ArriveOnMaster()
    {
        state = PeerState.ConnectedToMaster;
        if (autoJoinLobby) EnterLobby();
        else SendToScene("OnConnectedToMaster");
    }

    static void EnterLobby()
    {
        state = PeerState.JoinedLobby;
        SendToScene("OnJoinedLobby");
        SendToScene("OnReceivedRoomListUpdate");
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offline = false;
            currentRoom = null;
            localPlayer.ID = -1;
            state = PeerState.Disconnected;
            SendToScene("OnDisconnectedFromPhoton");
            return;
        }
        if (state == PeerState.Uninitialized || state == PeerState.Disconnected) return;
        bool wasInLobby = insideLobby;
        pending.Clear();
        state = PeerState.Disconnecting;
        Later(() =>
        {
            bool wasInRoom = currentRoom != null;
            if (wasInRoom) LeaveCloudRoom();
            state = PeerState.Disconnected;
            if (wasInRoom) SendToScene("OnLeftRoom");
            if (wasInLobby) SendToScene("OnLeftLobby");
            SendToScene("OnDisconnectedFromPhoton");
        });
    }

    public static bool connected
    {
        get
        {
            return offline || !(state == PeerState.Uninitialized || state == PeerState.PeerCreated || state == PeerState.Connecting
                || state == PeerState.Disconnecting || state == PeerState.Disconnected);
        }
    }

    public static ConnectionState connectionState
    {
        get
        {
            if (offline) return ConnectionState.Connected;
            switch (state)
            {
                case PeerState.Connecting: return ConnectionState.Connecting;
                case PeerState.Disconnecting: return ConnectionState.Disconnecting;
                case PeerState.Uninitialized: case PeerState.PeerCreated: case PeerState.Disconnected: return ConnectionState.Disconnected;
                default: return ConnectionState.Connected;
            }
        }
    }

    public static PeerState connectionStateDetailed { get { return offline ? (currentRoom != null ? PeerState.Joined : PeerState.ConnectedToMaster) : state; } }

    public static bool insideLobby { get { return !offline && state == PeerState.JoinedLobby; } }

    /// <summary>True: connected at once (OnConnectedToMaster) with rooms that only this client has. False: disconnected.</summary>
    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            pending.Clear();
            offline = value;
            currentRoom = null;
            state = PeerState.Disconnected;
            localPlayer.ID = value ? 1 : -1;
            if (value) SendToScene("OnConnectedToMaster");
        }
    }

    /// <summary>Network time in seconds (the engine's unscaled game time).</summary>
    public static double time { get { return Time.unscaledTime; } }

    // ---- players ----

    public static PhotonPlayer player { get { return localPlayer; } }

    public static string playerName { get { return localPlayer.name; } set { localPlayer.name = value; } }

    public static PhotonPlayer[] playerList { get { return room != null ? currentRoom.players.ToArray() : new[] { localPlayer }; } }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (offline) return localPlayer;
            return room == null ? null : currentRoom.players.FirstOrDefault(p => p.ID == currentRoom.masterId);
        }
    }

    public static bool isMasterClient { get { return offline || (room != null && ReferenceEquals(masterClient, localPlayer)); } }

    // ---- rooms ----

    public static Room room { get { return offline || state == PeerState.Joined ? currentRoom : null; } }
    public static bool inRoom { get { return room != null; } }

    /// <summary>The visible rooms of the in-process cloud (closed ones too, as PUN's lobby lists them), as they are now.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (offline || !connected) return new RoomInfo[0];
        return PhotonCloud.rooms.Where(r => r.visible).Select(r => new RoomInfo(r)).ToArray();
    }

    /// <summary>
    /// This sums the player counts of the in-process rooms. PUN takes this number from the
    /// statistics the server reports.
    /// </summary>
    public static int countOfPlayersInRooms { get { return PhotonCloud.rooms.Sum(r => r.playerCount); } }
    /// <summary>
    /// This counts only the local client: 1 while connected online and outside a room, otherwise 0.
    /// PUN reports the server's count of all clients on the master server.
    /// </summary>
    public static int countOfPlayersOnMaster { get { return connected && !offline && currentRoom == null ? 1 : 0; } }
    public static int countOfPlayers { get { return countOfPlayersInRooms + countOfPlayersOnMaster; } }

    /// <summary>Creates and joins a room (OnCreatedRoom, OnJoinedRoom); a null name gets a GUID; a taken name fails.</summary>
    public static bool CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
    {
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        Func<Room> make = () => new Room(name, customRoomProperties, isVisible, isOpen, maxPlayers, propsToListInLobby);
        if (offline)
        {
            if (currentRoom != null) { Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterOfflineRoom(make(), true);
            return true;
        }
        if (!ReadyForRoomOperation("CreateRoom")) return false;
        PeerState before = state;
        state = PeerState.Joining;
        Later(() =>
        {
            if (state != PeerState.Joining) return;
            if (PhotonCloud.FindRoom(name) != null)
            {
                state = before;
                SendToScene("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            Room r = make();
            PhotonCloud.rooms.Add(r);
            EnterCloudRoom(r, true);
        });
        return true;
    }

    /// <summary>Joins a room by name (OnJoinedRoom); a missing, closed or full room fails (OnPhotonJoinRoomFailed).</summary>
    public static bool JoinRoom(string roomName)
    {
        if (offline)
        {
            if (currentRoom != null) { Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterOfflineRoom(new Room(roomName, null, true, true, 0, null), false);
            return true;
        }
        if (!ReadyForRoomOperation("JoinRoom")) return false;
        PeerState before = state;
        state = PeerState.Joining;
        Later(() =>
        {
            if (state != PeerState.Joining) return;
            Room r = PhotonCloud.FindRoom(roomName);
            if (r == null || !r.open || r.IsFull)
            {
                state = before;
                string why = r == null ? "Game does not exist" : r.open ? "Game full" : "Game closed";
                SendToScene("OnPhotonJoinRoomFailed", new object[] { (short)(r == null ? 32758 : 32765), why });
                return;
            }
            EnterCloudRoom(r, false);
        });
        return true;
    }

    /// <summary>Leaves the room (OnLeftRoom), destroying the networked objects, then goes back to the lobby or master.</summary>
    public static bool LeaveRoom()
    {
        if (offline)
        {
            if (currentRoom == null) return false;
            currentRoom = null;
            SendToScene("OnLeftRoom");
            return true;
        }
        if (state != PeerState.Joined) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one."); return false; }
        state = PeerState.Leaving;
        Later(() =>
        {
            if (state != PeerState.Leaving) return;
            LeaveCloudRoom();
            state = PeerState.ConnectingToMasterserver;
            SendToScene("OnLeftRoom");
            Later(() => { if (state == PeerState.ConnectingToMasterserver) ArriveOnMaster(); });
        });
        return true;
    }

    static bool ReadyForRoomOperation(string operation)
    {
        if (state == PeerState.ConnectedToMaster || state == PeerState.JoinedLobby) return true;
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static void EnterOfflineRoom(Room r, bool created)
    {
        r.offline = true;
        localPlayer.ID = 1;
        r.players.Add(localPlayer);
        r.masterId = 1;
        r.nextActorId = 2;
        currentRoom = r;
        if (created) SendToScene("OnCreatedRoom");
        SendToScene("OnJoinedRoom");
    }

    static void EnterCloudRoom(Room r, bool created)
    {
        localPlayer.ID = r.nextActorId++;
        r.players.Add(localPlayer);
        if (r.masterId == 0 || !r.players.Any(p => p.ID == r.masterId)) r.masterId = localPlayer.ID;
        currentRoom = r;
        state = PeerState.Joined;
        if (created) SendToScene("OnCreatedRoom");
        else if (automaticallySyncScene && r.customProperties["curScn"] != null && "" + r.customProperties["curScn"] != Application.loadedLevelName)
            Application.LoadLevel("" + r.customProperties["curScn"]);
        SendToScene("OnJoinedRoom");
    }

    // The local player leaves its cloud room: the networked objects go, the master passes on, an empty room closes.
    static void LeaveCloudRoom()
    {
        Room r = currentRoom;
        if (autoCleanUpPlayerObjects) foreach (int id in instantiated.Keys.ToArray()) DestroyLocal(id);
        r.players.Remove(localPlayer);
        currentRoom = null;
        localPlayer.ID = -1;
        if (r.players.Count == 0) PhotonCloud.RemoveRoom(r);
        else if (!r.players.Any(p => p.ID == r.masterId)) r.masterId = r.players.Min(p => p.ID);
    }

    // ---- scenes ----

    public static void LoadLevel(int levelNumber)
    {
        if (automaticallySyncScene && isMasterClient && room != null) room.SetCustomProperties(new Hashtable { { "curScn", levelNumber.ToString() } });
        Application.LoadLevel(levelNumber);
    }

    // ---- networked objects ----

    /// <summary>Instantiates a Resources prefab with PhotonViews, owned by the local player; OnPhotonInstantiate follows.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (room == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed); return null; }
        // Nothing is sent to other players for an instantiation, not even into
        // PhotonCloud.sentToOthers. PUN sends an instantiation event to the room so that every
        // client creates the object.
        return DoInstantiate(localPlayer, localPlayer.ID, prefabName, position, rotation, group, data);
    }

    /// <summary>Instantiates a prefab that belongs to the room (scene view IDs, isMine on the master); master client only.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (room == null) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room."); return null; }
        if (!isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room."); return null; }
        return DoInstantiate(localPlayer, 0, prefabName, position, rotation, group, data);
    }

    internal static GameObject DoInstantiate(PhotonPlayer sender, int ownerActor, string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        var prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
        PhotonView[] templateViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (templateViews.Length == 0) { Debug.LogError("PhotonNetwork error: Could not Instantiate the prefab [" + prefabName + "]. Please verify it has a PhotonView component."); return null; }
        int[] ids = AllocateViewIds(ownerActor, templateViews.Length);
        // Like PUN, the prefab carries the view IDs while it is copied, so that Awake already sees them.
        var saved = templateViews.Select(v => new[] { v.viewID, v.instantiationId, v.group }).ToArray();
        for (int i = 0; i < templateViews.Length; i++) templateViews[i].SetIdentity(ids[i], ids[0], group);
        instantiationData[ids[0]] = data;
        GameObject go;
        try { go = (GameObject)Object.Instantiate(prefab, position, rotation); }
        finally { for (int i = 0; i < templateViews.Length; i++) templateViews[i].SetIdentity(saved[i][0], saved[i][1], saved[i][2]); }
        foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) RegisterView(v);
        instantiated[ids[0]] = go;
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(sender, time, go.GetComponent<PhotonView>()), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    static int[] AllocateViewIds(int ownerActor, int count)
    {
        var ids = new List<int>();
        for (int n = 1; n < PhotonView.MaxViewIds && ids.Count < count; n++)
        {
            int id = ownerActor * PhotonView.MaxViewIds + n;
            if (FindView(id) == null) ids.Add(id);
        }
        if (ids.Count < count) throw new InvalidOperationException("No free view IDs for actor " + ownerActor);
        return ids.ToArray();
    }

    internal static object[] InstantiationData(int instantiationId)
    {
        return instantiationId != 0 && instantiationData.TryGetValue(instantiationId, out object[] d) ? d : null;
    }

    /// <summary>Removes a networked object (yours, or any on the master client) here and for the others.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
        if (room != null && !view.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view);
            return;
        }
        // Only the local copy is removed; nothing is sent or recorded for the other players. PUN
        // raises a destroy event for them as well.
        if (view.instantiationId != 0 && instantiated.ContainsKey(view.instantiationId)) DestroyLocal(view.instantiationId);
        else
        {
            foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true)) UnregisterView(v);
            Object.Destroy(targetGo);
        }
    }

    internal static void DestroyLocal(int instantiationId)
    {
        if (!instantiated.TryGetValue(instantiationId, out GameObject go)) return;
        instantiated.Remove(instantiationId);
        instantiationData.Remove(instantiationId);
        if (go == null) return;
        foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) UnregisterView(v);
        Object.Destroy(go);
    }

    internal static void RegisterView(PhotonView v) { if (v.viewID != 0) views[v.viewID] = v; }

    internal static void UnregisterView(PhotonView v)
    {
        if (views.TryGetValue(v.viewID, out PhotonView known) && ReferenceEquals(known, v)) views.Remove(v.viewID);
    }

    internal static PhotonView FindView(int viewID)
    {
        return views.TryGetValue(viewID, out PhotonView v) && !v.destroyed && !v.gameObject.destroyed ? v : null;
    }

    // ---- RPCs ----

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
    {
        object[] args = parameters ?? new object[0];
        if (view.viewID == 0) { Debug.LogError("Illegal view ID: 0 method: " + methodName + " GO:" + view.gameObject.name); return; }
        if (room == null) { Debug.LogWarning("RPC method '" + methodName + "' not sent. Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed); return; }
        if (targetPlayer != null)
        {
            if (targetPlayer.isLocal) ExecuteRpc(view, methodName, args, localPlayer);
            else if (!offline) PhotonCloud.Sent(view.viewID, methodName, args, target, targetPlayer);
            return;
        }
        bool toSelf = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered && (target != PhotonTargets.MasterClient || isMasterClient);
        bool viaServer = target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
        // The message is only recorded, with no buffering, so a buffered RPC never reaches players
        // who join later. PUN's server keeps buffered RPCs for later joiners.
        if (!offline && !(target == PhotonTargets.MasterClient && isMasterClient))
            PhotonCloud.Sent(view.viewID, methodName, args, target, target == PhotonTargets.MasterClient ? masterClient : null);
        if (!toSelf) return;
        if (viaServer && !offline) Later(() => { if (FindView(view.viewID) == view) ExecuteRpc(view, methodName, args, localPlayer); });
        else ExecuteRpc(view, methodName, args, localPlayer);
    }

    /// <summary>Calls the [RPC] methods of that name on the view's MonoBehaviours; a last PhotonMessageInfo parameter gets the info.</summary>
    internal static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        var info = new PhotonMessageInfo(sender, time, view);
        bool found = false;
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(mb.GetType(), methodName))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] call = ps.Length == args.Length ? args
                    : ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? args.Concat(new object[] { info }).ToArray()
                    : null;
                if (call == null || !ArgsFit(ps, call)) continue;
                found = true;
                try { m.Invoke(mb, call); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [RPC] property that takes "
                + args.Length + " argument(s): " + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
    }

    static bool ArgsFit(ParameterInfo[] ps, object[] args)
    {
        for (int i = 0; i < ps.Length; i++)
        {
            Type t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    static MethodInfo[] RpcMethods(Type type, string name)
    {
        string key = type.FullName + "::" + name;
        if (rpcMethods.TryGetValue(key, out MethodInfo[] found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name && m.IsDefined(typeof(RPC), true)));
        return rpcMethods[key] = list.ToArray();
    }

    // ---- the frame ----

    /// <summary>Runs an action at the next frame's network dispatch.</summary>
    internal static void Later(Action action) { pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action)); }

    static void Tick()
    {
        if (isMessageQueueRunning)
        {
            foreach (var p in pending.Where(p => p.Key < Time.frameCount).ToArray())
            {
                if (!pending.Remove(p)) continue;
                try { p.Value(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
        if (room == null || offline || time < nextSerializeTime) return;
        nextSerializeTime = time + 1.0 / Math.Max(1, sendRateOnSerialize);
        foreach (PhotonView v in views.Values.ToArray())
        {
            if (FindView(v.viewID) != v || !v.isMine || v.synchronization == ViewSynchronization.Off || !v.gameObject.activeInHierarchy) continue;
            var stream = new PhotonStream(true, null);
            if (Serialize(v, stream, localPlayer) && stream.Count > 0) PhotonCloud.serialized[v.viewID] = stream.ToArray();
        }
    }

    /// <summary>Calls OnPhotonSerializeView(stream, info) of the view's observed component, if it has one.</summary>
    internal static bool Serialize(PhotonView view, PhotonStream stream, PhotonPlayer sender)
    {
        if (view.observed == null) return false;
        MethodInfo m = Engine.FindMethod(view.observed.GetType(), "OnPhotonSerializeView");
        // An observed component without this method, such as a Transform or Rigidbody, is not
        // written at all. PUN serializes those components itself.
        if (m == null || m.GetParameters().Length != 2) return false;
        try { m.Invoke(view.observed, new object[] { stream, new PhotonMessageInfo(sender, time, view) }); }
        catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        return true;
    }

    /// <summary>Sends a PUN callback to every MonoBehaviour of the active scene objects that has a method of that name.</summary>
    internal static void SendToScene(string methodName, object arg = null)
    {
        foreach (MonoBehaviour mb in Object.FindObjectsOfType(typeof(MonoBehaviour)).Cast<MonoBehaviour>())
            if (!mb.destroyed) Engine.CallMessage(mb, methodName, arg);
    }
}
