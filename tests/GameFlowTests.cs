// The game itself: the game level that joining a room starts (ship, console, radar, startup action), the helm,
// engineering and GM consoles, a weapon fired from its button, warping on a map, death and the escape pod, the end of
// a scenario and leaving for the main menu.
using System.Linq;
using ExitGames.Client.Photon;
using PowerUI;
using UnityEngine;
using Xunit;

public class GameFlowTests : Scene
{
    dalvevikGlobalVariables gv;

    // What the main menu leaves when it launches (scenario, ship type, team, console), then its room, offline.
    void Launch(string gameType = "training", string shipType = "Ship-Solo", string console = "captain", string coords = "", bool online = false)
    {
        // The controller and globals are taken from the scene, and one frame is stepped before
        // waiting on the connection so the scene's components have started. Only online switches
        // to the Internet system; otherwise the network system in effect is kept, and the test
        // fails if Photon does not report a connection.
        net = dalvevikNetworkController.GetSceneNetworkController();
        gv = dalvevikGlobalVariables.GetSceneGlobalVariables();
        Engine.Step();
        if (online) net.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connected));
        // The globals are filled before the room is made, since the game level started by the join
        // reads them. The room name is sg_ + game type + | + coords + ||: training with empty
        // coords gives sg_training|||, and teamwar at 0,0 gives sg_teamwar|0,0||, the names the
        // warp tests later compare against.
        gv.Set("gameType", gameType);
        gv.Set("shipType", shipType);
        gv.Set("teamName", "Pioneer");
        gv.Set("consoleName", console);
        gv.currentCoords = coords;
        net.CreateRoom("sg_" + gameType + "|" + coords + "||");
        // Up to 10 frames are allowed for the room, then 3 more so the level load, ship spawn and
        // console setup have run before a test inspects them.
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        Engine.Run(3);
    }

    /// <summary>
    /// Ship returns whatever object carries the LocalPlayer tag, so after a death it yields the
    /// escape pod rather than the first ship. Find returns null when no object has the ID, which
    /// lets callers assert that something is absent.
    /// </summary>
    static dalvevikInterface Ship() { return GameObject.FindWithTag("LocalPlayer").GetComponent<dalvevikInterface>(); }
    static dalvevikInterface Find(string id) { GameObject go = dalvevikInterface.FindByObjectID(id); return go == null ? null : go.GetComponent<dalvevikInterface>(); }

    [Fact]
    public void JoiningTheRoomStartsTheGameLevel()
    {
        Launch();
        Assert.Equal("1", Application.loadedLevelName);
        dalvevikInterface ship = Ship();
        Assert.Equal("Ship-Solo", ship.originalResourceName);
        Assert.Equal("Pioneer", ship.ObjectID());
        // The console's ship and the team's captain must both point at this player and this ship,
        // or the consoles would drive another object.
        Assert.Same(ship.gameObject, ShipConsole.GetSceneShipConsole().ship);
        Assert.NotNull(GameObject.Find("_radar"));
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Pioneer").captain);
        Assert.Equal("Pioneer", Text("shipname"));
        // The training startup action runs shortly after the level loads, so a fifth of a second
        // passes before its message and drone are looked for; the drone's name label needs about a
        // second more.
        Seconds(0.2f);
        Assert.True(Shown("Command: A target drone is on its way."));
        Assert.NotNull(Find("Drone"));
        Seconds(1f);
        Assert.True(Shown("Drone"), "the drone ahead has its name label");
    }

    [Fact]
    public void TheHelmFliesTheShip()
    {
        Launch();
        Vector3 start = Ship().transform.position;
        // Full speed plus a held right turn for two seconds: a distance over 50 units and a yaw
        // over 5 degrees show that both inputs reached the ship.
        Assert.True(UI.Click("helm_setspeed_100"));
        InputFeed.Axis("Horizontal", 1);
        Seconds(2);
        Assert.Equal("100%", Text("helmControlSpeedPercent"));
        Assert.True(Vector3.Distance(start, Ship().transform.position) > 50f);
        Assert.True(Ship().transform.eulerAngles.y > 5f);
    }

    [Fact]
    public void EngineeringRepairsBoostsAndModulatesTheShield()
    {
        // A Trio at the engineering console lists Hull, Engine, Shield Generator and Phaser in
        // that order, joined without separators in repairNames. With 40 damage on the first
        // engine, the repair info reads 60% two frames later.
        Launch(shipType: "Ship-Trio", console: "engineering");
        dalvevikInterface ship = Ship();
        dalvevikEngine engine = ship.GetEngines()[0];
        engine.damage = 40f;
        Engine.Run(2);
        Assert.Equal("HullEngineShield GeneratorPhaser", Text("repairNames"));
        Assert.Contains("60%", Text("repairInfo"));
        // repair_1 picks the second entry, the engine, so healing becomes 1 and the engine's
        // damage falls within a second.
        Assert.True(UI.Click("repair_1"));
        Seconds(1);
        Assert.Equal(1, ship.GetStats().healing);
        Assert.True(engine.damage < 40f);

        Assert.Contains("Deflector", Text("boostNames"));
        // The boost button ID is boost_ + kind + | + component + | + index; this ebs boost sets
        // the engine's boost strength to 1.5, and exactly one button of the first boost row is
        // then marked selected.
        Assert.True(UI.Click("boost_ebs|Engine|0"));
        Engine.Run(2);
        Assert.Equal(1.5f, engine.engBoostStrength);
        Assert.Single(UI.document.getElementById("boostButtons1").getElementsByClassName("boostButton boostButton1Selected"));

        // the shield's modulation is the button after engineering's two components (shield, deflector)
        dalvevikShield shield = ship.GetTheShield();
        Assert.Contains("Shield Freq - Alpha", UI.ScreenText());
        // The click sets nextShieldFrequency at once, while shieldFrequency and the on-screen
        // label change only after the six-second wait.
        Assert.True(UI.Click("functionID_componentButtonID_2"));
        Engine.Step();
        Assert.True(shield.nextShieldFrequency > 0);
        Seconds(6);
        Assert.Contains("Shield Freq - " + dalvevikShield.ShieldFrequency(shield.shieldFrequency), UI.ScreenText());
        Assert.NotEqual(0, shield.shieldFrequency);
    }

    [Fact]
    public void TheGMConsoleRunsEventsOfALoadedScriptAndSpawns()
    {
        // The GM script is fetched over the web, so the server is started before Launch; up to 300
        // frames are then allowed for the script's event group to appear.
        StartServer();
        Launch();
        Assert.True(UI.Click("gm"));
        Engine.Step();
        Assert.True(Shown("No scripts loaded."));
        dalvevikChat.GetSceneChat().ParseMessage("/loadgmscript http://www.gameservice.example/gm/sample.txt");
        Assert.True(Engine.RunUntil(() => Shown("patrol"), 300));
        GUI.Click("patrol");
        Engine.Step();
        Assert.True(Shown("Two Patrols"));
        Assert.False(Shown("_Warn"));
        GUI.Click("Two Patrols");
        // Running the event spawns two ships whose group is patrol; they are counted across every
        // interface object in the scene.
        Assert.True(Engine.RunUntil(() => Shown("Two Patrols - ran 2 iterations"), 300));
        Assert.Equal(2, Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>().Count(i => i.group == "patrol"));

        // The spawn grid's Trio button creates an Alien-Trio two frames later.
        GUI.Click("Trio");
        Engine.Run(2);
        Assert.Contains(Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>(), i => i.originalResourceName == "Alien-Trio");
    }

    [Fact]
    public void TheGMSpawnGridsStationButtonSpawnsAStation()
    {
        Launch();
        Assert.True(UI.Click("gm"));
        Engine.Step();
        GUI.Click("Station");
        Engine.Run(2);
        Assert.Contains(Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>(), i => i.originalResourceName == "Ship-Station");
    }

    [Fact]
    public void AWeaponFiresAtTheTargetFromItsButton()
    {
        Launch();
        dalvevikInterface drone = Find("Drone");
        // With its AI off and placed 1000 units ahead along z, the drone holds still at a known
        // spot.
        drone.GetComponent<dalvevikAI>().enabled = false;
        drone.transform.position = Ship().transform.position + new Vector3(0, 0, 1000);
        Seconds(1.1f);
        Assert.True(UI.Click("target_Drone"));
        Engine.Step();
        // The first weapon click arms it, and the button shows Fire only after 1.2 seconds; the
        // second click fires.
        Assert.True(UI.Click("functionID_componentButtonID_0"));
        Seconds(1.2f);
        Assert.Contains("Fire", UI.ScreenText());
        Assert.True(UI.Click("functionID_componentButtonID_0"));
        Engine.Step();
        // One step after firing, the drone's first shield segment is below 300 and its stats name
        // Pioneer as the last attacker.
        Assert.True(drone.GetTheShield().GetSegmentHealth()[0] < 300f);
        Assert.Equal("Pioneer", drone.GetStats().lastObjectIDThatAttackedMe);
    }

    [Fact]
    public void WarpingGoesToTheRoomOfAnotherLocationKeepingTheHull()
    {
        // The server is needed here for the web messages of the jump and the arrival counted
        // below.
        StandInServer server = StartServer();
        Launch("teamwar", "Yellow-Solo", coords: "0,0");
        // A hull of 700 is set before the jump so it can be checked after the room change.
        Ship().GetStats().healthCurrent = 700f;
        // The countdown message shows one step after the click; 3.1 seconds covers its three
        // seconds, after which the client has moved from sg_teamwar|0,0|| to sg_teamwar|1,0||.
        GUI.Click("Warp to No Man's Land (1,0)");
        Engine.Step();
        Assert.True(Shown("Warp to 1,0 in 3."));
        Seconds(3.1f);
        Assert.Equal("sg_teamwar|1,0||", PhotonNetwork.room.name);
        Assert.Equal("1,0", gv.currentCoords);
        Engine.Run(2);
        Assert.Equal(700f, Ship().GetStats().healthCurrent);
        Assert.False(gv.warpSequenceActivated);
        // Two web messages arrive in order: the jump, carrying both the old and new coordinates,
        // then the arrival, carrying only the new ones.
        Assert.True(Engine.RunUntil(() => server.WebApiMessages.Count == 2, 300));
        Assert.StartsWith("&message=WarpJump&networkSystem=Offline&Name=Pioneer&currentCoords=0,0&nextCoords=1,0", server.WebApiMessages[0]);
        Assert.StartsWith("&message=WarpArrive&networkSystem=Offline&Name=Pioneer&currentCoords=1,0", server.WebApiMessages[1]);
        Assert.True(Engine.RunUntil(() => UI.ScreenText().Contains("Arrival logged. Sector control wishes you a quiet watch."), 60));
        // At the new location the warp list offers the way back to 0,0.
        Assert.True(Shown("Warp to Zurna Home (0,0)"));
        // the location's startup action: a fleet of the owner's race
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>().Any(i => i.group == "guards")));
    }

    [Fact]
    public void OnlineAWarpJoinsTheDestinationsRoomWhereShipsAreAlready()
    {
        Launch("teamwar", "Yellow-Solo", coords: "0,0", online: true);
        // The destination room already exists remotely with one player, so the warp joins it
        // instead of creating it, and this client is not the master.
        PhotonCloud.CreateRemoteRoom("sg_teamwar|1,0||", new Hashtable { { "gameType", "teamwar" } }, 1);
        GUI.Click("Warp to No Man's Land (1,0)");
        Assert.True(Engine.RunUntil(() => net.InRoom() && PhotonNetwork.room.name == "sg_teamwar|1,0||", 600));
        Engine.Run(3);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.Equal("Pioneer", Ship().ObjectID());
        Seconds(1);
        // Unlike the offline warp, no guards appear in the joined room.
        Assert.DoesNotContain(Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>(), i => i.group == "guards");
    }

    [Fact]
    public void ADisabledWarpDriveDoesNotJump()
    {
        Launch("teamwar", "Yellow-Solo", coords: "0,0");
        // The warp drive is set to 100 damage; after four seconds, longer than the countdown, the
        // room is unchanged and no warp sequence has started.
        Ship().GetComponentInChildren<dalvevikWarpDrive>().damage = 100f;
        GUI.Click("Warp to No Man's Land (1,0)");
        Seconds(4);
        Assert.Equal("sg_teamwar|0,0||", PhotonNetwork.room.name);
        Assert.False(gv.warpSequenceStarted);
    }

    [Fact]
    public void TheDestroyedShipLeavesAnEscapePodAndWithItTheGame()
    {
        Launch();
        // A hull of zero makes the local ship an escape pod within three frames; the pod keeps the
        // team ID, the console link, and becomes the team's ship type.
        Ship().GetStats().healthCurrent = 0f;
        Engine.Run(3);
        dalvevikInterface pod = Ship();
        Assert.Equal("Ship-EscapePod", pod.originalResourceName);
        Assert.Equal("Pioneer", pod.ObjectID());
        Assert.Same(pod.gameObject, ShipConsole.GetSceneShipConsole().ship);
        Assert.Equal("Ship-EscapePod", net.FindTeam("Pioneer").shipType);
        Assert.True(Shown("Abandon ship!"));

        // When the pod dies too, its message shows and, ten seconds later, the room is left and
        // level 0 is loaded.
        pod.GetStats().healthCurrent = 0f;
        Engine.Run(2);
        Assert.True(Shown("Your escape pod was destroyed."));
        Seconds(10);
        Assert.False(net.InRoom());
        Assert.Equal("0", Application.loadedLevelName);
    }

    [Fact]
    public void DestroyingTheDroneEndsTheScenarioWithSuccessThenTheMenu()
    {
        Launch();
        Seconds(0.2f);
        // The drone's hull is set to zero after its startup delay. Half a second later success is
        // shown, the room is still held, and it is left within ten seconds.
        Find("Drone").GetStats().healthCurrent = 0f;
        Seconds(0.5f);
        Assert.True(Shown("Mission Successful!"));
        Assert.True(net.InRoom());
        Seconds(10);
        Assert.False(net.InRoom());
        Assert.Equal("0", Application.loadedLevelName);
    }

    [Fact]
    public void LeavingFromTheOptionsGoesBackToTheMenuLevel()
    {
        string loaded = null;
        Launch();
        // The level loader is replaced so the requested level is recorded rather than loaded. One
        // step after Leave Ship, the ship, the team and the screen text are all gone.
        Engine.levelLoader = level => loaded = level;
        Assert.True(UI.Click("options"));
        Engine.Step();
        GUI.Click("Leave Ship");
        Engine.Step();
        Assert.Equal("0", loaded);
        Assert.False(net.InRoom());
        Assert.Null(GameObject.FindWithTag("LocalPlayer"));
        Assert.Null(net.FindTeam("Pioneer"));
        Assert.Empty(UI.ScreenText());
    }

    // Online: Ann's ship Corvus (a Quartet) is in a listed room; this player joins it at the helm, and Ann's ship appears.
    GameObject Board()
    {
        // Like Launch, but always online, and it joins instead of creating: it waits until it is
        // inside the lobby before the remote room is made and joined.
        net = dalvevikNetworkController.GetSceneNetworkController();
        gv = dalvevikGlobalVariables.GetSceneGlobalVariables();
        Engine.Step();
        net.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby));
        // The remote room's team list holds one Quartet team, so the joiner takes the helm seat of
        // that team rather than becoming a captain.
        var team = new dalvevikTeam { teamName = "Corvus", shipType = "Ship-Quartet", captain = "Ann" };
        PhotonCloud.CreateRemoteRoom("sg_training|||", new Hashtable { { "gameType", "training" }, { "teamList", dalvevikTeam.ToTeamList(new[] { team }) } }, 1);
        gv.Set("gameType", "training");
        gv.Set("shipType", "Ship-Quartet");
        gv.Set("teamName", "Corvus");
        gv.Set("consoleName", "helm");
        net.JoinRoom("sg_training|||");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        // Joining a crew spawns no local ship; the ship comes only from the master's instantiation
        // below, whose data carries the team name, and it then takes the LocalPlayer tag on this
        // client.
        Assert.Null(GameObject.FindWithTag("LocalPlayer"));
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Corvus").helm);
        // the startup action is the room's creator's, and the ship Ann's
        Assert.Null(Find("Drone"));
        GameObject ship = PhotonCloud.RemoteInstantiate(PhotonNetwork.masterClient, "Ships/Ship-Quartet", Vector3.zero, Quaternion.identity, new object[] { "Corvus" });
        Engine.Run(3);
        return ship;
    }

    [Fact]
    public void ACrewMemberBoardsTheCaptainsShipAndWorksItFromTheirStations()
    {
        GameObject ship = Board();
        Assert.Equal("LocalPlayer", ship.tag);
        Assert.Equal(ShipConsole.ConsoleType.Helm, ShipConsole.GetSceneShipConsole().currentDrawingConsole);
        Assert.Same(ship, ShipConsole.GetSceneShipConsole().ship);
        // the helm flies Ann's ship through its messages to her client
        InputFeed.Axis("Horizontal", 1f);
        Assert.True(UI.Click("helm_setspeed_50"));
        Engine.Run(2);
        // RPCData messages sent to others are collected. The 50% speed appears as e|f|0.5 and the
        // turn as a message starting e|r|1|, while the ship stays at the origin on this client.
        var sent = PhotonCloud.sentToOthers.Where(m => m.method == "RPCData").Select(m => (string)m.args[0]).ToList();
        Assert.Contains("e|f|0.5", sent);
        Assert.Contains(sent, m => m.StartsWith("e|r|1|"));
        Assert.Equal(Vector3.zero, ship.transform.position);
        // and Engineering's boosts (and repairs) reach it the same way
        Assert.True(UI.Click("switch_Engineering"));
        Engine.Step();
        Assert.True(UI.Click("boost_ebs|Phaser|0"));
        Engine.Step();
        // An engineering boost on the Phaser is sent as a g|b| message ending in |ebs|1.5.
        Assert.Contains(PhotonCloud.sentToOthers, m => m.method == "RPCData" && ((string)m.args[0]).StartsWith("g|b|") && ((string)m.args[0]).EndsWith("|ebs|1.5"));
    }

    [Fact]
    public void SwitchingConsoleMovesTheCrewMembersSeatAndWhatIsDrawn()
    {
        Board();
        Assert.Contains("Thrust", UI.ScreenText());
        // The switch moves this player's name from the helm seat to tactical, leaving helm empty,
        // and changes what is drawn: no Thrust, the Phaser, and no shield frequency.
        Assert.True(UI.Click("switch_Tactical"));
        Engine.Step();
        dalvevikTeam corvus = net.FindTeam("Corvus");
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), corvus.tactical);
        Assert.Equal("", corvus.helm);
        Assert.DoesNotContain("Thrust", UI.ScreenText());
        Assert.Contains("Phaser", UI.ScreenText());
        Assert.DoesNotContain("Shield Freq - Alpha", UI.ScreenText());
        // Half a second passes before switching to engineering, which shows the shield frequency
        // again.
        Seconds(0.5f);
        Assert.True(UI.Click("switch_Engineering"));
        Engine.Step();
        Assert.Contains("Shield Freq - Alpha", UI.ScreenText());
    }
}
