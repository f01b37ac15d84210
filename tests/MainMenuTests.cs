// The main menu (dalvevikMainMenu) driven as a player does: clicks and typing on its IMGUI screen, against the stand-in
// server and the in-process Photon cloud.
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using NS = dalvevikNetworkController.NetworkSystem;

public class MainMenuTests : Scene
{
    /// <summary>
    /// The globals are looked up on each read, so they follow any Engine.Reset and reopened scene.
    /// </summary>
    static dalvevikGlobalVariables global { get { return dalvevikGlobalVariables.GetSceneGlobalVariables(); } }

    // A control showing the text, or a line of a label.
    static bool Shows(string text) { return GUI.screen.Any(c => c.text.Split('\n').Contains(text)); }

    /// <summary>
    /// Shows matches whole lines only: a label "Network Status: Connected" matches that text but
    /// not "Connected". Until waits up to 120 frames by default.
    /// </summary>
    bool Until(string text, int frames = 120) { return Engine.RunUntil(() => Shows(text), frames); }

    // A click, then time for the button sound's quick tick, which holds the next click back.
    static void Click(string target)
    {
        // GUI.lastInputDelivered tells whether any control took the click; on failure, every
        // control on screen is listed.
        GUI.Click(target);
        Engine.Step();
        Assert.True(GUI.lastInputDelivered, "nothing answers to " + target + ": " + string.Join(" | ", GUI.screen));
        Engine.Run(20);
    }

    static void Type(string field, string text)
    {
        // No extra frames follow a typed entry, unlike a click; one step lets the field take the
        // text.
        GUI.Type(field, text);
        Engine.Step();
        Assert.True(GUI.lastInputDelivered, "no field " + field);
    }

    void Guest()
    {
        Click("Play as Guest");
        Assert.True(Until("Create a Ship"));
    }

    void Signup(string name)
    {
        Click("Signup");
        Type("txtLogin", name);
        Type("txtEmail", name + "@ship.example");
        Type("txtLoginPassword", "secret");
        Click("btnTxtLoginOK");
        Assert.True(Until("Create a Ship"));
    }

    // From the ship screen: a ship name, then a scenario of a group.
    void ToScenario(string shipName, string group, string scenario)
    {
        // The ship name is typed before the first ship is chosen. Each click fails the test if no
        // control with that group or scenario ID is on screen.
        Type("txtShipName", shipName);
        Click("btnChooseShip0");
        Click("btnGroup_" + group);
        Click("btnScenario_" + scenario);
        Click("Next >");
    }

    static void Remote(string room, string gameType, params dalvevikTeam[] teams)
    {
        // The room is listed with one player and its teams serialized by ToTeamList, so the menu
        // sees these ships as already playing.
        PhotonCloud.CreateRemoteRoom(room, new Hashtable { { "gameType", gameType }, { "teamList", dalvevikTeam.ToTeamList(teams) } }, 1);
    }

    public override void Dispose()
    {
        // The page source is cleared after each test, so one test's kiosk query does not reach the
        // next.
        Application.srcValue = "";
        base.Dispose();
    }

    [Fact]
    public void TheStartScreenOffersOfflinePlayAndTheMenus()
    {
        // With no network system given, the start screen connects and lists the menus. After the
        // reset, the offline system replaces them with the offline messages and Play Offline.
        Open(null, true);
        Assert.True(Until("Network Status: Connected"));
        foreach (string s in new[] { "Quintet : 1.0", "Login", "Signup", "Play as Guest", "Options", "Network Setup", "Credits", "Quit", "Your Version: 1.0" })
            Assert.True(Shows(s), s);
        // Engine.Reset keeps the data folder, so settings saved before it can be read after it.
        Engine.Reset(dataFolder);
        Open(NS.Offline, true);
        foreach (string s in new[] { "Network: Offline Mode!", "You are in offline mode.", "Play Offline", "Network Status: Offline Mode!" })
            Assert.True(Shows(s), s);
    }

    [Fact]
    public void NetworkSetupSwitchesSystemAndServerAndSavesTheLanAddress()
    {
        Open(NS.Offline, true);
        Click("Network Setup");
        // LAN with no saved address reports that in the status. Then Internet and the EU server
        // are chosen, and the padded address is saved.
        Click("btnNetworkSetupLAN");
        Assert.True(Until("Network Status: No LAN server address"));
        Click("btnNetworkSetupInternet");
        Click("EU");
        // The spaces around the address are trimmed: after the restart it is read back as
        // lan.ship.example with :5055 appended, and the server picked earlier comes back as index
        // 1.
        Type("txtLanServer", " lan.ship.example ");
        Click("btnNetworkSetupOK");
        Assert.Equal(NS.Internet, net.networkSystem);
        Assert.True(Until("Play as Guest"));
        Assert.StartsWith("app-eu", PhotonNetwork.ServerAddress);
        Engine.Reset(dataFolder); // a restart on LAN: the server and the LAN address chosen are read back
        Open(NS.LAN, true);
        Assert.True(Until("You are in LAN mode."));
        Assert.Equal(1, net.currentServer);
        Assert.Equal("lan.ship.example:5055", PhotonNetwork.ServerAddress);
    }

    [Fact]
    public void SignUpOpensTheShipScreenAndLogoutEndsTheSession()
    {
        Open(NS.Internet, true);
        Signup("Nova");
        Assert.True(Shows("Logged in as: Nova"));
        // Back shows the login state on the start screen; Logout brings Signup and Login back and
        // ends the session in gs.
        Click("< Back");
        Assert.True(Shows("You are logged in as: Nova"));
        Click("Logout");
        Assert.True(Shows("Signup") && Shows("Login"));
        Assert.False(gs.IsLoggedIn());
    }

    [Fact]
    public void LoginIsRememberedForTheNextStartAndAWrongPasswordIsShown()
    {
        Open(NS.Internet, true);
        // The account is made directly through gs and then logged out, so that the menu's own
        // Login is what is exercised.
        gs.RequestSignup("Vega", "vega@ship.example", "secret", false);
        Assert.True(Engine.RunUntil(() => gs.IsLoggedIn(), 60));
        gs.Logout();
        Click("Login");
        Type("txtLogin", "Vega");
        Type("txtLoginPassword", "wrong");
        Click("btnTxtLoginOK");
        // A wrong password shows its error until OK. On the second try, answering Yes leads the
        // restart to log in by itself.
        Assert.True(Until("Password is incorrect."));
        Click("OK");
        Assert.False(Shows("Password is incorrect."));
        Click("Login");
        Type("txtLoginPassword", "secret");
        Click("Yes");
        Click("btnTxtLoginOK");
        Assert.True(Until("Create a Ship"));
        Engine.Reset(dataFolder); // a restart: the remembered login is tried
        Open(NS.Internet, true);
        Assert.True(Until("You are logged in as: Vega"));
    }

    [Fact]
    public void PlayAsGuestOnTheInternet()
    {
        Open(NS.Internet, true);
        Guest();
        // The guest gets a generated user name, which the header shows.
        Assert.True(gs.isGuest && Shows("Logged in as: " + gs.userName));
    }

    [Fact]
    public void PlayOfflineAndPlayOnLanAreGuestsWithoutTheServer()
    {
        Open(NS.Offline, true);
        // Offline and LAN play skip the login and leave a guest; on LAN, nothing is logged in to
        // the server. The LAN address is set in preferences before Open so the LAN menu starts
        // with one.
        Click("Play Offline");
        Assert.True(Shows("Create a Ship") && gs.isGuest);
        Engine.Reset(dataFolder);
        PlayerPrefs.SetString("lanServer", "lan.ship.example");
        Open(NS.LAN, true);
        Click("Play on LAN");
        Assert.True(Shows("Create a Ship") && gs.isGuest && !gs.IsLoggedIn());
    }

    [Fact]
    public void OptionsCreditsFeedbackAndQuit()
    {
        Open(NS.Internet, true);
        Click("Options");
        Assert.True(Shows("Music volume"));
        Click("Close");
        Click("Credits");
        Assert.True(Shows("Concept, Programming and Design"));
        Click("OK");
        Signup("Lyra");
        Click("Feedback");
        Type("feedbackText", "Great game");
        Click("Send");
        // Feedback reaches the server as a report starting with feedback|name|text; Quit then sets
        // Engine.quitRequested within 120 frames.
        Assert.True(Engine.RunUntil(() => server.Reports.Any(r => r.StartsWith("feedback|Lyra|Great game")), 60));
        Click("< Back");
        Click("Quit");
        Assert.True(Engine.RunUntil(() => Engine.quitRequested, 120));
    }

    [Fact]
    public void CreateAShipRefusesReservedAndUsedNames()
    {
        // Preferences supply the ship type, shown as Davul Trio, and the name Base. Base is
        // refused, as is Corvus, already listed in the remote room; a new name with a password
        // moves on to the scenarios.
        PlayerPrefs.SetString("shipType", "Red-Trio");
        PlayerPrefs.SetString("shipName", "Base");
        Open(NS.Internet, true);
        Remote("sg_training|||", "training", new dalvevikTeam { teamName = "Corvus", captain = "Ann", shipType = "Ship-Trio" });
        Guest();
        Assert.True(Shows("Davul Trio"));
        Click("Next >");
        Assert.True(Shows("That ship name is not available."));
        Click("OK");
        Type("txtShipName", "Corvus");
        Click("Next >");
        Assert.True(Shows("That ship name is not available."));
        Click("OK");
        Type("txtShipName", "Nova");
        Type("txtShipPassword", "pw");
        Click("Next >");
        Assert.True(Shows("Choose a Scenario"));
    }

    [Fact]
    public void ScenariosByGroupWithTheUpgradeAndAccountGates()
    {
        Open(null, true);
        Guest();
        Type("txtShipName", "Nova");
        Click("Next >");
        // With no scenario chosen, Next stays on this screen, and the default group lists Training
        // but not Team War.
        Click("Next >"); // nothing chosen: Next does nothing
        Assert.True(Shows("Training") && !Shows("Team War"));
        Click("btnGroup_coop");
        Click("btnScenario_alienhunt");
        // alienhunt is marked and refused for lack of the upgrade. galaxy is refused to a guest
        // for lack of an account. After Back and Next, the playlist's tour is also refused for the
        // upgrade.
        Assert.True(Shows("Needs the upgrade."));
        Click("Next >");
        Assert.True(Shows("This scenario needs the upgrade."));
        Click("OK");
        Click("btnGroup_open");
        Click("btnScenario_galaxy");
        Click("Next >");
        Assert.True(Shows("This scenario needs an account."));
        Click("OK");
        Click("< Back");
        Assert.True(Shows("Create a Ship"));
        Click("Next >");
        Click("btnGroup_playlist");
        Click("btnScenario_tour");
        Click("Next >");
        Assert.True(Shows("This scenario needs the upgrade."));
    }

    [Fact]
    public void FactionAndShipTypeAfterTheFirstTimeHelpThenLaunchAtTheFactionsHome()
    {
        Open(NS.Offline, true);
        Click("Play Offline");
        // The first team scenario shows the captain help once and stores mainMenu_hasBeenCaptain
        // as 1.
        ToScenario("Nova", "pvp", "teamwar");
        Assert.True(Shows("First time as Captain?"));
        Click("OK");
        Assert.Equal(1, PlayerPrefs.GetInt("mainMenu_hasBeenCaptain"));
        Assert.True(Shows("Choose a ship of a team: Zurna Davul"));
        // Picking a Human ship leaves the Human Solo and the team prompt; a Davul ship clears the
        // prompt. Launch then puts the ship at 2,0, both in the room name and in the globals.
        Click("btnShipShip-Duet"); // the Humans play no team here
        Assert.True(Shows("Ship: Nova - Human Solo"));
        Click("btnShipRed-Duet");
        Assert.True(Shows("Ship: Nova - Davul Duet") && !Shows("Choose a ship of a team: Zurna Davul"));
        Click("Launch");
        Assert.True(net.InRoom());
        Assert.StartsWith("sg_teamwar|2,0|", PhotonNetwork.room.name);
        Assert.Equal("2,0", global.currentCoords);
        Assert.Equal("Red-Duet", PlayerPrefs.GetString("shipType"));
        Assert.Equal("Nova", global.Get("teamName"));
    }

    [Fact]
    public void APublicLaunchJoinsTheScenariosListedRoom()
    {
        Open(NS.Internet, true);
        // A listed training room exists, so a public launch joins it: this player becomes captain
        // of a new team, Nova, beside the existing Corvus.
        Remote("sg_training|||", "training", new dalvevikTeam { teamName = "Corvus", captain = "Ann" });
        Guest();
        ToScenario("Nova", "beginners", "training");
        Click("OK");
        Click("Launch");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        Assert.Equal("sg_training|||", PhotonNetwork.room.name);
        Assert.Equal(dalvevikNetworkController.GetPlayerName(), net.FindTeam("Nova").captain);
        Assert.Equal("Ann", net.FindTeam("Corvus").captain);
    }

    [Fact]
    public void APrivateLaunchCreatesARoomOfItsOwnWithThePassword()
    {
        Open(NS.Internet, true);
        Guest();
        // Private makes a room named sg_ plus a GUID: 32 hex digits and 4 hyphens, 36 characters.
        // The team stores the MD5 hash of the ship password.
        Type("txtShipPassword", "pw");
        ToScenario("Nova", "beginners", "training");
        Click("OK");
        Click("Private");
        Assert.True(Shows("Room: Private"));
        Click("Launch");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        Assert.Matches("^sg_[0-9a-f-]{36}$", PhotonNetwork.room.name);
        Assert.Equal(dalvevikGlobalVariables.CalculateMD5Hash("pw"), net.FindTeam("Nova").hashedPassword);
    }

    [Fact]
    public void ASignedInPlayersLaunchAndBattleAreReported()
    {
        Open(NS.Internet, true);
        Signup("Nova");
        ToScenario("Nova", "beginners", "training");
        Click("OK");
        Click("Launch");
        Assert.True(Engine.RunUntil(() => dalvevikInterface.FindByObjectID("Drone") != null, 120));
        // RemoteSendData delivers 5000 hull damage from Nova to the drone. The two server reports,
        // launch then battle, are compared in order.
        dalvevikInterface.FindByObjectID("Drone").GetComponent<dalvevikInterface>().RemoteSendData("Nova", "d", "p", "Hull", 5000f, "LocalPlayer");
        Assert.True(Engine.RunUntil(() => server.Reports.Count == 2, 120));
        Assert.Equal(new[] { "launch|Nova|Nova|Ship-Solo|Training|Human", "battle|Nova|Nova|Drone" }, server.Reports);
    }

    [Fact]
    public void AShipThatCannotBeJoinedGivesTheMenuBack()
    {
        Open(NS.Internet, true);
        Room closed = PhotonCloud.CreateRemoteRoom("sg_training|||", new Hashtable { { "gameType", "training" } }, 1);
        Guest();
        ToScenario("Nova", "beginners", "training");
        Click("OK");
        // The room is closed after the scenario is chosen but before Launch, so the join fails;
        // the status gives the reason, and Launch stays on screen.
        closed.open = false;
        Click("Launch");
        Assert.True(Until("Network Status: Could not join the ship: Game closed"));
        Assert.True(Shows("Launch") && !net.InRoom());
    }

    [Fact]
    public void JoinAShipFromTheListWithItsPasswordAtAFreeStation()
    {
        Open(NS.Internet, true);
        // The listed team carries its password's MD5 hash, and the typed password is checked
        // against it. Because a Trio has no helm seat, Engineering is taken; the globals then take
        // the team, console and ship type from the list.
        Remote("sg_training|||", "training", new dalvevikTeam { teamName = "Corvus", captain = "Ann", shipType = "Ship-Trio", hashedPassword = dalvevikGlobalVariables.CalculateMD5Hash("pw") });
        Guest();
        Assert.True(Shows("Corvus Human Trio - Training - Captain: Ann (password)"));
        Click("btnJoin1");
        Type("txtJoinPassword", "no");
        Click("btnJoinPassword");
        Assert.True(Shows("Wrong password."));
        Type("txtJoinPassword", "pw");
        Click("btnJoinPassword");
        Assert.True(Shows("Crew") && Shows("Ann"));
        Assert.DoesNotContain(GUI.screen, c => c.controlName == "btnConsolePopupHelm"); // a Trio has no helm seat
        Click("btnConsolePopupEngineering");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        Assert.Equal("sg_training|||", PhotonNetwork.room.name);
        Assert.Equal("engineering", global.Get("consoleName"));
        Assert.Equal("Corvus", global.Get("teamName"));
        Assert.Equal("Ship-Trio", global.Get("shipType"));
    }

    [Fact]
    public void TheCrewPopupOfAQuartetStaysWhenItsShipLeavesTheList()
    {
        Open(NS.Internet, true);
        // Emptying the team list while the popup is open keeps the popup up with its crew gone;
        // only its close button removes it.
        Room room = PhotonCloud.CreateRemoteRoom("sg_training|||", new Hashtable { { "gameType", "training" }, { "teamList", dalvevikTeam.ToTeamList(new[] { new dalvevikTeam { teamName = "Corvus", captain = "Ann", shipType = "Ship-Quartet" } }) } }, 1);
        Guest();
        Click("btnJoin1");
        Assert.True(Shows("Crew") && Shows("Ann"));
        room.SetCustomProperties(new Hashtable { { "teamList", "[]" } });
        Engine.Run(2);
        Assert.True(Shows("Crew") && !Shows("Ann"));
        Click("btnConsolePopupClose");
        Assert.False(Shows("Crew"));
    }

    [Fact]
    public void AKioskJoinsTheShipWithItsDeviceId()
    {
        // The page query turns on kiosk mode. desireddeviceid is URL-decoded, so %20 becomes a
        // space, and desiredconsole names the seat. Of the two listed teams with that device ID,
        // Corvus is the one joined, at the helm.
        Application.srcValue = "http://www.game.example/play?kioskmode=1&desireddeviceid=dev%207&desiredconsole=helm";
        Open(NS.Internet, true);
        Click("Play as Guest");
        Assert.True(Until("Waiting for Device") && Shows("\"dev 7\"") && Shows("helm"));
        Remote("sg_training|||", "training",
            new dalvevikTeam { teamName = "Solo", captain = "Bo", shipType = "Ship-Solo", deviceid = "dev 7" },
            new dalvevikTeam { teamName = "Corvus", captain = "Ann", shipType = "Yellow-Quartet", deviceid = "dev 7" });
        Assert.True(Engine.RunUntil(() => net.InRoom(), 30));
        Assert.Equal("Corvus", global.Get("teamName"));
        Assert.Equal("helm", global.Get("consoleName"));
    }

    [Fact]
    public void HeaderFooterOnlineUsersServersAndNews()
    {
        Open(NS.Internet, true);
        // Setting the version object to 2.0 makes the footer show it as latest beside the local
        // 1.0. News may take up to 600 frames.
        dalvevikVersion version = dalvevikVersion.GetSceneVersion();
        version.version = "2.0";
        Assert.True(Shows("Logged in as: Waiting for login...") && Shows("(waiting for server data...)"));
        Assert.True(Until("Your Version: 1.0 - Latest: 2.0"));
        Assert.True(Until(version.news, 600));
        Guest();
        Click("< Back");
        // Up to 2000 frames are allowed for the server player count to appear, with this guest
        // marked as you.
        Assert.True(Until("US Server: 1 Players", 2000) && Shows("Guest1 (you)"));
        // Sessions are split by ~~~ and fields by |. The second entry's second and third fields
        // show as a [pilot-alpha] prefix, and its last field as v0.9 after the name.
        gs.userSessionList = "Ann|||US|1.0~~~Bob|pilot|alpha|EU|0.9";
        Engine.Step();
        Assert.True(Shows("US Server: 1 Players") && Shows("Ann") && Shows("[pilot-alpha] Bob v0.9"));
        Click("Play");
        // Play opens the server list with four Switch buttons.
        Assert.Equal(4, GUI.screen.Count(c => c.text == "Switch"));
        Assert.True(Shows("EU") && Shows("Asia"));
    }

    [Fact]
    public void AChosenCustomScenarioLoadsBeforeItsLaunch()
    {
        Open(NS.Internet, true);
        // The scenario file is read from the content folder and trimmed. It is then compared with
        // the listed room's customJSON, decompressed using customJSONSize and turned back into a
        // string.
        string json = File.ReadAllText(Path.Combine(server.ContentDir, "customscenarios", "picket.json")).Trim();
        Signup("Rigel");
        Type("txtShipName", "Nova");
        Click("Next >");
        Click("btnGroup_others");
        Assert.True(Until("Picket Duty"));
        Click("btnScenario_picket");
        Click("Next >");
        Click("OK");
        Assert.True(Until("Launch"));
        Click("Launch");
        Assert.True(Engine.RunUntil(() => net.InRoom(), 10));
        RoomInfo listed = PhotonNetwork.GetRoomList().Single(r => r.name == "sg_picket|||");
        Assert.Equal(json, dalvevikGlobalVariables.GetString(dalvevikGlobalVariables.DecompressBytes((byte[])listed.customProperties["customJSON"], (int)listed.customProperties["customJSONSize"])));
    }

    [Fact]
    public void AnOpenWorldScenarioWaitsForItsSignIn()
    {
        Open(NS.Internet, true);
        Signup("Altair");
        // The open-world galaxy scenario shows its title only after the web API sign-in has
        // succeeded.
        ToScenario("Nova", "open", "galaxy");
        Assert.True(Until("Scenario: The Galaxy"));
        Assert.True(gs.webAPILoginSuccessful);
    }
}
