using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MiniJSON;

/// <summary>
/// The game's wrapper around Photon: the network system and server, the player name, the room list, creating and
/// joining ship rooms with their scenario properties, network instantiation and RPCs through the scene PhotonView.
/// </summary>
public class dalvevikNetworkController : MonoBehaviour
{
	public enum NetworkSystem { Offline, Internet, LAN, PUNCHERRY }
	public enum NetworkLevels { AI, Player }
	public enum NetworkTarget { All, Others, MasterClient }
	public enum StatusCode { OK, Connecting, Error }

	public static string[] serverArray = { "app-us.exitgamescloud.com", "app-eu.exitgamescloud.com", "app-asia.exitgamescloud.com", "app-jp.exitgamescloud.com" };
	public static string[] serverArrayNames = { "US", "EU", "Asia", "Japan" };
	static readonly string[] lobbyProperties = { "gameType", "teamList", "customJSON", "customJSONSize" };

	public string appID = "YOUR_PHOTON_APP_ID";
	public int photonPort = 5055;
	public NetworkSystem networkSystem = NetworkSystem.Internet;
	public int currentServer;
	public string lanServer = string.Empty;
	public StatusCode statusCode = StatusCode.OK;
	public string statusString = string.Empty;
	public RoomInfo[] roomList = new RoomInfo[0];

	private string scenarioID = string.Empty;
	private string scenarioJSON = string.Empty;
	private string scenarioTeam = string.Empty;
	private bool reconnect;
	private bool createdRoom;
	private string bannerText = string.Empty;
	private float bannerUntil;
	private bool newRoom;
	private bool warping;
	public static int menuLevel = 0, gameLevel = 1;
	static readonly string[] crewSeats = { "captain", "helm", "tactical", "engineering", "science" };

	public static dalvevikNetworkController GetSceneNetworkController()
	{
		GameObject go = dalvevikSceneController.GetSceneControllerGameObject();
		if (go == null) return null;
		return go.GetComponent<dalvevikNetworkController>();
	}

	void Start()
	{
		lanServer = PlayerPrefs.GetString("lanServer", string.Empty);
		currentServer = PlayerPrefs.GetInt("currentServer", 0);
		if (GetPlayerName() == string.Empty) SetPlayerName(RandomizeName());
		SetNetworkSystem((NetworkSystem)PlayerPrefs.GetInt("networkSystem", (int)networkSystem));
	}

	public static bool IsConnected()
	{
		return PhotonNetwork.connected;
	}

	// Outside a room this client is alone, so it runs its own objects.
	public static bool IsMaster()
	{
		return PhotonNetwork.isMasterClient || PhotonNetwork.room == null;
	}

	public static string GetPlayerName()
	{
		return PhotonNetwork.playerName;
	}

	public static PhotonPlayer[] GetPlayerList()
	{
		return PhotonNetwork.playerList;
	}

	public void SetPlayerName(string name)
	{
		PhotonNetwork.playerName = name;
	}

	public string RandomizeName()
	{
		return "Player" + Random.Range(1000, 10000);
	}

	public int PlayersOnCurrentServerCount()
	{
		return PhotonNetwork.countOfPlayers;
	}

	public bool InRoom()
	{
		return PhotonNetwork.room != null;
	}

	// ---- network system and server ----

	public void SetNetworkSystem(NetworkSystem system)
	{
		networkSystem = system;
		PlayerPrefs.SetInt("networkSystem", (int)system);
		Connect();
	}

	public void SetCurrentServer(int index)
	{
		if (index < 0 || index >= serverArray.Length) return;
		currentServer = index;
		PlayerPrefs.SetInt("currentServer", index);
		if (networkSystem == NetworkSystem.Internet) Connect();
	}

	// Leaves the current connection first; OnDisconnectedFromPhoton comes back here.
	private void Connect()
	{
		roomList = new RoomInfo[0];
		if (PhotonNetwork.offlineMode) PhotonNetwork.offlineMode = false;
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			reconnect = true;
			PhotonNetwork.Disconnect();
			return;
		}
		reconnect = false;
		SetStatus(StatusCode.Connecting, "Connecting...");
		if (networkSystem == NetworkSystem.Offline)
		{
			PhotonNetwork.offlineMode = true;
		}
		else if (networkSystem == NetworkSystem.LAN)
		{
			if (lanServer.Trim() == string.Empty) SetStatus(StatusCode.Error, "No LAN server address");
			else PhotonNetwork.Connect(lanServer.Trim(), photonPort, appID, dalvevikVersion.thisVersion);
		}
		else if (networkSystem == NetworkSystem.PUNCHERRY)
		{
			PhotonNetwork.ConnectUsingSettings(dalvevikVersion.thisVersion);
		}
		else
		{
			PhotonNetwork.Connect(serverArray[Mathf.Clamp(currentServer, 0, serverArray.Length - 1)], photonPort, appID, dalvevikVersion.thisVersion);
		}
	}

	private void SetStatus(StatusCode code, string text)
	{
		statusCode = code;
		statusString = text;
	}

	void OnConnectedToMaster()
	{
		SetStatus(StatusCode.OK, networkSystem == NetworkSystem.Offline ? "Offline" : "Connected");
	}

	void OnJoinedLobby()
	{
		SetStatus(StatusCode.OK, "Connected");
	}

	void OnReceivedRoomListUpdate()
	{
		roomList = PhotonNetwork.GetRoomList();
		if (warping) Warp();
	}

	void OnFailedToConnectToPhoton(object cause)
	{
		SetStatus(StatusCode.Error, "Could not connect: " + cause);
	}

	void OnDisconnectedFromPhoton()
	{
		if (reconnect) Connect();
		else if (networkSystem != NetworkSystem.Offline) SetStatus(StatusCode.Error, "Disconnected");
	}

	void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		SetStatus(StatusCode.Error, "Could not create the ship: " + codeAndMsg[1]);
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		SetStatus(StatusCode.Error, "Could not join the ship: " + codeAndMsg[1]);
	}

	// ---- rooms ----

	/// <summary>Stores the scenario of the room about to be created or joined (custom JSON empty for built-ins).</summary>
	public void SetScenarioDetails(string id, string scenarioJson, string teamName)
	{
		scenarioID = id;
		scenarioJSON = scenarioJson;
		scenarioTeam = teamName;
	}

	public void CreateRoom(string roomName)
	{
		PhotonNetwork.CreateRoom(roomName, true, true, 0, ScenarioProperties(string.Empty), lobbyProperties);
	}

	public void JoinRoom(string roomName)
	{
		PhotonNetwork.JoinRoom(roomName);
	}

	public dalvevikTeam FindTeam(string teamName)
	{
		return dalvevikTeam.FindTeam(dalvevikNetworkProperties.GetSceneNetworkProperties(), teamName);
	}

	// gameType, the team list with this player's ship added, and the custom scenario as LZF-compressed UTF-16 bytes.
	private Hashtable ScenarioProperties(string teamList)
	{
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		Hashtable props = new Hashtable();
		props["gameType"] = scenarioID != string.Empty ? scenarioID : global.Get("gameType");
		string teamName = scenarioTeam != string.Empty ? scenarioTeam : global.Get("teamName");
		List<dalvevikTeam> teams = new List<dalvevikTeam>(dalvevikTeam.FromTeamList(teamList));
		if (teamName != string.Empty && dalvevikTeam.FindTeam(teamList, teamName) == null)
		{
			dalvevikTeam team = new dalvevikTeam();
			team.teamName = teamName;
			team.shipType = global.Get("shipType");
			team.captain = GetPlayerName();
			team.deviceid = global.Get("desireddeviceid");
			team.hashedPassword = global.Get("hashedPassword");
			teams.Add(team);
		}
		props["teamList"] = dalvevikTeam.ToTeamList(teams.ToArray());
		if (scenarioJSON != string.Empty)
		{
			byte[] raw = dalvevikGlobalVariables.GetBytes(scenarioJSON);
			props["customJSON"] = dalvevikGlobalVariables.CompressBytes(raw);
			props["customJSONSize"] = raw.Length;
		}
		return props;
	}

	void OnCreatedRoom()
	{
		createdRoom = true;
	}

	// Offline the properties live in dalvevikNetworkProperties; a joined room gets this player's ship in its team list.
	void OnJoinedRoom()
	{
		SetStatus(StatusCode.OK, "Joined " + PhotonNetwork.room.name);
		dalvevikNetworkProperties netProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		netProp.CheckInitialized();
		if (networkSystem == NetworkSystem.Offline)
		{
			Hashtable props = ScenarioProperties(string.Empty);
			netProp.InitOfflineProperties();
			netProp.SetRoomProperty("gameType", (string)props["gameType"]);
			netProp.SetRoomProperty("teamList", (string)props["teamList"]);
		}
		else if (!createdRoom)
		{
			netProp.SetRoomProperty("teamList", (string)ScenarioProperties(netProp.GetRoomProperty("teamList"))["teamList"]);
		}
		SeatCrew();
		newRoom = createdRoom || networkSystem == NetworkSystem.Offline;
		createdRoom = false;
		if (dalvevikGlobalVariables.GetSceneGlobalVariables().Get("shipType") != string.Empty) PhotonNetwork.LoadLevel(gameLevel);
	}

	// ---- the game ----

	// The game level: the player's ship, unless a crew member boards one already there (ShipConsole finds it by its
	// team name), the console and the radar; then a new room's startup action, the location's or the scenario's "start".
	void OnLevelWasLoaded(int level)
	{
		if (level != gameLevel || !InRoom()) return;
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		string team = global.Get("teamName"), type = global.Get("shipType");
		dalvevikTeam t = FindTeam(team);
		if (t == null || t.captain == GetPlayerName())
			NetworkInstantiate(dalvevikGlobalVariables.ResourceFolder(type) + type, "Ship\n" + team + "\n" + (global.GetGameType() == null ? -1 : System.Array.IndexOf(global.GetGameType().teamNameList, dalvevikGlobalVariables.ColorToRace(type))), new Vector3(Random.Range(-500f, 500f), 0f, Random.Range(-500f, 500f)), Quaternion.identity, NetworkLevels.Player, false).tag = "LocalPlayer";
		ShipConsole.GetSceneShipConsole();
		if (!global.warpSequenceActivated) dalvevikAssets.CrossFadeMusic(dalvevikAssets.MusicType.GamePlay);
		if (!global.warpSequenceActivated) { global.ClearWarp(); global.ResetJumpSaves(); }
		dalvevikGameType gameType = global.GetGameType();
		if (!newRoom || gameType == null) return;
		dalvevikLocation at = gameType.useMap && gameType.map != null ? gameType.map.FindLocation(global.currentCoords) : null;
		dalvevikAction.GetSceneActionController().ParseActionAtCurrentLocation(at != null ? at.startupAction : "start");
	}

	// Rewrites the room's team list: edit changes a team in place, and a team it returns false for leaves the list.
	void EditTeams(System.Predicate<dalvevikTeam> edit)
	{
		dalvevikNetworkProperties netProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		List<dalvevikTeam> teams = new List<dalvevikTeam>(dalvevikTeam.FromTeamList(netProp.GetRoomProperty("teamList")));
		teams.RemoveAll(team => !edit(team));
		netProp.SetRoomProperty("teamList", dalvevikTeam.ToTeamList(teams.ToArray()));
	}

	// A crew member's station (consoleName) in the ship's team record, the one held before freed; the captain's seat
	// was set when the ship was added.
	public void SeatCrew()
	{
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		string console = global.Get("consoleName").ToLower(), me = GetPlayerName();
		EditTeams(team => {
			if (team.teamName != global.Get("teamName") || team.captain == me) return true;
			foreach (string seat in crewSeats) if (team.AtConsole(seat) == me) typeof(dalvevikTeam).GetField(seat).SetValue(team, string.Empty);
			if (System.Array.IndexOf(crewSeats, console) > 0 && team.AtConsole(console) == string.Empty) typeof(dalvevikTeam).GetField(console).SetValue(team, me);
			return true;
		});
	}

	// Leaves the ship: its captain takes it out of the team list, a crew member frees the station; then the room.
	public void LeaveRoom()
	{
		if (!InRoom()) return;
		string me = GetPlayerName();
		EditTeams(team => {
			foreach (string seat in crewSeats) if (team.AtConsole(seat) == me && seat != "captain") typeof(dalvevikTeam).GetField(seat).SetValue(team, string.Empty);
			return team.captain != me;
		});
		PhotonNetwork.LeaveRoom();
	}

	// Back to the main menu, or on to the destination of a warp (offline now, online once back in the lobby).
	void OnLeftRoom()
	{
		CancelInvoke("LeaveRoom");
		bannerText = string.Empty;
		warping = dalvevikGlobalVariables.GetSceneGlobalVariables().warpSequenceActivated;
		if (warping && networkSystem == NetworkSystem.Offline) Warp();
		else if (!warping)
		{
			dalvevikUIBuilder.SetVisible(false);
			Application.LoadLevel(menuLevel);
		}
	}

	// Joins the room of the warp's destination, or creates it when nobody is there.
	void Warp()
	{
		warping = false;
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		global.currentCoords = global.nextDesiredLocation;
		string room = global.GetGameType().map.FindLocation(global.currentCoords).roomPrefix + "|" + global.currentInstance + "|" + global.GetCurrentPlaylist();
		if (System.Array.Exists(roomList, r => r.name == room)) JoinRoom(room);
		else CreateRoom(room);
	}

	// The player's ship is gone: the crew goes on in an escape pod, and when that goes too, this player's game is over.
	public void ShipDestroyed(dalvevikInterface ship)
	{
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikGameService gs = dalvevikGameService.GetSceneGameService();
		string team = global.Get("teamName");
		gs.WebAPI("a|d", team, ship, string.Empty);
		if (ship.originalResourceName == "Ship-EscapePod")
		{
			RPCShowText("Your escape pod was destroyed.", string.Empty, 10f);
			dalvevikAssets.CrossFadeMusic(dalvevikAssets.MusicType.Lose);
			Invoke("LeaveRoom", 10f);
			return;
		}
		GameObject pod = NetworkInstantiate(dalvevikGlobalVariables.resourceShipEscapePod, team, ship.transform.position, ship.transform.rotation, NetworkLevels.Player, false);
		pod.tag = "LocalPlayer";
		EditTeams(t => { if (t.teamName == team) t.shipType = t.shipType.Substring(0, t.shipType.IndexOf('-') + 1) + "EscapePod"; return true; });
		RPCShowText("Abandon ship!", string.Empty, 5f);
		gs.WebAPI("EscapePod", team, pod.GetComponent<dalvevikInterface>(), string.Empty);
	}

	// The scenario is over: once its status has been shown, everyone leaves for the main menu.
	public void EndGame(float seconds)
	{
		if (InRoom()) SendRPC("RPCEndGame", NetworkTarget.All, new object[] { seconds });
	}

	[RPC]
	void RPCEndGame(float seconds)
	{
		Invoke("LeaveRoom", seconds);
	}

	// ---- network objects and RPCs ----

	/// <summary>Instantiates a Resources prefab for everyone with the data string as instantiationData[0]; outside a
	/// room it is only made here (the data is set on its PhotonView before its Start).</summary>
	public static GameObject NetworkInstantiate(string resourcePath, string instantiationData, Vector3 pos, Quaternion rot, NetworkLevels level, bool sceneObject)
	{
		object[] data = new object[] { instantiationData };
		if (PhotonNetwork.room == null)
		{
			Object prefab = Resources.Load(resourcePath);
			if (prefab == null) { Debug.LogError("NetworkInstantiate: no prefab " + resourcePath); return null; }
			GameObject go = (GameObject)Instantiate(prefab, pos, rot);
			PhotonView pv = go.GetComponent<PhotonView>();
			if (pv != null) pv.instantiationData = data;
			return go;
		}
		if (sceneObject && PhotonNetwork.isMasterClient) return PhotonNetwork.InstantiateSceneObject(resourcePath, pos, rot, (int)level, data);
		return PhotonNetwork.Instantiate(resourcePath, pos, rot, (int)level, data);
	}

	/// <summary>Spawns a room object: the master makes it, anyone else asks the master.</summary>
	public void RequestNetworkInstantiate(string resourcePath, string instantiationData, Vector3 pos, Quaternion rot)
	{
		if (IsMaster()) NetworkInstantiate(resourcePath, instantiationData, pos, rot, NetworkLevels.AI, true);
		else SendRPC("RPCNetworkInstantiate", NetworkTarget.MasterClient, new object[] { resourcePath, instantiationData, pos, rot });
	}

	[RPC]
	void RPCNetworkInstantiate(string resourcePath, string instantiationData, Vector3 pos, Quaternion rot)
	{
		NetworkInstantiate(resourcePath, instantiationData, pos, rot, NetworkLevels.AI, true);
	}

	/// <summary>Calls an [RPC] method of the scene controller's components on the target players.</summary>
	public void SendRPC(string methodName, NetworkTarget target, object[] args)
	{
		GetComponent<PhotonView>().RPC(methodName, (PhotonTargets)target, args);
	}

	// Dialogs go to the master, which shows them.
	[RPC]
	void RPCSendJSON(string kind, string json)
	{
		Dictionary<string, object> d = Json.Deserialize(json) as Dictionary<string, object>;
		if (kind != "dialog" || d == null) return;
		float seconds = dalvevikGameType.GetFloat(d, "time");
		RPCShowText(dalvevikGameType.GetString(d, "text"), dalvevikGameType.GetString(d, "who"), seconds > 0f ? seconds : 10f);
	}

	// ---- messages to the players ----

	public void ShowText(string text, string who, float seconds)
	{
		if (InRoom()) SendRPC("RPCShowText", NetworkTarget.All, new object[] { text, who, seconds });
		else RPCShowText(text, who, seconds);
	}

	public void ShowSuccess(string text)
	{
		ShowText(text == string.Empty ? "Mission Successful!" : text, string.Empty, 10f);
	}

	public void ShowFailure(string text)
	{
		ShowText(text == string.Empty ? "Mission Failed!" : text, string.Empty, 10f);
	}

	[RPC]
	void RPCShowText(string text, string who, float seconds)
	{
		bannerText = who == string.Empty ? text : who + ": " + text;
		bannerUntil = Time.time + seconds;
	}

	void OnGUI()
	{
		if (bannerText == string.Empty || Time.time >= bannerUntil) return;
		GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.2f, Screen.width * 0.8f, 60f), bannerText);
	}

	/// <summary>A "targetchat|text" script line, shown as chat on the target ship (a team name).</summary>
	public void SendMsgFromScript(string target, string scriptLine)
	{
		string text = scriptLine.StartsWith("targetchat|") ? scriptLine.Substring("targetchat|".Length) : scriptLine;
		SendMsgToTeam(target, string.Empty, new dalvevikChatMessage("%2", Color.white, string.Empty, Color.white, text, Color.yellow));
	}

	// The sender is already in the message.
	public void SendMsgToTeam(string teamName, string sender, dalvevikChatMessage msg)
	{
		dalvevikChat.GetSceneChat().SendChat(teamName, msg);
	}
}
