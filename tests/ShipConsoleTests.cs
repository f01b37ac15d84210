// The ship console, the HUD and input: the helm steering from keys, axes and a pad, switching console,
// targeting from the HUD's list, and the HUD's ship name, console name and log.
using PowerUI;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests of the ship console: helm input from keys, axes and a pad, console switching and stations,
/// the target list and its sort, and what the HUD shows.
/// </summary>
public class ShipConsoleTests : Scene
{
    /// <summary>
    /// Both fields are set by Board before any test reads them.
    /// </summary>
    GameObject ship;
    ShipConsole console;

    // An offline room, the player's ship (tagged LocalPlayer) and the ship console, a few frames on.
    void Board(dalvevikInterface.InterfaceType crew = dalvevikInterface.InterfaceType.Solo)
    {
        dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Step();
        net.CreateRoom("ship");
        Assert.True(Engine.RunUntil(() => net.InRoom()));
        // The ship is tagged LocalPlayer and named Pioneer before the console is fetched; crew
        // sets which stations the console has.
        ship = (GameObject)Object.Instantiate(Resources.Load("Ships/Ship-Solo"));
        ship.tag = "LocalPlayer";
        ship.GetComponent<dalvevikStats>().objectName = "Pioneer";
        ship.GetComponent<dalvevikInterface>().interfaceType = crew;
        console = ShipConsole.GetSceneShipConsole();
        Engine.Run(3);
    }

    static string Screen() { return string.Join("\n", UI.ScreenText()); }
    /// <summary>
    /// Thrust as the console's engine reports it.
    /// </summary>
    float Thrust() { return console.GetEngine().GetThrustFactor(); }

    [Fact]
    public void HelmKeysAndAxesDriveTheEngine()
    {
        Board();
        InputFeed.Axis("Thrust", 1);
        InputFeed.Axis("Horizontal", 1);
        Engine.Run(10);
        Assert.True(Thrust() > 0);
        Assert.Equal(1f, console.GetEngine().turnDesired.x);
        InputFeed.Axis("Thrust", 0);
        InputFeed.Axis("Horizontal", 0);
        // After 30 frames with the inputs released the ship must have yawed past 5 degrees and
        // still be moving.
        Engine.Run(30);
        Assert.True(ship.transform.eulerAngles.y > 5);
        Assert.True(ship.rigidbody.velocity.magnitude > 0);

        // Tapping 0 zeroes both thrust and the turn request.
        InputFeed.Tap(KeyCode.Alpha0);
        Engine.Run(2);
        Assert.Equal(0f, Thrust());
        Assert.Equal(Vector3.zero, console.GetEngine().turnDesired);
    }

    [Fact]
    public void APluggedInPadTurnedOnInTheOptionsSteersAndThrottles()
    {
        // The pad is added before Board so it is present when the console starts; the options'
        // Joystick click then turns it on.
        OuyaSDK.pads.Add("Gamepad");
        Board();
        dalvevikOptions.GetSceneOptions().drawOptions = true;
        foreach (string click in new[] { "Joystick", "Close" }) { GUI.Click(click); Engine.Step(); }
        InputFeed.Axis("JoystickHorizontal", 1);
        InputFeed.Axis("JoystickThrust", 1);
        Engine.Run(10);
        Assert.True(Thrust() > 0);
        Assert.Equal(1f, console.GetEngine().turnDesired.x);
    }

    [Fact]
    public void SwitchingConsoleChangesWhatIsDrawn()
    {
        Board();
        Assert.Contains("Thrust", Screen());
        Assert.Equal("Captain", Text("consolename"));

        Assert.True(UI.Click("switch_Viewscreen"));
        Engine.Run(2);
        Assert.Equal(ShipConsole.ConsoleType.Viewscreen, console.currentDrawingConsole);
        Assert.Equal("Viewscreen", Text("consolename"));
        // The Viewscreen neither draws the helm nor takes its thrust input.
        Assert.DoesNotContain("Thrust", Screen());
        InputFeed.Axis("Thrust", 1);
        Engine.Run(5);
        Assert.Equal(0f, Thrust());
    }

    [Fact]
    public void ClickingATargetInTheListTargetsIt()
    {
        Board();
        GameObject raider = Ship("Reds/Red-Solo", "Raider", new Vector3(0, 0, 500)).gameObject;
        // 61 frames, just over a second at 60 a second, before the list must show Raider and not
        // the player's own ship Pioneer.
        Engine.Run(61);
        Assert.Contains("Raider", Text("targetNames"));
        Assert.DoesNotContain("Pioneer", Text("targetNames"));

        Assert.True(UI.Click("target_Raider"));
        Engine.Step();
        Assert.Same(raider, console.GetCurrentTarget());
        Assert.Contains("Targeted", Text("targetButtons"));
        Assert.StartsWith("Raider 4", Text("targetInfo"));
    }

    [Fact]
    public void HudShowsShipNameConsoleNameAndLog()
    {
        Board();
        console.AddLogMessage("Shields up");
        ship.GetComponent<dalvevikInterface>().SendData("l|Tactical|y|Raider");
        Engine.Run(2);
        string screen = Screen();
        Assert.Contains("Pioneer", screen);
        Assert.Contains("Captain", screen);
        Assert.Contains("Shields up", screen);
        // The interface data sent above shows on the HUD as Tactical: Targeted by Raider.
        Assert.Contains("Tactical: Targeted by Raider", screen);
    }

    [Fact]
    public void MenuOpensTheOptionsAndHidesTheHud()
    {
        Board();
        Assert.True(UI.Click("options"));
        Engine.Step();
        Assert.True(dalvevikOptions.GetSceneOptions().drawOptions);
        Engine.Run(40);
        Assert.True(UI.Click("toggleui"));
        Engine.Run(2);
        // toggleui hides all screen text until Show UI is clicked.
        Assert.Empty(UI.ScreenText());
        GUI.Click("Show UI");
        Engine.Run(2);
        Assert.Contains("Pioneer", Screen());
    }

    [Fact]
    public void TheCaptainWorksOnlyTheStationsWithoutASeat()
    {
        // In a Quintet the captain's console has no helm, so thrust input does nothing until the
        // console switches to Helm.
        Board(dalvevikInterface.InterfaceType.Quintet);
        InputFeed.Axis("Thrust", 1);
        Engine.Run(5);
        Assert.Equal(0f, Thrust());
        Assert.DoesNotContain("Thrust", Screen());

        Assert.True(UI.Click("switch_Helm"));
        Engine.Run(5);
        Assert.True(Thrust() > 0);
        Assert.Equal("helm", dalvevikGlobalVariables.GetSceneGlobalVariables().Get("consoleName"));
    }

    [Fact]
    public void SortOrdersTheTargetListByNameOrDistance()
    {
        Board();
        Ship("Reds/Red-Solo", "Zulu", new Vector3(0, 0, 300));
        Ship("Reds/Red-Solo", "Alpha", new Vector3(0, 0, 900));
        Engine.Run(61);
        Assert.True(UI.Click("sort_name"));
        Engine.Step();
        // Zulu at 300 and Alpha at 900 sort as AlphaZulu by name and ZuluAlpha by distance.
        Assert.Equal("AlphaZulu", Text("targetNames"));
        Engine.Run(40);
        Assert.True(UI.Click("sort_distance"));
        Engine.Step();
        Assert.Equal("ZuluAlpha", Text("targetNames"));
    }

}
