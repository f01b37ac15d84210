// Network and session: the game service against the stand-in server, the network controller on the in-process Photon.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using NS = dalvevikNetworkController.NetworkSystem;

/// <summary>
/// Tests of the game service's sign-up, login, instance, web API and GM script requests against the
/// StandInServer, and of the network controller's rooms, RPCs and spawning through PhotonCloud;
/// each test calls Open from Scene, which fills server, gs and net.
/// </summary>
public class NetworkSessionTests : Scene
{
    /// <summary>
    /// Builds the email address from the name and uses a fixed password, then requires the login to
    /// complete within the limit of 60; remember is passed through unchanged, and the logout test
    /// depends on it storing a value under "rk".
    /// </summary>
    void SignUp(string name, bool remember = false)
    {
        gs.RequestSignup(name, name + "@ship.example", "secret", remember);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn(), 60));
    }

    /// <summary>
    /// Both helpers step the engine until the condition holds and return whether it did within the
    /// limit of 10, so callers assert on the result.
    /// </summary>
    bool InRoom() { return Engine.RunUntil(() => net.InRoom(), 10); }
    bool InLobby() { return Engine.RunUntil(() => PhotonNetwork.insideLobby, 10); }

    bool Received(string datagram)
    {
        // Steps one frame per spin for up to 3000 milliseconds until the server holds exactly this
        // datagram text; Contains runs under a lock on the list itself.
        return SpinWait.SpinUntil(() => { Engine.Step(); lock (server.Datagrams) return server.Datagrams.Contains(datagram); }, 3000);
    }

    [Fact]
    public void SignUpLogsInAndNamesThePlayer()
    {
        Open(NS.Internet);
        SignUp("Nova");
        Assert.Equal("Nova", dalvevikNetworkController.GetPlayerName());
        Assert.False(gs.isGuest || gs.IsUpgraded());
        // A launch is sent as one pipe-joined report, launch|Nova|Nova|Red-Solo|Training|Red here,
        // and Single also fails if two frames produce more than one report.
        gs.RequestLaunch("Nova", "Red-Solo", "Training", "Red");
        Engine.Run(2);
        Assert.Equal("launch|Nova|Nova|Red-Solo|Training|Red", server.Reports.Single());
    }

    [Fact]
    public void LogoutForgetsTheRememberedLogin()
    {
        Open(NS.Internet);
        SignUp("Orion", remember: true);
        // The value stored under "rk" only has to be non-empty; Logout must end the login and
        // leave it as the empty string.
        Assert.NotEqual("", PlayerPrefs.GetString("rk"));
        gs.Logout();
        Assert.False(gs.IsLoggedIn());
        Assert.Equal("", PlayerPrefs.GetString("rk"));
    }

    [Fact]
    public void JoiningAListedShipAddsThePlayersShip()
    {
        Open(NS.Internet);
        var other = new dalvevikTeam { teamName = "Corvus", captain = "Ann" };
        // The remote room carries one team, Corvus with Ann as captain, and the test waits until
        // the controller's roomList shows it before creating.
        PhotonCloud.CreateRemoteRoom("sg_arena|||", new Hashtable { { "gameType", "arena" }, { "teamList", dalvevikTeam.ToTeamList(new[] { other }) } }, 1);
        Assert.True(Engine.RunUntil(() => net.roomList.Any(r => r.name == "sg_arena|||"), 10));
        net.SetScenarioDetails("arena", "", "Lupus");
        net.CreateRoom("sg_arena|||"); // the name is taken: the ship is joined instead
        // The create ends in the Error status, which the test waits for before it calls JoinRoom
        // itself.
        Assert.True(Engine.RunUntil(() => net.statusCode == dalvevikNetworkController.StatusCode.Error, 10));
        net.JoinRoom("sg_arena|||");
        Assert.True(InRoom());
        // The joiner is not master; the listed Corvus team keeps Ann as captain, and Lupus, the
        // team given to SetScenarioDetails, is added with the local player as its captain.
        Assert.False(dalvevikNetworkController.IsMaster());
        Assert.Equal("Ann", net.FindTeam("Corvus").captain);
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Lupus").captain);
    }

    [Fact]
    public void AnInstanceValueIsStored()
    {
        Open(NS.Internet);
        SignUp("Rigel");
        dalvevikGlobalVariables.GetSceneGlobalVariables().currentInstance = "inst-1";
        gs.RequestInstanceAdd("inst-1", "The Galaxy");
        gs.RequestInstanceSetNVP("inst-1", "2,3", "1");
        // The set is asynchronous: ?. and == true treat a not-yet-found instance as not done, so
        // the wait ends only once the pair is stored.
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1")?.nvp.ContainsKey("2,3") == true, 60));
        Assert.Equal("1", gs.FindInstance("inst-1").nvp["2,3"]);
    }

    [Fact]
    public void WebApiLoginLoadsTheScenarioMap()
    {
        Open(NS.Internet);
        SignUp("Altair");
        gs.WebAPIQLogin("Altair", "captain");
        // errorPending is the assertion's message, so a failed login prints the service's error
        // text.
        Assert.True(Engine.RunUntil(() => gs.webAPILoginSuccessful, 60), gs.errorPending);
        // Picks the first game type whose map uses the web API; the login must have loaded that
        // map's home and locations, and the last web API message must start with the login fields.
        dalvevikGameType galaxy = dalvevikGlobalVariables.GetSceneGlobalVariables().gameTypes.First(g => g.map != null && g.map.useWebAPI);
        Assert.True(galaxy.map.homeLoaded);
        Assert.Equal("Kepler", galaxy.map.FindLocation("1,0").title);
        Assert.StartsWith("&message=Login&networkSystem=Internet&Name=Altair", server.WebApiMessages.Last());
    }

    [Fact]
    public void AGmScriptLoadsItsScriptsAndMovesTheEventServer()
    {
        // The server is started before Open, so Open reuses it instead of starting another.
        StartServer();
        PlayerPrefs.SetString("EventServerAddress", "127.0.0.1:9");
        Open(NS.Internet);
        // "lost" is sent while the event server address is still the preference set above, before
        // any script has run.
        gs.SendToEventSystem(null, "lost");
        server.ContentDir = Path.Combine(dataFolder, "content");
        Directory.CreateDirectory(Path.Combine(server.ContentDir, "gm"));
        File.WriteAllText(Path.Combine(server.ContentDir, "gm", "patrol.script"), "[Patrol]\ntargetchat|On patrol.\n");
        // night.txt names the patrol script and a udpserver line with the server's own UDP port,
        // both fetched through the host that StartServer maps to the server.
        File.WriteAllText(Path.Combine(server.ContentDir, "gm", "night.txt"),
            "script|http://www.gameservice.example/gm/patrol.script\nudpserver|127.0.0.1:" + server.UdpPort + "\n");
        gs.LoadGMScript("http://www.gameservice.example/gm/night.txt");
        Assert.True(Engine.RunUntil(() => gs.scriptList.ContainsKey("patrol"), 10));
        // "found" reaching the server as a datagram shows the script's udpserver line moved the
        // event server.
        gs.SendToEventSystem(null, "found");
        Assert.True(Received("found"));
    }

    [Fact]
    public void TextsAndScriptChatReachTheCrew()
    {
        Open(NS.Offline);
        dalvevikGlobalVariables.GetSceneGlobalVariables().Set("teamName", "Nimbus");
        net.CreateRoom("sg_solo|||");
        // teamName is set before CreateRoom so the room's team, Nimbus, is made with the local
        // player as captain.
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Nimbus").captain);
        net.ShowText("Incoming fleet", "Command", 1f);
        Engine.Step();
        Assert.Contains(GUI.screen, c => c.text == "Command: Incoming fleet");
        // 70 frames is just over one second at the 60 frames a second that Seconds uses, so a text
        // shown for 1f must be gone.
        Engine.Run(70);
        Assert.DoesNotContain(GUI.screen, c => c.text.Contains("Incoming fleet"));
        net.SendRPC("RPCSendJSON", dalvevikNetworkController.NetworkTarget.MasterClient, new object[] { "dialog", "{\"text\":\"Hail\",\"who\":\"Ann\"}" });
        Engine.Step();
        Assert.Contains(GUI.screen, c => c.text == "Ann: Hail");
        net.SendMsgFromScript("Nimbus", "targetchat|Hold position");
        Assert.Contains("Hold position", dalvevikChat.GetSceneChat().chatLog.GetLog());
    }

    [Fact]
    public void OfflineRoomPropertiesListAndFloatsReadTheSameInAnyCulture()
    {
        Open(NS.Offline);
        dalvevikNetworkProperties props = dalvevikNetworkProperties.GetSceneNetworkProperties();
        props.CheckInitialized();
        Assert.Empty(props.GetAllRoomProperties());
        CultureInfo was = CultureInfo.CurrentCulture;
        try
        {
            // Writing under de-DE, where the decimal separator is a comma, then reading under
            // en-US and de-DE checks both read 1.5; finally restores the caller's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            props.SetRoomProperty("warpFactor", 1.5f);
            foreach (string reader in new[] { "en-US", "de-DE" })
            {
                CultureInfo.CurrentCulture = new CultureInfo(reader);
                Assert.Equal(1.5f, props.GetRoomPropertyAsFloat("warpFactor"));
            }
        }
        finally { CultureInfo.CurrentCulture = was; }
    }

    [Fact]
    public void ACrewMemberAsksTheMasterToSpawn()
    {
        Open(NS.Internet);
        PhotonCloud.CreateRemoteRoom("sg_duo|||", null, 1);
        Assert.True(Engine.RunUntil(() => net.roomList.Length == 1, 10));
        net.JoinRoom("sg_duo|||");
        Assert.True(InRoom());
        // A non-master client does not spawn locally: its last message to others must be an
        // RPCNetworkInstantiate addressed to the master.
        net.RequestNetworkInstantiate("Aliens/Alien-Solo", "{}", Vector3.zero, Quaternion.identity);
        PhotonCloud.Message m = PhotonCloud.sentToOthers.Last();
        Assert.Equal("RPCNetworkInstantiate", m.method);
        Assert.True(m.receiver.isMasterClient);
    }

    [Fact]
    public void TheMasterSpawnsRoomObjectsForTheCrew()
    {
        Open(NS.Internet);
        Assert.True(InLobby());
        net.CreateRoom("sg_duo|||");
        Assert.True(InRoom());
        PhotonPlayer crew = PhotonCloud.AddRemotePlayer("Crew");
        PhotonCloud.RemoteRPC(1, "RPCNetworkInstantiate", crew, "Aliens/Alien-Solo", "{\"objectName\":\"Alien-S1\"}", Vector3.zero, Quaternion.identity);
        // Single over every view but ID 1 requires the RPC to spawn exactly one new view, made as
        // a scene view with the spawn JSON as its first instantiation item.
        PhotonView spawned = Object.FindObjectsOfType(typeof(PhotonView)).Cast<PhotonView>().Single(v => v.viewID != 1);
        Assert.True(spawned.isSceneView);
        Assert.Equal("{\"objectName\":\"Alien-S1\"}", spawned.instantiationData[0]);
    }
}
