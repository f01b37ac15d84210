// Network and session: the game service against the stand-in server, the network controller on the in-process Photon.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using NS = dalvevikNetworkController.NetworkSystem;

public class NetworkSessionTests : Scene
{
    StandInServer server;
    dalvevikGameService gs;
    dalvevikNetworkController net;

    // The scene controller with the network system saved as the menu saves it.
    void Open(NS system = NS.Internet)
    {
        server = server ?? StartServer();
        PlayerPrefs.SetInt("networkSystem", (int)system);
        gs = dalvevikGameService.GetSceneGameService();
        net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Run(3);
    }

    void SignUp(string name, bool remember = false)
    {
        gs.RequestSignup(name, name + "@ship.example", "secret", remember);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn(), 60));
    }

    bool InRoom() { return Engine.RunUntil(() => net.InRoom(), 10); }
    bool InLobby() { return Engine.RunUntil(() => PhotonNetwork.insideLobby, 10); }

    bool Received(string datagram)
    {
        return SpinWait.SpinUntil(() => { Engine.Step(); lock (server.Datagrams) return server.Datagrams.Contains(datagram); }, 3000);
    }

    [Fact]
    public void SignUpLogsInAndNamesThePlayer()
    {
        Open();
        SignUp("Nova");
        Assert.Equal("Nova", dalvevikNetworkController.GetPlayerName());
        Assert.False(gs.isGuest || gs.IsUpgraded());
        gs.RequestLaunch("Nova", "Red-Solo", "Training", "Red");
        Engine.Run(2);
        Assert.Equal("launch|Nova|Nova|Red-Solo|Training|Red", server.Reports.Single());
    }

    [Fact]
    public void LogoutForgetsTheRememberedLogin()
    {
        Open();
        SignUp("Orion", remember: true);
        Assert.NotEqual("", PlayerPrefs.GetString("rk"));
        gs.Logout();
        Assert.False(gs.IsLoggedIn());
        Assert.Equal("", PlayerPrefs.GetString("rk"));
    }

    [Fact]
    public void SwitchingNetworkSystemAndServerReconnects()
    {
        Open(NS.Offline);
        Assert.True(PhotonNetwork.offlineMode && dalvevikNetworkController.IsMaster());
        net.SetNetworkSystem(NS.Internet);
        Assert.True(InLobby());
        Assert.Equal("app-us.exitgamescloud.com:5055", PhotonNetwork.ServerAddress);
        net.SetCurrentServer(1);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.ServerAddress.StartsWith("app-eu") && PhotonNetwork.insideLobby, 10));

        net.lanServer = "";
        net.SetNetworkSystem(NS.LAN);
        Engine.Run(5);
        Assert.Equal(dalvevikNetworkController.StatusCode.Error, net.statusCode);
        PlayerPrefs.SetString("lanServer", "lan.ship.example");
        Engine.Reset(dataFolder);
        Open(NS.LAN);
        Assert.Equal(1, net.currentServer);
        Assert.True(InLobby());
        Assert.Equal("lan.ship.example:5055", PhotonNetwork.ServerAddress);
    }

    [Fact]
    public void ACreatedRoomIsListedWithItsCustomScenario()
    {
        Open();
        SignUp("Nimbus");
        string json = File.ReadAllText(Path.Combine(server.ContentDir, "customscenarios", "picket.json")).Trim();
        gs.RequestCustomScenarioList();
        Assert.True(Engine.RunUntil(() => gs.FindCustomScenarioByID("picket") == "Picket Duty", 10));
        dalvevikGlobalVariables.GetSceneGlobalVariables().Set("teamName", "Nimbus");
        gs.RequestCustomScenarioDetails("picket");
        Engine.Run(3);
        net.CreateRoom("sg_picket|||");
        Assert.True(InRoom());
        RoomInfo listed = PhotonNetwork.GetRoomList().Single(r => r.name == "sg_picket|||");
        Assert.Equal("picket", listed.customProperties["gameType"]);
        byte[] bytes = dalvevikGlobalVariables.DecompressBytes((byte[])listed.customProperties["customJSON"], (int)listed.customProperties["customJSONSize"]);
        Assert.Equal(json, dalvevikGlobalVariables.GetString(bytes));
        Assert.Equal("Nimbus", dalvevikTeam.FindTeam((string)listed.customProperties["teamList"], "Nimbus").captain);
    }

    [Fact]
    public void JoiningAListedShipAddsThePlayersShip()
    {
        Open();
        var other = new dalvevikTeam { teamName = "Corvus", captain = "Ann" };
        PhotonCloud.CreateRemoteRoom("sg_arena|||", new Hashtable { { "gameType", "arena" }, { "teamList", dalvevikTeam.ToTeamList(new[] { other }) } }, 1);
        Assert.True(Engine.RunUntil(() => net.roomList.Any(r => r.name == "sg_arena|||"), 10));
        net.SetScenarioDetails("arena", "", "Lupus");
        net.CreateRoom("sg_arena|||"); // the name is taken: the ship is joined instead
        Assert.True(Engine.RunUntil(() => net.statusCode == dalvevikNetworkController.StatusCode.Error, 10));
        net.JoinRoom("sg_arena|||");
        Assert.True(InRoom());
        Assert.False(dalvevikNetworkController.IsMaster());
        Assert.Equal("Ann", net.FindTeam("Corvus").captain);
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Lupus").captain);
    }

    [Fact]
    public void AnInstanceValueIsStoredAndOthersSeeItAfterAPing()
    {
        Open();
        SignUp("Rigel");
        dalvevikGlobalVariables.GetSceneGlobalVariables().currentInstance = "inst-1";
        gs.RequestInstanceAdd("inst-1", "The Galaxy");
        gs.RequestInstanceSetNVP("inst-1", "2,3", "1");
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1")?.nvp.ContainsKey("2,3") == true, 60));
        Assert.Equal("1", gs.FindInstance("inst-1").nvp["2,3"]);

        // Another player captures a gate in the same instance.
        using var http = new HttpClient();
        string Post(string form) => http.PostAsync(server.BaseUrl + "/", new FormUrlEncodedContent(form.Split('&').Select(f => f.Split('=')).ToDictionary(f => f[0], f => f[1]))).Result.Content.ReadAsStringAsync().Result;
        string sid = Post("action=signup&username=Deneb&email=d@ship.example&password=x").Split("session_id|")[1].Split('\\')[0];
        Post("action=instancesetnvp&session_id=" + sid + "&instance_id=inst-1&name=4,1&value=3");
        gs.InstancePing(true);
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1").nvp.ContainsKey("4,1"), 60));
        Assert.Equal("3", gs.FindInstance("inst-1").nvp["4,1"]);
    }

    [Fact]
    public void WebApiLoginLoadsTheScenarioMap()
    {
        Open();
        SignUp("Altair");
        gs.WebAPIQLogin("Altair", "captain");
        Assert.True(Engine.RunUntil(() => gs.webAPILoginSuccessful, 60), gs.errorPending);
        dalvevikGameType galaxy = dalvevikGlobalVariables.GetSceneGlobalVariables().gameTypes.First(g => g.map != null && g.map.useWebAPI);
        Assert.True(galaxy.map.homeLoaded);
        Assert.Equal("Kepler", galaxy.map.FindLocation("1,0").title);
        Assert.StartsWith("&message=Login&networkSystem=Internet&Name=Altair", server.WebApiMessages.Last());
    }

    [Fact]
    public void EventServerMessagesArriveAsDatagrams()
    {
        server = StartServer();
        PlayerPrefs.SetString("EventServerAddress", "127.0.0.1:" + server.UdpPort);
        Open();
        gs.SendToEventSystem(null, "interface|LocalPlayer|Red-Solo|Nova|a|b");
        Assert.True(Received("interface|LocalPlayer|Red-Solo|Nova|a|b"));
    }

    [Fact]
    public void AGmScriptLoadsItsScriptsAndMovesTheEventServer()
    {
        server = StartServer();
        PlayerPrefs.SetString("EventServerAddress", "127.0.0.1:9");
        Open();
        gs.SendToEventSystem(null, "lost");
        server.ContentDir = Path.Combine(dataFolder, "content");
        Directory.CreateDirectory(Path.Combine(server.ContentDir, "gm"));
        File.WriteAllText(Path.Combine(server.ContentDir, "gm", "patrol.script"), "[Patrol]\ntargetchat|On patrol.\n");
        File.WriteAllText(Path.Combine(server.ContentDir, "gm", "night.txt"),
            "script|http://www.gameservice.example/gm/patrol.script\nudpserver|127.0.0.1:" + server.UdpPort + "\n");
        gs.LoadGMScript("http://www.gameservice.example/gm/night.txt");
        Assert.True(Engine.RunUntil(() => gs.scriptList.ContainsKey("patrol"), 10));
        gs.SendToEventSystem(null, "found");
        Assert.True(Received("found"));
    }

    [Fact]
    public void TextsAndScriptChatReachTheCrew()
    {
        Open(NS.Offline);
        dalvevikGlobalVariables.GetSceneGlobalVariables().Set("teamName", "Nimbus");
        net.CreateRoom("sg_solo|||");
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Nimbus").captain);
        net.ShowText("Incoming fleet", "Command", 1f);
        Engine.Step();
        Assert.Contains(GUI.screen, c => c.text == "Command: Incoming fleet");
        Engine.Run(70);
        Assert.DoesNotContain(GUI.screen, c => c.text.Contains("Incoming fleet"));
        net.SendRPC("RPCSendJSON", dalvevikNetworkController.NetworkTarget.MasterClient, new object[] { "dialog", "{\"text\":\"Hail\",\"who\":\"Ann\"}" });
        Engine.Step();
        Assert.Contains(GUI.screen, c => c.text == "Ann: Hail");
        net.SendMsgFromScript("Nimbus", "targetchat|Hold position");
        Assert.Contains("Hold position", dalvevikChat.GetSceneChat().chatLog.GetLog());
    }

    [Fact]
    public void ACrewMemberAsksTheMasterToSpawn()
    {
        Open();
        PhotonCloud.CreateRemoteRoom("sg_duo|||", null, 1);
        Assert.True(Engine.RunUntil(() => net.roomList.Length == 1, 10));
        net.JoinRoom("sg_duo|||");
        Assert.True(InRoom());
        net.RequestNetworkInstantiate("Aliens/Alien-Solo", "{}", Vector3.zero, Quaternion.identity);
        PhotonCloud.Message m = PhotonCloud.sentToOthers.Last();
        Assert.Equal("RPCNetworkInstantiate", m.method);
        Assert.True(m.receiver.isMasterClient);
    }

    [Fact]
    public void TheMasterSpawnsRoomObjectsForTheCrew()
    {
        Open();
        Assert.True(InLobby());
        net.CreateRoom("sg_duo|||");
        Assert.True(InRoom());
        PhotonPlayer crew = PhotonCloud.AddRemotePlayer("Crew");
        PhotonCloud.RemoteRPC(1, "RPCNetworkInstantiate", crew, "Aliens/Alien-Solo", "{\"objectName\":\"Alien-S1\"}", Vector3.zero, Quaternion.identity);
        PhotonView spawned = Object.FindObjectsOfType(typeof(PhotonView)).Cast<PhotonView>().Single(v => v.viewID != 1);
        Assert.True(spawned.isSceneView);
        Assert.Equal("{\"objectName\":\"Alien-S1\"}", spawned.instantiationData[0]);
    }
}
