// Action and event scripts, chat and options: JSON action scripts, event script lines, chat lines and slash commands,
// and the options window.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests of action scripts, event script lines, chat lines, channels and slash commands, and saved
/// options.
/// </summary>
public class ScriptsChatOptionsTests : Scene
{
    // A room (offline, or online in the stand-in cloud), and with board the player's ship and its console.
    static dalvevikNetworkController InRoom(bool online = false, bool board = false)
    {
        dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Step();
        if (online) net.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
        // The wait on PhotonNetwork.connected runs offline too, and the room is created only after
        // it.
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connected));
        net.CreateRoom("ship");
        Assert.True(Engine.RunUntil(() => net.InRoom()));
        if (!board) return net;
        // With board, the ship is placed at (100,0,0) facing +X and tagged LocalPlayer before the
        // console is fetched and three frames run.
        var ship = (GameObject)Object.Instantiate(Resources.Load("Ships/Ship-Solo"), new Vector3(100, 0, 0), Quaternion.Euler(0, 90, 0));
        ship.tag = "LocalPlayer";
        ShipConsole.GetSceneShipConsole();
        Engine.Run(3);
        return net;
    }

    static GameObject[] Tagged(string tag) { return GameObject.FindGameObjectsWithTag(tag); }
    /// <summary>
    /// Runs the action with no target.
    /// </summary>
    static void Run(string id, dalvevikGameType type) { dalvevikAction.GetSceneActionController().ParseAction(id, type, null); }

    [Fact]
    public void ActionScriptsRunFromTheDefaultsAndTheGameType()
    {
        InRoom(board: true);
        var type = new dalvevikGameType();
        // Only start is defined here; wave, briefing and the later attack, retreat, patrol and
        // victory come from the defaults.
        type.actionList["start"] = "[{\"command\":\"action\",\"action\":\"wave\"},{\"command\":\"pause\",\"time\":3},{\"command\":\"action\",\"action\":\"briefing\"}]";
        Run("start", type);
        Seconds(1);
        // At one second the wave's text shows but no enemy yet; by 2.5 seconds its two enemies
        // exist, each with victory as its group death action, still within the 3 second pause.
        Assert.True(Shown("Enemy contact!"));
        Assert.Empty(Tagged("AIEnemy"));
        Seconds(1.5f);
        Assert.Equal(2, Tagged("AIEnemy").Length);
        Assert.All(Tagged("AIEnemy"), go => Assert.Equal("victory", System.Text.Json.JsonDocument.Parse((string)go.GetComponent<PhotonView>().instantiationData[0]).RootElement.GetProperty("groupdeathaction").GetString()));
        Seconds(1);
        // At 3.5 seconds, after the pause, briefing has run.
        Assert.True(Shown("Defend the station."));

        Run("attack", type);
        Seconds(0.1f);
        Assert.All(Tagged("AIEnemy"), go => Assert.Equal(dalvevikAI.State.Attack, go.GetComponent<dalvevikAI>().stateOverride));
        Run("retreat", type);
        Seconds(0.1f);
        Assert.Empty(Tagged("AIEnemy"));

        Run("patrol", type);
        Seconds(0.1f);
        Assert.Equal(2, Tagged("AIEnemy").Length);
        Run("victory", type);
        Seconds(0.1f);
        Assert.True(Shown("Mission Successful!"));
    }

    [Fact]
    public void AGameTypeRunsTheDefaultOfAnActionItHasNot()
    {
        InRoom();
        var own = new dalvevikGameType();
        // An action may be one JSON object rather than an array.
        own.actionList["start"] = "{\"command\":\"text\",\"text\":\"Hold position.\"}";
        Run("victory", own);
        Seconds(0.1f);
        Assert.True(Shown("Mission Successful!"));
    }

    [Fact]
    public void ActionFilterOnTheShipTypeRunsTheElseAction()
    {
        InRoom();
        dalvevikGlobalVariables.GetSceneGlobalVariables().Set("shipType", "Red-Solo");
        var type = new dalvevikGameType();
        // shipType Red-Solo lacks the Yellow- prefix, so the else action redbriefing runs instead
        // of victory.
        type.actionList["check"] = "{\"command\":\"action\",\"prefix\":\"Yellow-\",\"action\":\"victory\",\"else\":\"redbriefing\"}";
        type.actionList["redbriefing"] = "{\"command\":\"text\",\"text\":\"Red team, hold position.\"}";
        Run("check", type);
        Seconds(0.2f);
        Assert.True(Shown("Red team, hold position."));
        Assert.False(Shown("Mission Successful!"));
    }

    [Fact]
    public void RandomPickRunsEachAlternative()
    {
        InRoom();
        var type = new dalvevikGameType();
        type.actionList["pick"] = "{\"command\":\"action\",\"action0\":\"a\",\"action1\":\"b\"}";
        foreach (string id in new[] { "a", "b" }) type.actionList[id] = "{\"command\":\"text\",\"text\":\"Picked " + id + "\"}";
        bool a = false, b = false;
        // Runs the pick up to 40 times, three frames each, stopping once both alternatives have
        // shown.
        for (int i = 0; i < 40 && !(a && b); i++)
        {
            Run("pick", type);
            Engine.Run(3);
            a |= Shown("Picked a");
            b |= Shown("Picked b");
        }
        Assert.True(a && b);
    }

    [Fact]
    public void ScriptLinesReportWhatTheyCannotRun()
    {
        InRoom();
        dalvevikAction ac = dalvevikAction.GetSceneActionController();
        // ParseEventScript is a coroutine, so it is started on the controller; the spawn line has
        // seven fields, which the log reports as too few, and none of the lines spawns anything.
        ac.StartCoroutine(ac.ParseEventScript(null, null, "spawn|Red-Solo|w|0,0,0|0,0,0|g|#ff0000\nevent|this|Nothing\nfly|<b>away</b>", null, null));
        Engine.Run(5);
        string log = dalvevikChat.GetSceneChat().log.GetLog();
        Assert.Contains("Not enough parameters to spawn.", log);
        Assert.Contains("Event Script Null", log);
        Assert.Contains("I don't understand: fly", log);
        Assert.Empty(Tagged("EnemyPlayer"));
    }

    [Fact]
    public void ChatLineReachesTheRoomAndTheChat()
    {
        // Online so the chat goes out as an RPC, and boarded so the chat controls exist.
        InRoom(true, true);
        dalvevikChat chat = dalvevikChat.GetSceneChat();
        dalvevikUIBuilder ui = dalvevikUIBuilder.GetSceneUIBuilder();
        PhotonNetwork.playerName = "Kim";
        ui.chatText.value = "Shields up";
        Assert.True(PowerUI.UI.Click("chatsend"));
        Engine.Step();
        Assert.Equal(string.Empty, ui.chatText.value);
        PhotonCloud.Message sent = PhotonCloud.sentToOthers.Single(m => m.method == "RPCChat");
        // The text travels in the RPC's third argument.
        Assert.Contains("Shields up", (string)sent.args[2]);
        Assert.Contains(PowerUI.UI.ScreenText(), l => l.Contains("Kim: Shields up"));

        // a remote line shows once, however often it arrives
        PhotonPlayer lee = PhotonCloud.AddRemotePlayer("Lee");
        // Both deliveries carry the same second argument, m1, and the chat log must end up with
        // one Lee line.
        for (int i = 0; i < 2; i++) PhotonCloud.RemoteRPC(sent.viewID, "RPCChat", lee, "", "m1", "Lee: Aye");
        Engine.Step();
        Assert.Single(chat.chatLog.list, l => l.Contains("Lee: Aye"));
        Assert.Contains(PowerUI.UI.ScreenText(), l => l.Contains("Lee: Aye"));
    }

    [Fact]
    public void TeamChannelKeepsQuickChatWithinTheShip()
    {
        dalvevikNetworkController net = InRoom(board: true);
        dalvevikGlobalVariables.GetSceneGlobalVariables().Set("teamName", "Rover");
        // Selects channel 1, then waits 0.6 seconds, 36 frames, before opening quick chat.
        Assert.True(PowerUI.UI.Click("chatchannel_1"));
        Seconds(0.6f);
        Assert.True(PowerUI.UI.Click("chatquickchat"));
        Engine.Step();
        GUI.Click("On my way");
        Engine.Step();
        // Picking a quick chat line closes the quick chat window.
        Assert.False(dalvevikOptions.GetSceneOptions().drawQuickChat);
        // A line from Other with an empty second field, sent to all while the chat is on channel
        // 1, must not enter the log, so the quick chat line stays the only entry.
        net.SendRPC("RPCChat", dalvevikNetworkController.NetworkTarget.All, new object[] { "Other", "", "not for us" });
        Engine.Step();
        dalvevikChat chat = dalvevikChat.GetSceneChat();
        Assert.Equal(1, chat.currentChannel);
        Assert.Single(chat.chatLog.list);
        Assert.Contains("On my way", chat.chatLog.list[0]);
    }

    [Fact]
    public void SpawnCommandPutsTheShipAheadOfTheLocalShip()
    {
        InRoom(board: true);
        dalvevikChat.GetSceneChat().ParseMessage("/spawn Red-Solo");
        Engine.Step();
        GameObject red = Tagged("AIEnemy").Single();
        // The local ship at (100,0,0) faces +X, so the spawn 1000 ahead lands at (1100,0,0),
        // within 1 unit, named with the Davul- prefix.
        Assert.True((red.transform.position - new Vector3(1100, 0, 0)).magnitude < 1f);
        Assert.StartsWith("Davul-", red.GetComponent<dalvevikStats>().objectName);
    }

    [Fact]
    public void HelmOptionsAreSavedAndReadBack()
    {
        dalvevikOptions options = dalvevikOptions.GetSceneOptions();
        Engine.Step();
        options.drawOptions = true;
        foreach (string click in new[] { "Invert helm Y axis", "Thumb controls" }) { GUI.Click(click); Engine.Step(); }
        // Resetting the engine on the same data folder starts a fresh scene over the saved
        // preferences, so the options read back what the clicks saved.
        Engine.Reset(dataFolder);
        options = dalvevikOptions.GetSceneOptions();
        Engine.Step();
        Assert.Equal(-1, options.helmYAxis);
        Assert.True(options.drawThumbControls);
    }

}
