// The world: the alien gate and its lock kept in the game-service instance, team bases and collectibles, stations,
// the chase camera with free look and the radar view, remote ships' motion, music, and missions.
using System.IO;
using System.Linq;
using PowerUI;
using UnityEngine;
using Xunit;

public class WorldTests : Scene
{
    /// <summary>
    /// Globals of the current scene; Room sets them, and the mission tests read currentMissionInfo
    /// from them.
    /// </summary>
    dalvevikGlobalVariables gv;

    // An offline room of a scenario for the ship "Pioneer"; with a ship type the game level starts and spawns it.
    void Room(string gameType, string shipType = "", string coords = "")
    {
        // net is not declared in this class, so it is inherited; Room sets it for the tests that
        // use it.
        net = dalvevikNetworkController.GetSceneNetworkController();
        gv = dalvevikGlobalVariables.GetSceneGlobalVariables();
        Engine.Step();
        gv.Set("gameType", gameType);
        gv.Set("shipType", shipType);
        gv.Set("teamName", "Pioneer");
        gv.currentCoords = coords;
        // The room name is the game type with sg_ in front.
        net.CreateRoom("sg_" + gameType);
        Assert.True(Engine.RunUntil(() => net.InRoom()));
        Engine.Run(2);
    }

    static GameObject Spawn(string resource, Vector3 at, string data = "")
    {
        // Spawns at the AI network level, passing data on as the object's spawn data.
        return dalvevikNetworkController.NetworkInstantiate(resource, data, at, Quaternion.identity, dalvevikNetworkController.NetworkLevels.AI, true);
    }

    static string Colours(GameObject go)
    {
        // Material names of every mesh renderer under Model, joined with commas, so a gate reads
        // as a list of race colours.
        return string.Join(",", go.transform.Find("Model").GetComponentsInChildren<MeshRenderer>().Select(r => r.sharedMaterial.name));
    }

    static dalvevikInterface[] Objects() { return Object.FindObjectsOfType(typeof(dalvevikInterface)).Cast<dalvevikInterface>().ToArray(); }
    /// <summary>
    /// The music track is the clip on the single looping music channel; Single throws if no channel
    /// loops or more than one does.
    /// </summary>
    static string Music() { return dalvevikAudioController.GetSceneAudioController().musicChannels.Single(c => c.audio.loop).audio.clip.name; }

    [Fact]
    public void CapturingAGateColoursItAndItsLockForLaterVisitors()
    {
        StartServer();
        PlayerPrefs.SetInt("networkSystem", (int)dalvevikNetworkController.NetworkSystem.Internet);
        dalvevikGameService gs = dalvevikGameService.GetSceneGameService();
        Engine.Step();
        // An account is signed up and logged in first, because the capture is kept in a
        // game-service instance.
        gs.RequestSignup("Ada", "ada@ship.example", "secret", false);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn(), 60));
        Room("teamwar");
        gv.currentInstance = "inst-1";
        gv.currentCoords = "1,0";
        // The instance is added and awaited before the gate is spawned.
        gs.RequestInstanceAdd("inst-1", "Team War");
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1") != null, 60));
        GameObject ship = Player("Pioneer", new Vector3(0, 0, -1000), 1).gameObject;
        ship.tag = "LocalPlayer";
        GameObject gate = Spawn("Environment/AlienGate", Vector3.zero);
        Engine.Run(2);
        // Before capture, the gate's five parts show five different races.
        Assert.Equal("Race-White,Race-Yellow,Race-Red,Race-Green,Race-Blue", Colours(gate));

        // Moving the faction 1 ship onto the gate captures it: all five parts turn yellow and the
        // switch sound plays.
        ship.transform.position = gate.transform.position;
        Engine.Run(2);
        Assert.Equal("Race-Yellow,Race-Yellow,Race-Yellow,Race-Yellow,Race-Yellow", Colours(gate));
        Assert.Contains(dalvevikAudioController.GetSceneAudioController().soundEffectChannels, c => c.audio.isPlaying && c.audio.clip.name == "GateSwitch");
        // The capture is stored in the instance's name-value pairs, keyed by the current coords
        // 1,0, with the faction as the value.
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1").nvp.ContainsKey("1,0"), 60));
        Assert.Equal("1", gs.FindInstance("inst-1").nvp["1,0"]);
        Engine.Run(200);
        // After 200 runs a gate lock stands at the gate's position, in the same colour.
        GameObject gateLock = Object.FindObjectOfType<dalvevikAlienGateLock>().gameObject;
        Assert.Equal("Race-Yellow,Race-Yellow", Colours(gateLock));
        Assert.Equal(gate.transform.position, gateLock.transform.position);

        // another player, later, in the same instance
        Engine.Reset(Path.Combine(dataFolder, "visitor"));
        PlayerPrefs.SetInt("networkSystem", (int)dalvevikNetworkController.NetworkSystem.Internet);
        gs = dalvevikGameService.GetSceneGameService();
        Engine.Step();
        gs.RequestSignup("Bea", "bea@ship.example", "secret", false);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn(), 60));
        gv = dalvevikGlobalVariables.GetSceneGlobalVariables();
        gv.Set("gameType", "teamwar");
        gv.currentInstance = "inst-1";
        gv.currentCoords = "1,0";
        gs.RequestInstanceAdd("inst-1", "Team War");
        Assert.True(Engine.RunUntil(() => gs.FindInstance("inst-1") != null, 60));
        gate = Spawn("Environment/AlienGate", Vector3.zero);
        Engine.Run(2);
        // With no ship nearby, the new gate takes faction 1 from the stored instance.
        Assert.Equal(1, gate.GetComponent<dalvevikAlienGate>().GetFaction());
        Assert.Equal("Race-Yellow,Race-Yellow,Race-Yellow,Race-Yellow,Race-Yellow", Colours(gate));
    }

    [Fact]
    public void AnItemDroppedAtATeamBaseIsCollected()
    {
        // Choosing a Red-Solo puts the player in faction 1, together with the Davul base, whose
        // light is red.
        Room("teamwar", "Red-Solo", "2,0");
        Engine.Run(5);
        GameObject ship = GameObject.FindWithTag("LocalPlayer");
        GameObject home = dalvevikInterface.FindByObjectID("Base-Davul");
        GameObject flag = dalvevikInterface.FindByObjectID("Flag");
        Assert.Equal(1, ship.GetComponent<dalvevikInterface>().currentFaction);
        Assert.Equal(1, home.GetComponent<dalvevikInterface>().currentFaction);
        Assert.Equal(new Color(1, 0, 0, 1), home.GetComponentInChildren<Light>().color);
        // Touching the flag makes this ship its carrier.
        ship.transform.position = flag.transform.position;
        Engine.Run(2);
        Assert.Same(ship, flag.GetComponent<dalvevikCollectible>().carrier.gameObject);
        // Bringing the flag to the home base consumes it, adds one to the room score named after
        // teamName, and shows the message.
        ship.transform.position = home.transform.position;
        Engine.Run(3);
        Assert.True(flag == null);
        Assert.Equal(1, dalvevikNetworkProperties.GetSceneNetworkProperties().GetRoomPropertyAsInt("score-Pioneer"));
        Assert.True(Shown("Pioneer scores! (1)"));
    }

    [Fact]
    public void ABaseTakesItsTeamFromItsNameAndKeepsOtherTeamsItems()
    {
        Room("teamwar");
        GameObject ship = Player("Pioneer", new Vector3(0, 0, 500), 1).gameObject;
        ship.tag = "LocalPlayer";
        // The base's team comes from its name, so Zurna-BaseBig gets faction 0, not the ship's 1.
        GameObject big = Spawn("Environment/BaseBig", new Vector3(0, 0, 3000), "{\"objectName\":\"Zurna-BaseBig\"}");
        // The flag is placed where the ship starts.
        GameObject flag = Spawn("Environment/Flag", new Vector3(0, 0, 500));
        Engine.Run(2);
        Assert.Equal(0, big.GetComponent<dalvevikInterface>().currentFaction);
        ship.transform.position = new Vector3(0, 0, 3000);
        Engine.Run(3);
        // At another team's base the flag stays and no score is added.
        Assert.False(flag == null);
        Assert.Equal(0, dalvevikNetworkProperties.GetSceneNetworkProperties().GetRoomPropertyAsInt("score-Pioneer"));
    }

    [Fact]
    public void StationsSpin()
    {
        GameObject science = Spawn("Environment/ScienceStation", new Vector3(0, 0, 2000));
        GameObject aeon = Spawn("Environment/Aeon", new Vector3(2000, 0, 0));
        GameObject outpost = Spawn("Environment/Outpost", new Vector3(-2000, 0, 0));
        GameObject astraea = Spawn("Environment/RedStation", new Vector3(0, 0, -2000));
        // After 61 runs both antennae have turned about 40 degrees, the outpost about 5 and the
        // red station's first pod about 3.
        Engine.Run(61);
        Assert.InRange(science.transform.Find("Model/Antennae").localEulerAngles.y, 38f, 42f);
        Assert.InRange(aeon.transform.Find("Model/Antennae").localEulerAngles.z, 38f, 42f);
        Assert.InRange(outpost.transform.eulerAngles.y, 4.5f, 5.5f);
        // The red station's pods exist up to Pod4, each with a Model.
        Assert.NotNull(astraea.transform.Find("Model/Pod4/Model"));
        Assert.InRange(astraea.transform.Find("Model/Pod0").localEulerAngles.z, 2.5f, 3.5f);
    }

    [Fact]
    public void TheCameraFollowsAndLooksAboutAndTheRadarViewBlanksTheWorld()
    {
        Room("training", "Ship-Solo");
        // Room spawns the player's ship tagged LocalPlayer.
        GameObject ship = GameObject.FindWithTag("LocalPlayer");
        Camera cam = Camera.main;
        ship.transform.position = new Vector3(500, 0, 0);
        Engine.Run(60);
        // The chase position is 20 up and 80 behind, in the ship's own frame.
        Assert.True(Vector3.Distance(cam.transform.position, ship.transform.TransformPoint(new Vector3(0, 20, -80))) < 1f);

        InputFeed.Mouse(100, 100, false);
        Engine.Step();
        InputFeed.Key(KeyCode.Mouse1, true);
        Engine.Step();
        // Moving the mouse 100 right while the right button is held turns the view about 30
        // degrees.
        InputFeed.Mouse(200, 100, false);
        Engine.Step();
        Assert.InRange(cam.transform.eulerAngles.y, 29f, 31f);
        // Releasing the button lets the free camera return to straight ahead and the camera line
        // up with the ship again.
        InputFeed.Key(KeyCode.Mouse1, false);
        Engine.Run(60);
        Assert.Equal(Quaternion.identity, cam.transform.Find("FreeCamera").localRotation);
        Assert.InRange(Quaternion.Angle(cam.transform.rotation, ship.transform.rotation), 0f, 1f);
        // velocity follow: a moving ship is followed from farther back
        cam.GetComponent<dalvevikCamera>().positionUpdate = dalvevikCamera.PCalculationMethod.Velocity;
        ship.rigidbody.velocity = ship.transform.forward * 30f;
        Engine.Step();
        // In velocity mode, at speed 30 the camera sits more than 100 behind, farther back than
        // the 80 of the still follow.
        Assert.True(ship.transform.InverseTransformPoint(cam.transform.position).z < -100f);

        // menuView toggles the radar view: a culling mask of 0 with flares off, then back to the
        // main-camera layers with flares on.
        Assert.True(UI.Click("menuView"));
        Engine.Run(2);
        Assert.Equal(0, cam.cullingMask);
        Assert.False(cam.GetComponent<FlareLayer>().enabled);
        Engine.Run(40);
        Assert.True(UI.Click("menuView"));
        Engine.Run(2);
        Assert.Equal(dalvevikGlobalVariables.layersForMainCamera, cam.cullingMask);
        Assert.True(cam.GetComponent<FlareLayer>().enabled);
    }

    [Fact]
    public void TheOptionsWindowSetsTheMusicVolumeAndTheCamerasEffects()
    {
        Room("training", "Ship-Solo");
        Engine.Run(90);
        Camera cam = Camera.main;
        // The default effects are anti-aliasing on and bloom off.
        Assert.True(cam.GetComponent<AntialiasingAsPostEffect>().enabled);
        Assert.False(cam.GetComponent<FastBloom>().enabled);
        Assert.True(UI.Click("Options"));
        Engine.Step();
        // Each control is changed and followed by a step, so the window applies it.
        GUI.Type("musicVolume", "0.3");
        Engine.Step();
        GUI.Click("Anti-aliasing");
        Engine.Step();
        GUI.Click("Bloom");
        Engine.Step();
        Assert.Equal(0.3f, dalvevikAudioController.GetSceneAudioController().musicChannels.Single(c => c.audio.loop).audio.volume, 3);
        Assert.False(cam.GetComponent<AntialiasingAsPostEffect>().enabled);
        Assert.True(cam.GetComponent<FastBloom>().enabled);
    }

    [Fact]
    public void ARemoteShipsMotionFollowsTheOwners()
    {
        PlayerPrefs.SetInt("networkSystem", (int)dalvevikNetworkController.NetworkSystem.Internet);
        net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Run(3);
        net.CreateRoom("sg_training");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        PhotonPlayer bob = PhotonCloud.AddRemotePlayer("Bob");
        // A remote player owns this ship, and the serialized states below are addressed to its
        // view ID.
        GameObject other = PhotonCloud.RemoteInstantiate(bob, "Ships/Ship-Solo", Vector3.zero, Quaternion.identity, new object[] { "Ship\nBobcat\n-1" });
        int id = other.GetComponent<PhotonView>().viewID;
        for (int i = 1; i <= 20; i++)
        {
            // Twenty states, one every 6 runs, each adding 10 along z and 1 degree of yaw, ending
            // at 200 and 20 degrees.
            PhotonCloud.RemoteSerialize(id, new Vector3(0, 0, 10 * i), Quaternion.Euler(0, i, 0), new Vector3(0, 0, 100), Vector3.zero);
            Engine.Run(6);
        }
        // shown 0.3 s behind the owner, between its states
        Assert.InRange(other.transform.position.z, 175f, 185f);
        // Yaw trails the same way: 17.5 to 18.5 degrees against z 175 to 185, both behind the last
        // state.
        Assert.InRange(other.transform.eulerAngles.y, 17.5f, 18.5f);

        // and this client's own ship is sent
        GameObject mine = Player("Pioneer", new Vector3(7, 0, 0)).gameObject;
        mine.tag = "LocalPlayer";
        Engine.Run(12);
        // The first serialized value sent for the local ship is its position.
        Assert.Equal(new Vector3(7, 0, 0), (Vector3)PhotonCloud.serialized[mine.GetComponent<PhotonView>().viewID][0]);
        // nor moved by the network state, whichever callback applies it
        dalvevikNetworkObject sync = mine.GetComponent<dalvevikNetworkObject>();
        // Switching to the unbuffered system and then trying each callback still leaves the local
        // ship at its own position.
        sync.updateSystem = dalvevikNetworkObject.UpdateSystem.WithoutBuffer;
        sync.updateMethod = dalvevikNetworkObject.UpdateMethod.FixedUpdate;
        Engine.Run(6);
        sync.updateMethod = dalvevikNetworkObject.UpdateMethod.LateUpdate;
        Engine.Run(6);
        Assert.Equal(new Vector3(7, 0, 0), mine.transform.position);
    }

    [Fact]
    public void MusicChangesBetweenTheMenuTheGameAndItsEnd()
    {
        // A main menu object starts the theme.
        new GameObject("MainMenu").AddComponent<dalvevikMainMenu>();
        Engine.Run(5);
        Assert.Equal("Theme", Music());
        Room("training", "Ship-Solo");
        Assert.Equal("GamePlay", Music());
        Seconds(2);
        // the game's music all in and the theme all out, though the game began while the theme still faded in
        Assert.Equal(new[] { 1f, 0f }, dalvevikAudioController.GetSceneAudioController().musicChannels.OrderBy(c => !c.audio.loop).Select(c => c.audio.volume));
        // After the drone's instant death the music turns to Win.
        dalvevikInterface.FindByObjectID("Drone").GetComponent<dalvevikInterface>().SendData("a|i");
        Engine.Run(30);
        Assert.Equal("Win", Music());
        // After 600 runs the scene is back at level 0 and the theme plays again.
        Engine.Run(600);
        Assert.Equal("0", Application.loadedLevelName);
        Assert.Equal("Theme", Music());
    }

    [Fact]
    public void AMissionSpawnsItsObjectsTopsThemUpAndIsCompleted()
    {
        Room("escort", "Ship-Solo", "0,0");
        // Mission info is comma-separated: type, GUID, name, coords and status, with the coords
        // 0,0 stored as 0:0.
        string[] info = gv.currentMissionInfo.Split(',');
        Assert.Equal(new[] { "escort", "Escort", "0:0", "started" }, new[] { info[0], info[2], info[3], info[4] });
        Assert.True(Shown("Escort: Guard the transport until it warps out."));
        dalvevikInterface[] objects = Objects().Where(i => i.missionGUID == info[1]).ToArray();
        // The mission spawns one ally and two enemies, each carrying its GUID.
        Assert.Equal(new[] { "AIAlly", "AIEnemy", "AIEnemy" }, objects.Select(i => i.tag).OrderBy(t => t));

        // Killing an enemy drops the count to 2, and after 300 runs the mission tops it back up to
        // 3.
        objects.First(i => i.tag == "AIEnemy").SendData("a|i");
        Engine.Run(10);
        Assert.Equal(2, Objects().Count(i => i.missionGUID == info[1]));
        Engine.Run(300);
        Assert.Equal(3, Objects().Count(i => i.missionGUID == info[1]));

        // Removing the transport completes the mission at once; the message shows one step later.
        dalvevikInterface.FindByObjectID("Transport").GetComponent<dalvevikInterface>().SendData("a|v");
        Assert.Equal("complete", gv.currentMissionInfo.Split(',')[4]);
        Engine.Step();
        Assert.True(Shown("Escort complete!"));
    }

    [Fact]
    public void AMissionFailsWhenItsTransportIsLost()
    {
        Room("escort", "Ship-Solo");
        // Killing the transport fails the mission, and 600 runs later it is still failed.
        dalvevikInterface.FindByObjectID("Transport").GetComponent<dalvevikInterface>().SendData("a|i");
        Engine.Run(2);
        Assert.Equal("failed", gv.currentMissionInfo.Split(',')[4]);
        Assert.True(Shown("Escort failed!"));
        Engine.Run(600);
        Assert.Equal("failed", gv.currentMissionInfo.Split(',')[4]);
    }
}
