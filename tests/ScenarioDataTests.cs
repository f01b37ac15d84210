// Scenario data and the global variables: game types, maps, fleets, configs and the upgrade state.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests of the scene's global variables and game types: configs, custom scenarios, maps, fleets,
/// playlists, the upgrade state, and scripts that spawn objects or end a scenario.
/// </summary>
public class ScenarioDataTests : Scene
{
    static dalvevikGlobalVariables Start()
    {
        dalvevikGlobalVariables gv = dalvevikGlobalVariables.GetSceneGlobalVariables();
        // Configs and game types are read only after this one frame.
        Engine.Step();
        return gv;
    }

    static dalvevikGlobalVariables StartInRoom(string roomName)
    {
        // For tests whose actions spawn networked objects: creates the named room and waits until
        // the controller is in it.
        dalvevikGlobalVariables gv = Start();
        dalvevikNetworkController.GetSceneNetworkController().CreateRoom(roomName);
        Assert.True(Engine.RunUntil(() => dalvevikNetworkController.GetSceneNetworkController().InRoom()));
        return gv;
    }

    // each object spawned through the network controller, with its spawn data (JSON)
    static Dictionary<PhotonView, Dictionary<string, object>> Spawned()
    {
        var spawned = new Dictionary<PhotonView, Dictionary<string, object>>();
        foreach (PhotonView pv in Object.FindObjectsOfType(typeof(PhotonView)))
            if (pv.instantiationData != null) spawned[pv] = MiniJSON.Json.Deserialize((string)pv.instantiationData[0]) as Dictionary<string, object>;
        return spawned;
    }

    [Fact]
    public void GlobalVariablesStartFromTheirPrefabAndFindScenarios()
    {
        dalvevikGlobalVariables gv = Start();
        Assert.Same(gv, dalvevikGlobalVariables.GetSceneGlobalVariables());
        // The third argument compares to 3 decimal places, so float rounding of 1.2 and 1.5 does
        // not fail the check.
        Assert.Equal(1.2f, gv.configList["Red-Solo"].strength, 3);
        Assert.Equal(1.5f, gv.configList["Alien-Sentry"].range, 3);
        gv.Set("gameType", "teamwar");
        dalvevikGameType gt = gv.GetGameType();
        Assert.Equal(new[] { "Zurna", "Davul" }, gt.teamNameList);
        Assert.Equal("race", gt.teamType);
        Assert.Contains("\"fleet\"", gt.actionList["guard"]);
        Assert.Null(gv.GetGameType("nosuch"));

        // SetDetails adds a scenario from JSON; GetGameType then finds it under its id, in the
        // custom category, keeping the JSON in customJSON, and it counts as a scenario but not as
        // built-in.
        dalvevikGameService.GetSceneGameService().SetDetails("mine", "{\"id\":\"mine\",\"gameName\":\"My Run\",\"requiresUpgrade\":true}");
        dalvevikGameType custom = gv.GetGameType("mine");
        Assert.Equal("My Run", custom.gameName);
        Assert.Equal("custom", custom.category);
        Assert.True(custom.requiresUpgrade);
        Assert.Contains("My Run", custom.customJSON);
        Assert.True(gv.HasScenario("mine"));
        Assert.False(gv.IsBuiltInGameType("mine"));
        Assert.True(gv.IsBuiltInGameType("training"));
    }

    [Fact]
    public void MapGivesEachTeamItsStartLocation()
    {
        dalvevikMap map = Start().GetGameType("teamwar").map;
        Assert.Equal(3, map.width);
        Assert.Equal("0,0", map.GetStartLocation("Zurna").coords);
        Assert.Equal("2,0", map.GetStartLocation("Davul").coords);
        // Udu is in no team list, yet still gets a start location, 0,0, whose room prefix is the
        // room name and coordinates joined by a bar.
        dalvevikLocation open = map.GetStartLocation("Udu");
        Assert.Equal("0,0", open.coords);
        Assert.Equal("sg_teamwar|0,0", open.roomPrefix);
        Assert.Equal("guard", map.FindLocation("1,0").startupAction);
    }

    [Fact]
    public void UpgradeComesOnlyFromAPurchaseOrAnUpgradedAccount()
    {
        StandInServer server = StartServer();
        dalvevikGlobalVariables gv = Start();
        // The network system is set directly rather than through Open, so the game service's
        // requests reach the started server.
        dalvevikNetworkController.GetSceneNetworkController().networkSystem = dalvevikNetworkController.NetworkSystem.Internet;
        dalvevikGameService gs = dalvevikGameService.GetSceneGameService();
        Assert.False(gv.IsUpgraded());
        Assert.False(gv.CheckUpgraded());

        // Only a purchase of the first product identifier counts; the key is then deleted so the
        // account check below depends on the account alone.
        PlayerPrefs.SetString("PURCHASED", "IAP_SOMETHING_ELSE");
        Assert.False(gv.CheckUpgraded());
        PlayerPrefs.SetString("PURCHASED", dalvevikGlobalVariables.productIdentifiers[0]);
        Assert.True(gv.CheckUpgraded());
        PlayerPrefs.DeleteKey("PURCHASED");

        gs.RequestSignup("kirk", "kirk@example.com", "ncc1701", false);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn()));
        Assert.False(gv.IsUpgraded());
        // The grant takes effect only at the next login, so the test logs in again and waits for
        // isUpdated before checking.
        server.GrantKey("kirk", "upgraded");
        gs.RequestLogin("kirk", "ncc1701", false);
        Assert.True(Engine.RunUntil(() => gs.isUpdated));
        Assert.True(gv.IsUpgraded());
    }

    [Fact]
    public void FleetIsPickedByLocationSize()
    {
        dalvevikGlobalVariables gv = Start();
        Assert.Equal("Patrol", dalvevikGameType.GetString(gv.PickFleet(new dalvevikLocation { locationType = "Small" }), "name"));
        Assert.Equal("Armada", dalvevikGameType.GetString(gv.PickFleet(new dalvevikLocation { locationType = "XLarge" }), "name"));
        // A size with no fleet gives null rather than a default fleet.
        Assert.Null(gv.PickFleet(new dalvevikLocation { locationType = "Huge" }));
    }

    [Fact]
    public void PlaylistStartsWithItsFirstScenario()
    {
        dalvevikGameType tour = Start().GetGameType("tour");
        Assert.Equal("sg_training", tour.GetPlaylistGameType(0).roomName);
        Assert.Equal("alienhunt", tour.GetPlaylistGameType(1).id);
        // Indexes past the playlist's two entries give null.
        Assert.Null(tour.GetPlaylistGameType(2));
    }

    [Fact]
    public void FleetCommandSpawnsAGroupedFleetOfTheRace()
    {
        dalvevikGlobalVariables gv = StartInRoom("sg_alienhunt|||");
        // alienhunt's start spawns three objects; Spawned reads each one's group and objectName
        // from its spawn JSON.
        dalvevikAction.GetSceneActionController().ParseAction("start", gv.GetGameType("alienhunt"), null);
        Engine.Run(2);
        var fleet = Spawned().Values;
        Assert.Equal(3, fleet.Count);
        Assert.All(fleet, d => Assert.Equal("hunters", d["group"]));
        Assert.All(fleet, d => Assert.StartsWith("Hive-SOL", (string)d["objectName"]));
    }

    [Fact]
    public void MissionObjectSpawnsRelativeToTheLocalShipTaggedWithItsMission()
    {
        Start();
        var me = new GameObject("Me") { tag = "LocalPlayer" };
        me.transform.position = new Vector3(100, 0, 0);
        me.transform.rotation = Quaternion.Euler(0, 90, 0);
        var info = new Dictionary<string, object> { { "resource", "Alien-Solo" }, { "name", "Bait" }, { "position", "0,0,500" }, { "group", "Lure" } };
        // The local ship at (100,0,0) yawed 90° faces +X, so the offset 0,0,500 lands 500 ahead at
        // (600,0,0); the group is stored lower-cased and the mission id passed here as
        // missionGUID.
        dalvevikGameType.ParseObject(info, "m-1");
        var (bait, data) = Assert.Single(Spawned());
        Assert.Equal("Bait", data["objectName"]);
        Assert.Equal("m-1", data["missionGUID"]);
        Assert.Equal("lure", data["group"]);
        Assert.True(Vector3.Distance(new Vector3(600, 0, 0), bait.transform.position) < 0.01f);
    }

    [Fact]
    public void ScreenScoreEndsTheScenarioWithItsResult()
    {
        dalvevikGlobalVariables gv = StartInRoom("sg_finale|||");
        dalvevikGameService.GetSceneGameService().SetDetails("finale", "{\"id\":\"finale\",\"actions\":[{\"id\":\"start\",\"script\":[{\"command\":\"text\",\"text\":\"go\"},"
            + "{\"command\":\"score\",\"style\":\"screen\",\"status\":\"failed\"},{\"command\":\"pause\",\"time\":1},{\"command\":\"text\",\"text\":\"still running\"}]}]}");
        dalvevikGameType finale = gv.GetGameType("finale");
        dalvevikAction.GetSceneActionController().ParseAction("start", finale, null);
        // 150 frames is 2.5 seconds at 60 a second, past the one-second pause, so the last text
        // would show if the screen score had not ended the script.
        Engine.Run(150);
        Assert.Equal("Failure", finale.finalGameStatus);
        Assert.Contains(GUI.screen, i => i.text == "Mission Failed!");
        Assert.DoesNotContain(GUI.screen, i => i.text.Contains("still running"));
    }
}
