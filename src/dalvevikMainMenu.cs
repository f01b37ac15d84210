/*
 * Draws and runs the game's main menu as a Unity immediate-mode GUI: a start screen, then creating
 * or joining a ship, choosing a scenario, choosing a faction and ship type, and launching.
 * menuState picks the screen that DrawMainMenu draws on each OnGUI pass. The drawing* flags lay
 * one dialog (network setup, credits, login or help) over that screen, and the show* flags
 * together with the game service's errorPending feed a single OK prompt. Update copies the network
 * layer's room list each frame and moves from Begin to MainScreen once a login or guest session is
 * in place. A join runs DoJoining, then HandleClickedJoin (password, then station, then JoinRoom);
 * a launch runs LaunchShip, which writes the captain's choices into dalvevikGlobal before a room
 * is created or joined. Each screen keeps its own index into an array of control names;
 * HandleJoystick moves that index, and buttons compare it with their own name so the A button acts
 * as a click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class dalvevikMainMenu : dalvevikScene {
    // Fields
    MenuState menuState = MenuState.Begin;
    // The control names of each screen, in the order the joystick moves through them.
    int menuIndex;
    /// <summary>
    /// Set by code outside this listing; the lists below show how the start screen's entries change
    /// with login state: offline, logged in (adds Logout) and not logged in (adds Login and Signup
    /// ahead of Play).
    /// </summary>
    string[] currentMenuList;
    /// <summary>
    /// Offline mode has no account entries, so Play leads the list.
    /// </summary>
    string[] btnListOfflineMode = { "btnPlay", "btnOptions", "btnNetworkSettings", "btnCredits" };
    string[] btnListLoggedIn = { "btnPlay", "btnLogout", "btnOptions", "btnNetworkSettings", "btnCredits" };
    string[] btnListNotLoggedIn = { "btnLogin", "btnSignup", "btnPlay", "btnOptions", "btnNetworkSettings", "btnCredits" };
    /// <summary>
    /// Follows the order of the rows in DrawNetworkSettings, with OK last. The server buttons have
    /// no entry here, so joystick navigation passes over them.
    /// </summary>
    string[] btnNetworkSettingsListCurrent = { "btnNetworkSetupOffline", "btnNetworkSetupInternet", "btnNetworkSetupLAN", "btnNetworkSetupOK" };
    /// <summary>
    /// Clamped at the start of DrawNetworkSettings so the lookups there stay inside the array.
    /// </summary>
    int btnNetworkSettingsListIndex;
    /// <summary>
    /// Points at one of the two lists below; signup differs only by the e-mail field between the
    /// login name and the password.
    /// </summary>
    string[] btnLoginScreenListCurrent;
    string[] btnLoginScreenListLogin = { "btnTxtLogin", "btnTxtPassword", "btnTxtLoginRemember", "btnTxtLoginCancel", "btnTxtLoginOK" };
    string[] btnLoginScreenListSignup = { "btnTxtLogin", "btnTxtEmail", "btnTxtPassword", "btnTxtLoginRemember", "btnTxtLoginCancel", "btnTxtLoginOK" };
    int btnLoginScreenListIndex;
    /// <summary>
    /// Used off Ouya, where ship name and password are plain text fields named to match these
    /// entries.
    /// </summary>
    string[] btnShipTypeListShips = { "txtShipName", "txtShipPassword", "btnChooseShip0", "btnBack" };
    /// <summary>
    /// The Ouya variant names button-style text fields instead. Both lists have four entries, so
    /// shipTypeListIndex stays valid when DrawMainMenu switches between them.
    /// </summary>
    string[] btnShipTypeListExtra = { "btnTxtShipName", "btnTxtShipPassword", "btnChooseShip0", "btnBack" };
    string[] btnShipTypeListCurrent;
    int shipTypeListIndex;
    /// <summary>
    /// The joystick list OnGUI uses on the PickShipType screen.
    /// </summary>
    string[] launchMenu = { "btnLaunch", "btnBack" };
    int launchMenuIndex;
    /// <summary>
    /// OnGUI draws at most one of these dialogs per frame, checking network settings, credits,
    /// login (any of the three login flags) and help in that order.
    /// </summary>
    bool drawingNetworkSettings, drawingCredits, drawingLogin, drawingSignup, drawingExtraLogin, drawingHelp;
    /// <summary>
    /// Each true flag gives a prompt in PromptText; the OK button of that prompt clears all five
    /// together.
    /// </summary>
    bool showNameInUse, showNeedsUpgrade, showNeedsAccount, showNoScenario, showShipNameInUse;
    /// <summary>
    /// clickedJoin means a join is being set up in HandleClickedJoin; joining means a room is being
    /// joined or created, and while it is set OnGUI shows only the joining message.
    /// </summary>
    bool joining, clickedJoin, justClickedSignupLogin, firstPass, shortTop, triedQueryString, privateRoom, rememberMe, waitingForWebAPI;
    /// <summary>
    /// newsTicker starts at 1 and Update lowers it by 30 per second, clamped to 0..1, so it reaches
    /// 0 about a thirtieth of a second after it is last raised.
    /// </summary>
    float webAPIOverTimeLeft, timeOffLineLeft, scrollViewHeight, newsTicker = 1f;
    /// <summary>
    /// selectedFaction is -1 while no team matches the chosen ship; hasBeenCaptain is read from
    /// PlayerPrefs at Start, and 0 opens help on the ship type screen.
    /// </summary>
    int shipCount, totalRowsDisplayed, rowsThatFit, userListRows, newsPos, hasBeenCaptain, tempPasswordStatus, selectedFaction = -1;
    /// <summary>
    /// Replaced each Update with dalvevikNet.roomList; the room list, kiosk and playlist searches
    /// all read this copy.
    /// </summary>
    RoomInfo[] roomList;
    string[] shipTypeRacePrefix = { "Ship", "Alien", "Yellow", "Red", "Green", "Blue" };
    // Each faction's ship types, one per crew size.
    string[] whiteList = ShipTypes("Ship"), yellowList = ShipTypes("Yellow"), redList = ShipTypes("Red"), greenList = ShipTypes("Green"), blueList = ShipTypes("Blue");
    /// <summary>
    /// Rebuilt on every frame of PickShipType from the races that screen offers, space-separated,
    /// for the warning in DrawShipInfo.
    /// </summary>
    string teamList = string.Empty;
    /// <summary>
    /// One scroll bar each for the room list, the scenario list and the user list; their rects are
    /// set again every frame before drawing.
    /// </summary>
    dalvevikScrollBar roomListScrollBar = new dalvevikScrollBar(), scenarioListScrollBar = new dalvevikScrollBar(), userListScrollBar = new dalvevikScrollBar();
    /// <summary>
    /// Created in Awake; DrawOptionbuttons takes its vertical offset from it.
    /// </summary>
    dalvevikTween optionTween;
    dalvevikVersion version;
    /// <summary>
    /// currentSelectedGameType is the scenario picked on PickGameType. LaunchShip reads the
    /// scenario name and custom JSON from roomGameType.
    /// </summary>
    dalvevikGameType currentSelectedGameType, roomGameType;
    /// <summary>
    /// The scenario group shown on PickGameType; "yours" and "others" are the custom groups handled
    /// in DrawGameTypeCustom.
    /// </summary>
    string currentGameTypeGroup = "beginners";
    /// <summary>
    /// shipTypeSelected holds a bare type name such as "Yellow-Duet", because ChooseShipType strips
    /// any resource path. joiningPhrase is the text OnGUI shows while joining.
    /// </summary>
    string shipName = string.Empty, shipPassword = string.Empty, shipTypeSelected = string.Empty, joiningPhrase = string.Empty;
    string txtLogin = string.Empty, txtPassword = string.Empty, txtEmail = string.Empty;
    // The ship picked to join (DoJoining).
    string joinConsole, joinTeamName, joinRoomName, joinShipType, joinHashedPassword, joinPassword;
    /// <summary>
    /// Set with the other join fields in DoJoining; HandleClickedJoin uses its id and custom JSON
    /// for the final join.
    /// </summary>
    dalvevikGameType joinGameType;

    // Methods
    private void DrawNetworkSettings() {
        // If the stored index is past the end of the list, it moves to the last entry, OK.
        if (btnNetworkSettingsListIndex >= btnNetworkSettingsListCurrent.Length) {
            btnNetworkSettingsListIndex = btnNetworkSettingsListCurrent.Length - 1;
        }
        // Recomputed for each row: true only when the joystick focus is on that row's control name
        // and A was pressed this frame.
        bool isPressed = false;
        // The whole screen is dimmed before the 1100 by 1100 (scaled) panel is drawn centred on
        // it.
        dalvevikUIHelper.BlackOut(0.5f);
        float width = 1100f * xScale;
        float height = 1100f * yScale;
        Texture2D image = dalvevikUIHelper.roundRectGrid;
        Color color = dalvevikUIHelper.colorBlue;
        GUIStyle textStyle = dalvevikUIHelper.normalTextCentered;
        GUIStyle textStyle2 = dalvevikUIHelper.normalTextCentered;
        Color buttonColor = dalvevikUIHelper.colorBlue;
        buttonColor.a = 0.8f;
        Rect optionsRect = new Rect((Screen.width / 2) - (width / 2f), (Screen.height / 2) - (height / 2f), width, height);
        GUI.color = buttonColor;
        GUI.DrawTexture(optionsRect, image, ScaleMode.StretchToFill);
        GUI.color = Color.white;
        GUILayout.BeginArea(optionsRect);
        GUILayout.Space(40f * yScale);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.FlexibleSpace();
        dalvevikUIHelper.GUILayoutLabel("Network Setup", dalvevikUIHelper.largeHeading);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        float offline = 80f * xScale;
        float offlineY = 80f * yScale;
        GUILayout.Space(offlineY);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(offline);
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        dalvevikUIHelper.GUILayoutLabel("Offline", dalvevikUIHelper.normalText);
        GUILayout.Space(5f * yScale);
        GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        dalvevikUIHelper.GUILayoutLabel("Just you. Absolutely no networking.", dalvevikUIHelper.smallText);
        GUI.color = Color.white;
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        isPressed = false;
        // A joystick press on a row counts the same as clicking its Switch button.
        if ((this.btnNetworkSettingsListCurrent[this.btnNetworkSettingsListIndex] == "btnNetworkSetupOffline") && joystick.AButtonPressed()) {
            isPressed = true;
        }
        // The system already in use is drawn with the "on" style. Pressing it still sets the
        // system again and logs out, but plays no press sound.
        if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {
            GUI.SetNextControlName("btnNetworkSetupOffline");
            if (dalvevikUIHelper.BlueSmallButtonOn("Switch") || isPressed) {
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Offline);
                // Each switch puts the start screen's focus back on its first entry and calls
                // Logout, even when the chosen system is the one already in use.
                this.timeOffLineLeft = 0f;
                this.menuIndex = 0;
                this.Logout();
            }
        }
        else {
            GUI.SetNextControlName("btnNetworkSetupOffline");
            if (dalvevikUIHelper.BlueSmallButtonOff("Switch") || isPressed) {
                this.PlayButtonPress();
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Offline);
                this.timeOffLineLeft = 0f;
                this.menuIndex = 0;
                this.Logout();
            }
        }
        GUILayout.EndVertical();
        GUILayout.Space(offline);
        GUILayout.EndHorizontal();
        GUILayout.Space(offlineY);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(offline);
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        dalvevikUIHelper.GUILayoutLabel("Internet", dalvevikUIHelper.normalText);
        GUILayout.Space(5f * yScale);
        GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        dalvevikUIHelper.GUILayoutLabel("Play with everyone everywhere!", dalvevikUIHelper.smallText);
        GUI.color = Color.white;
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        isPressed = false;
        if ((this.btnNetworkSettingsListCurrent[this.btnNetworkSettingsListIndex] == "btnNetworkSetupInternet") && joystick.AButtonPressed()) {
            isPressed = true;
        }
        if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Internet) {
            GUI.SetNextControlName("btnNetworkSetupInternet");
            if (dalvevikUIHelper.BlueSmallButtonOn("Switch") || isPressed) {
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
                this.timeOffLineLeft = 0f;
                this.menuIndex = 0;
                this.Logout();
            }
        }
        else {
            GUI.SetNextControlName("btnNetworkSetupInternet");
            if (dalvevikUIHelper.BlueSmallButtonOff("Switch") || isPressed) {
                this.PlayButtonPress();
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
                this.timeOffLineLeft = 0f;
                this.menuIndex = 0;
                this.Logout();
            }
        }
        GUILayout.EndVertical();
        GUILayout.Space(offline);
        GUILayout.EndHorizontal();
        GUILayout.Space(20f * yScale);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(offline);
        // One button per server, with 10 px (scaled) gaps. The current server is drawn "on" and
        // clicking it does nothing; any other one calls SetCurrentServer with its index.
        for (int i = 0; i < dalvevikNetworkController.serverArray.Length; i++) {
            if (i > 0) {
                GUILayout.Space(10f * xScale);
            }
            if (i == dalvevikNet.currentServer) {
                dalvevikUIHelper.GreenButton(dalvevikNetworkController.serverArrayNames[i], dalvevikUIHelper.superSmallButtonOnWide, true, optionsRect);
            }
            else if (dalvevikUIHelper.GreenButton(dalvevikNetworkController.serverArrayNames[i], dalvevikUIHelper.superSmallButtonOffWide, true, optionsRect)) {
                this.SetCurrentServer(i);
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.Space(offlineY);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(offline);
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        dalvevikUIHelper.GUILayoutLabel("Local Network", dalvevikUIHelper.normalText);
        GUILayout.Space(5f * yScale);
        GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        dalvevikUIHelper.GUILayoutLabel("Requires download/install of separate server.", dalvevikUIHelper.smallText);
        GUI.color = Color.white;
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        isPressed = false;
        if ((this.btnNetworkSettingsListCurrent[this.btnNetworkSettingsListIndex] == "btnNetworkSetupLAN") && joystick.AButtonPressed()) {
            isPressed = true;
        }
        if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN) {
            GUI.SetNextControlName("btnNetworkSetupLAN");
            if (dalvevikUIHelper.BlueSmallButtonOn("Switch") || isPressed) {
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.LAN);
                this.menuIndex = 0;
                this.Logout();
            }
        }
        else {
            GUI.SetNextControlName("btnNetworkSetupLAN");
            if (dalvevikUIHelper.BlueSmallButtonOff("Switch") || isPressed) {
                this.PlayButtonPress();
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.LAN);
                this.menuIndex = 0;
                this.Logout();
            }
        }
        GUILayout.EndVertical();
        GUILayout.Space(offline);
        GUILayout.EndHorizontal();
        GUILayout.Space(20f * yScale);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(offline);
        GUIStyle txtStyle = new GUIStyle(dalvevikUIHelper.normalText);
        // The label is moved down 14 px (scaled) within its style, beside the taller text field
        // that follows.
        txtStyle.contentOffset = new Vector2(0f, 14f * yScale);
        dalvevikUIHelper.GUILayoutLabel(dalvevikUIHelper.LanguageFilter("Address") + ": ", txtStyle);
        GUILayout.Space(20f * xScale);
        // The LAN address is written straight back into dalvevikNet on every frame as it is typed.
        // It is only saved to PlayerPrefs when OK is pressed.
        dalvevikNet.lanServer = this.TextField(dalvevikNet.lanServer, dalvevikUIHelper.largeTextField, 500f * xScale, optionsRect, "txtLanServer", false);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUI.color = Color.white;
        GUI.color = Color.white;
        GUILayout.Space(40f * yScale);
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.FlexibleSpace();
        isPressed = false;
        if ((this.btnNetworkSettingsListCurrent[this.btnNetworkSettingsListIndex] == "btnNetworkSetupOK") && joystick.AButtonPressed()) {
            isPressed = true;
        }
        GUI.SetNextControlName("btnNetworkSetupOK");
        // OK closes the dialog and puts the start screen's focus back on its first entry.
        if (dalvevikUIHelper.GreenMediumButton("OK", optionsRect) || isPressed) {
            this.PlayButtonSelect();
            this.menuIndex = 0;
            this.drawingNetworkSettings = false;
            // The address is trimmed only in the saved copy. The live value in dalvevikNet keeps
            // any surrounding spaces until the menu is loaded again.
            PlayerPrefs.SetString("lanServer", dalvevikNet.lanServer.Trim());
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(40f * yScale);
        GUILayout.EndArea();
        // Joystick navigation runs after the rows are drawn, so a moved index changes which button
        // answers to A from the next frame on.
        this.btnNetworkSettingsListIndex = dalvevikUIHelper.HandleJoystick(this.btnNetworkSettingsListIndex, this.btnNetworkSettingsListCurrent);
    }

    /// <summary>
    /// Modal credits panel of 940 by 940 (scaled). On iOS the web addresses and the "more info"
    /// line are left out.
    /// </summary>
    private void DrawCredits() {
        bool isiOS = dalvevikGlobalVariables.IsIOS();
        dalvevikUIHelper.BlackOut(0.5f);
        float width = 940f * xScale;
        float height = 940f * yScale;
        Texture2D image = dalvevikUIHelper.roundRectGrid;
        Color color = dalvevikUIHelper.colorBlue;
        GUIStyle textStyle = dalvevikUIHelper.normalTextCentered;
        GUIStyle textStyle2 = dalvevikUIHelper.normalTextCentered;
        Color buttonColor = dalvevikUIHelper.colorBlue;
        buttonColor.a = 0.8f;
        Rect optionsRect = new Rect((Screen.width / 2) - (width / 2f), (Screen.height / 2) - (height / 2f), width, height);
        GUI.color = buttonColor;
        GUI.DrawTexture(optionsRect, image, ScaleMode.ScaleAndCrop);
        GUI.color = Color.white;
        GUILayout.BeginArea(optionsRect);
        GUILayout.Space(40f * yScale);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.FlexibleSpace();
        dalvevikUIHelper.GUILayoutLabel("Credits", dalvevikUIHelper.largeHeading);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(40f * yScale);
        dalvevikUIHelper.GUILayoutLabel("Concept, Programming and Design", textStyle);
        GUILayout.Space(5f * yScale);
        GUI.color = color;
        if (isiOS) {
            dalvevikUIHelper.GUILayoutLabel("Alex R. Morgan", textStyle2);
        } 
        else {
            dalvevikUIHelper.GUILayoutLabel("Alex R. Morgan - www.morgan.example", textStyle2);
        }
        GUI.color = Color.white;
        GUILayout.Space(40f * yScale);
        dalvevikUIHelper.GUILayoutLabel("Music", textStyle);
        GUILayout.Space(5f * yScale);
        GUI.color = color;
        if (isiOS) {
            dalvevikUIHelper.GUILayoutLabel("Sam Porter", textStyle2);
        }
        else {
            dalvevikUIHelper.GUILayoutLabel("Sam Porter - www.porter.example", textStyle2);
        }
        GUI.color = Color.white;
        GUILayout.Space(40f * yScale);
        dalvevikUIHelper.GUILayoutLabel("Special Thanks", textStyle);
        GUILayout.Space(5f * yScale);
        GUI.color = color;
        dalvevikUIHelper.GUILayoutLabel("Ana, Ben, Cole, Dana, Eli, Faye, Gus, Hana", textStyle2);
        dalvevikUIHelper.GUILayoutLabel("Ivo, Jade, Kai, Lena, Milo", textStyle2);
        dalvevikUIHelper.GUILayoutLabel("Nora, Otto, Pia and Quinn", textStyle2);
        dalvevikUIHelper.GUILayoutLabel("Rhys Tallon (for the turret models)", textStyle2);
        GUI.color = Color.white;
        GUILayout.Space(40f * yScale);
        if (isiOS) {

        }
        else {
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            GUI.color = Color.grey;
            GUILayout.FlexibleSpace();
            dalvevikUIHelper.GUILayoutLabel("For more info: ", textStyle2);
            GUILayout.Space(20f * xScale);
            GUI.color = Color.white;
            dalvevikUIHelper.GUILayoutLabel("www.studio.example", textStyle2);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.FlexibleSpace();
        // The credits have no joystick list, so A and B both close the panel wherever the focus
        // is, as does clicking OK.
        if ((dalvevikUIHelper.GreenMediumButton("OK", optionsRect) || joystick.AButtonPressed()) || joystick.BButtonPressed()) {
            this.PlayButtonSelect();
            this.drawingCredits = false;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(40f * yScale);
        GUILayout.EndArea();
    }

    /// <summary>
    /// The bar of option buttons at the top of every screen except Begin. Its width is four buttons
    /// and three gaps, or three and two on mobile, plus one button and one gap when feedback is
    /// asked for. Example with fixedWidth 200 and a gap of 30 (xScale 1): 4×200 + 3×30 = 890, 660
    /// on mobile, and 230 more with Feedback.
    /// </summary>
    private void DrawOptionbuttons() {
        // The tween gives the bar's offset from its hidden position (-100 px scaled) to 0, which
        // slides the bar in from above.
        float upLimit = this.optionTween.Float(1f, 2f, -100f * yScale, 0f);
        GUIStyle buttonStyle = dalvevikUIHelper.smallButtonOff;
        float buttonSpacingX = 30f * xScale;
        float top = 10f * yScale;
        float height = buttonStyle.fixedHeight;
        float width = (buttonStyle.fixedWidth * 4f) + (buttonSpacingX * 3f);
        if (dalvevikGlobalVariables.IsMobileDevice()) {
            width = (buttonStyle.fixedWidth * 3f) + (buttonSpacingX * 2f);
        }
        if (AskFeedback()) {
            width += (buttonStyle.fixedWidth * 1f) + buttonSpacingX;
        }
        float masterMarginTop = dalvevikUIHelper.masterTopOffset;
        // Ouya draws a single image of its controller options in place of the buttons, centred at
        // the same top margin.
        if (dalvevikGlobal.isOuya) {
            Texture2D image = dalvevikUIHelper.ouyaOptionsMenu;
            Rect ouyaOptionsRect = new Rect(0f, 0f, ((Texture) image).width * this.xScale, ((Texture) image).height * this.yScale);
            ouyaOptionsRect.x = (Screen.width / 2) - (ouyaOptionsRect.width / 2f);
            ouyaOptionsRect.y += top + masterMarginTop + dalvevikUIHelper.masterMarginTop;
            GUI.DrawTexture(ouyaOptionsRect, image);
        }
        else {
            Color buttonColor = dalvevikUIHelper.colorBlue;
            buttonColor.a = 0.8f;
            GUI.color = buttonColor;
            GUI.color = Color.white;
            // Centred horizontally. Its top is the 10 px margin plus the tween offset and
            // masterTopOffset, and masterMarginTop is added on the next line.
            Rect optionsRect = new Rect((Screen.width / 2) - (width / 2f), (top + upLimit) + masterMarginTop, width, height);
            optionsRect.y += dalvevikUIHelper.masterMarginTop;
            GUILayout.BeginArea(optionsRect);
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            GUILayout.FlexibleSpace();
            GUILayout.Space(buttonSpacingX);
            if (dalvevikUIHelper.BlueButton("Network Setup", buttonStyle, true, optionsRect)) {
                this.PlayButtonPress();
                this.drawingNetworkSettings = true;
            }
            GUILayout.Space(buttonSpacingX);
            if (dalvevikUIHelper.BlueButton("Options", buttonStyle, true, optionsRect)) {
                this.PlayButtonPress();
                options.drawOptions = true;
            }
            if (AskFeedback()) {
                GUILayout.Space(buttonSpacingX);
                // The false argument is passed only for this button, unlike the two above.
                if (dalvevikUIHelper.BlueButton("Feedback", buttonStyle, false, optionsRect)) {
                    this.PlayButtonPress();
                    options.ShowFeedback();
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// Draws the screen of menuState inside a rect centred horizontally under the title. Its width
    /// is 1920 px (scaled), 200 more on Ouya, plus one Join button and its gap. If that is wider
    /// than the screen it shrinks to the screen width less 8 px, and ship details are dropped below
    /// 1000 px. Example with xScale 1 and a Join button 200 wide: 1920 + 200 + 20 = 2140. On a 1280
    /// screen that gives 1272 (details kept); on a 960 screen it gives 952 (details hidden).
    /// </summary>
    private void DrawMainMenu() {
        string name = dalvevikNetworkController.GetPlayerName();
        float screenWidth = 1920f * xScale;
        if (dalvevikGlobal.isOuya) {
            screenWidth += 200f * xScale;
        }
        bool showShipInfo = false;
        float leftWidth = 480f * xScale;
        float joinButtonSpacing = 20f * xScale;
        float joinButtonWidth = dalvevikUIHelper.superSmallButtonOffWide.fixedWidth;
        showShipInfo = true;
        screenWidth += joinButtonWidth + joinButtonSpacing;
        if (screenWidth > Screen.width) {
            screenWidth = (float) (Screen.width - (8f * xScale));
            if (screenWidth < 1000) {
                showShipInfo = false;
            }
        }
        // The height is the screen less the title (84), slack (10) and logo (340), all scaled; the
        // rect starts below the title and slack. Example with yScale 1 and a 1080 screen: height
        // 646, top 94.
        float screenHeight = Screen.height;
        float verticalSlack = 10f * yScale;
        float titleHeight = 84f * yScale;
        float logoHeight = 340f * yScale;
        screenHeight -= (titleHeight + verticalSlack) + logoHeight;
        float menuOffsetHeight = titleHeight + verticalSlack;
        Rect rect = new Rect((Screen.width / 2) - (screenWidth / 2f), menuOffsetHeight, screenWidth, screenHeight);
        Rect background = new Rect(rect);
        background.x = 0f;
        background.width = (float) Screen.width;
        Texture image = dalvevikUIHelper.blackTex;
        GUI.color = new Color(1f, 1f, 1f, 0.6f);
        GUI.color = Color.white;
        if (this.menuState == dalvevikMainMenu.MenuState.Begin) {
            this.DrawBeginning();
        }
        else if (this.menuState == dalvevikMainMenu.MenuState.MainScreen) {
            // MainScreen needs a login or a guest session; without one the menu drops back to
            // Begin.
            if (!gs.IsLoggedIn() && !gs.isGuest) {
                this.menuState = dalvevikMainMenu.MenuState.Begin;
                this.HideAllSampler();
            }
            else {
                // Kiosk mode is on when "kioskmode" is 1 and a desired device id is set. In that
                // mode the ship is found by device id rather than picked from the list.
                int kiosk = dalvevikGlobalVariables.CheckInt(dalvevikGlobal.Get("kioskmode"));
                string deviceID = dalvevikGlobal.Get("desireddeviceid");
                if ((kiosk == 1) && (deviceID != string.Empty)) {
                    // A player name already in use raises its prompt and stops any join in
                    // progress.
                    if (this.NameInUse(name)) {
                        this.showNameInUse = true;
                        this.joining = false;
                        this.clickedJoin = false;
                    }
                    else if ((this.clickedJoin && (this.webAPIOverTimeLeft <= 0f)) && (gs.errorPending == string.Empty)) {
                        Rect kioskRect = new Rect(rect);
                        kioskRect.y += 100f * yScale;
                        GUILayout.BeginArea(rect);
                        this.HandleClickedJoin(kioskRect);
                        GUILayout.EndArea();
                    }
                    else {
                        GUIStyle centerStyle = new GUIStyle(dalvevikUIHelper.largeHeading);
                        centerStyle.alignment = TextAnchor.UpperCenter;
                        GUILayout.BeginArea(rect);
                        GUILayout.Space(120f * yScale);
                        string console = dalvevikGlobal.Get("desiredconsole");
                        dalvevikUIHelper.GUILayoutLabel("<color=" + UIHelper.GetConsoleColor(console) + ">" + console + "</color>", centerStyle);
                        GUILayout.Space(60f * yScale);
                        dalvevikUIHelper.GUILayoutLabel("<color=#aaaaaa>Waiting for Device</color>", centerStyle);
                        GUILayout.Space(60f * yScale);
                        dalvevikUIHelper.GUILayoutLabel("\"" + deviceID + "\"", centerStyle);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndArea();
                        // Called on every frame of the wait, so the search for the device's ship
                        // repeats until it succeeds.
                        this.FindDeviceID(name, deviceID, console);
                    }
                }
                else {
                    // Chosen every frame, before the ship fields read btnShipTypeListCurrent with
                    // the current index.
                    if (dalvevikGlobal.isOuya) {
                        this.btnShipTypeListCurrent = this.btnShipTypeListExtra;
                    }
                    else {
                        this.btnShipTypeListCurrent = this.btnShipTypeListShips;
                    }
                    GUI.color = Color.white;
                    GUILayout.BeginArea(rect);
                    GUILayout.BeginVertical(new GUILayoutOption[0]);
                    // While a join is being set up the create section is left out, and
                    // DrawRoomList shows the join steps in place of the list.
                    if (!this.clickedJoin) {
                        this.DrawHeader("Create a Ship");
                        GUILayout.Space(18f * yScale);
                        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                        GUILayout.FlexibleSpace();
                        GUILayout.BeginVertical(new GUILayoutOption[0]);
                        this.DrawShipNameEntry(rect);
                        GUILayout.Space(30f * yScale);
                        this.DrawShipPasswordEntry(rect);
                        GUILayout.EndVertical();
                        GUILayout.Space(60f * xScale);
                        GUILayout.BeginVertical(new GUILayoutOption[0]);
                        GUILayout.Space(100f * yScale);
                        this.DrawShipTypeEntry(false, rect);
                        GUILayout.Space(24f * yScale);
                        bool isPressed = false;
                        if ((this.btnShipTypeListCurrent[this.shipTypeListIndex] == "btnBack") && joystick.AButtonPressed()) {
                            isPressed = true;
                        }
                        GUI.SetNextControlName("btnBack");
                        // Back works by joystick focus with A, by B anywhere on this screen, or by
                        // a click, and returns to Begin.
                        if ((dalvevikUIHelper.RedSmallButtonOff("< Back", false) || isPressed) || joystick.BButtonPressed()) {
                            this.PlayButtonSelect();
                            this.menuState = dalvevikMainMenu.MenuState.Begin;
                            this.HideAllSampler();
                        }
                        GUILayout.FlexibleSpace();
                        GUILayout.EndVertical();
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }
                    GUILayout.Space(10f * yScale);
                    this.DrawHeader("Join a Ship");
                    this.DrawRoomList(rect, showShipInfo);
                    GUI.color = Color.white;
                    if (dalvevikGlobal.isOuya && ((this.roomList != null) && (this.shipCount != 0))) {
                        GUILayout.Space(20f * yScale);
                        dalvevikUIHelper.GUILayoutLabel("Use Right Stick to select a ship. <color=" + dalvevikUIHelper.colorBlueHex + ">Press</color> Right Stick to join!", dalvevikUIHelper.normalTextCentered);
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndVertical();
                    GUILayout.EndArea();
                    Rect regionRect = new Rect(rect);
                    float scrollBarWidth = 40f * xScale;
                    // The bar sits at the right edge of the rect, 560 px (scaled) below its top.
                    // Its height is the scroll view height DrawRoomList set this frame, less 20
                    // px.
                    float topOffsetY = (480f * yScale) + (80f * yScale);
                    float bottomOffsetY = 20f * yScale;
                    if (dalvevikGlobal.isOuya) {
                        // On Ouya this lowers the height only after DrawRoomList has used it, so
                        // only the bar gets shorter; DrawRoomList sets the value again on the next
                        // frame.
                        this.scrollViewHeight -= 100f * yScale;
                    }
                    this.roomListScrollBar.scrollRect = new Rect(regionRect.xMax - scrollBarWidth, regionRect.y + topOffsetY, scrollBarWidth, this.scrollViewHeight - bottomOffsetY);
                    this.roomListScrollBar.scrollRectFudge = new Rect(this.roomListScrollBar.scrollRect);
                    this.roomListScrollBar.scrollRectFudge.width = this.roomListScrollBar.scrollRectFudge.width + (20f * xScale);
                    // The bar appears once the rows plus two exceed what fits. Example: with 5
                    // rows fitting, 3 ships give 5 (no bar) and 4 ships give 6 (bar). 84 is the
                    // row height in unscaled pixels.
                    if ((this.totalRowsDisplayed + 2) > this.rowsThatFit) {
                        this.roomListScrollBar.DrawScrollBar(this.rowsThatFit, this.totalRowsDisplayed, 84f, this.xScale, this.yScale);
                    }
                }
            }
        }
        else if (this.menuState == dalvevikMainMenu.MenuState.PickShipType) {
            GUI.color = Color.white;
            // On screens under 700 px tall the gaps around the ship details are halved.
            float YScaleFudge = 1f;
            if (Screen.height < 700) {
                YScaleFudge = 0.5f;
            }
            GUILayout.BeginArea(rect);
            float colSpacing = 360f * xScale;
            float colMarginX = 28f * xScale;
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            GUILayout.FlexibleSpace();
            this.teamList = string.Empty;
            // Five faction columns, each 360 px (scaled) wide, pair race names 0 to 4 with the
            // white, yellow, red, green and blue ship lists.
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            this.DrawHeader(dalvevikGlobalVariables.raceNameList[0]);
            this.DrawPickShipType(rect, dalvevikGlobalVariables.raceNameList[0], this.whiteList);
            GUILayout.EndVertical();
            GUILayout.Space(colMarginX);
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            this.DrawHeader(dalvevikGlobalVariables.raceNameList[1]);
            this.DrawPickShipType(rect, dalvevikGlobalVariables.raceNameList[1], this.yellowList);
            GUILayout.EndVertical();
            GUILayout.Space(colMarginX);
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            this.DrawHeader(dalvevikGlobalVariables.raceNameList[2]);
            this.DrawPickShipType(rect, dalvevikGlobalVariables.raceNameList[2], this.redList);
            GUILayout.EndVertical();
            GUILayout.Space(colMarginX);
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            this.DrawHeader(dalvevikGlobalVariables.raceNameList[3]);
            this.DrawPickShipType(rect, dalvevikGlobalVariables.raceNameList[3], this.greenList);
            GUILayout.EndVertical();
            GUILayout.Space(colMarginX);
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            this.DrawHeader(dalvevikGlobalVariables.raceNameList[4]);
            this.DrawPickShipType(rect, dalvevikGlobalVariables.raceNameList[4], this.blueList);
            GUILayout.EndVertical();
            GUILayout.Space(colMarginX);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(40f * xScale);
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            GUILayout.BeginVertical(new GUILayoutOption[0]);
            GUIStyle separatorStyle = new GUIStyle(dalvevikUIHelper.mediumHeading);
            separatorStyle.fixedHeight = 2f * yScale;
            separatorStyle.normal.background = dalvevikUIHelper.blueTex;
            GUI.color = new Color(1f, 1f, 1f, 0.5f);
            dalvevikUIHelper.GUILayoutLabel(" ", separatorStyle);
            GUI.color = Color.white;
            GUILayout.Space(20f * yScale * YScaleFudge);
            this.DrawShipInfo(rect);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.Space(24f * yScale * YScaleFudge);
            GUI.SetNextControlName("btnBack");
            // Back goes to the scenario list and clears the faction, so a race must be chosen
            // again after the next scenario.
            if (dalvevikUIHelper.RedSmallButtonOff("< Back", false) || joystick.BButtonPressed()) {
                this.PlayButtonSelect();
                this.menuState = dalvevikMainMenu.MenuState.PickGameType;
                this.HideAllSampler();
                this.selectedFaction = -1;
            }
            GUILayout.FlexibleSpace();
            GUILayout.Space(20f * yScale * YScaleFudge);
            GUILayout.EndArea();
            // A player who has never captained gets the help dialog; the flag is set again on
            // every frame of this screen.
            if (this.hasBeenCaptain == 0) {
                this.drawingHelp = true;
            }
        }
        else if (this.menuState == dalvevikMainMenu.MenuState.PickGameType) {
            GUI.color = Color.white;
            GUILayout.BeginArea(rect);
            this.DrawGameTypeList(rect);
            GUILayout.EndArea();
            Rect regionRect = new Rect(rect);
            float scrollBarWidth = 40f * xScale;
            float topOffsetY = 80f * yScale;
            float bottomOffsetY = 80f * yScale;
            // The scenario bar spans the rect less 80 px (scaled) top and bottom, and is 100 px
            // shorter on Ouya. Example: a 646 px rect at yScale 1 gives 486.
            float scrollBarHeight = rect.height - (bottomOffsetY + topOffsetY);
            if (dalvevikGlobal.isOuya) {
                scrollBarHeight -= 100f * yScale;
            }
            this.scenarioListScrollBar.scrollRect = new Rect(regionRect.xMax - scrollBarWidth, regionRect.y + topOffsetY, scrollBarWidth, scrollBarHeight);
            this.scenarioListScrollBar.scrollRectFudge = new Rect(this.scenarioListScrollBar.scrollRect);
            this.scenarioListScrollBar.scrollRectFudge.width = this.scenarioListScrollBar.scrollRectFudge.width + (20f * xScale);
            // The bar appears once the rows plus one exceed what fits, with a 170 px (unscaled)
            // row height.
            if ((this.totalRowsDisplayed + 1) > this.rowsThatFit) {
                this.scenarioListScrollBar.DrawScrollBar(this.rowsThatFit, this.totalRowsDisplayed, 170, this.xScale, this.yScale);
            }
        }
    }

    /// <summary>
    /// Finds a listed scenario room that plays the given playlist. Its name has the form
    /// "sg_…|scenario|creator|playlist", split on '|'. It returns the room name and sets the game
    /// type from the room's "gameType" property. An empty playlist name, or no match, returns an
    /// empty string and a null type. Example: "sg_1|Patrol|host|Tour" has the playlist "Tour".
    /// </summary>
    private string FindActivePlaylist(string playlistname, out dalvevikGameType currentGameType) {
        currentGameType = null;
        if (playlistname == string.Empty) {
            return string.Empty;
        }
        RoomInfo[] infoArray = this.roomList;
        int i = 0;
        while (true) {
            if (i >= infoArray.Length) {
                return string.Empty;
            }
            RoomInfo room = infoArray[i];
            // Null rooms and names without the "sg_" prefix are skipped. A name with fewer than
            // four fields leaves the playlist empty, so it cannot match a non-empty one.
            if (room != null) {
                string roomName = room.name;
                if (!roomName.StartsWith("sg_")) {
                }
                else {
                    string[] nameArray = roomName.Split(new char[] { '|' });
                    string scenarioName = string.Empty;
                    string creator = string.Empty;
                    string roomPlaylistName = string.Empty;
                    if (nameArray.Length > 1) {
                        scenarioName = nameArray[1];
                    }
                    if (nameArray.Length > 2) {
                        creator = nameArray[2];
                    }
                    if (nameArray.Length > 3) {
                        roomPlaylistName = nameArray[3];
                    }
                    if (roomPlaylistName == playlistname) {
                        string gameTypeString = dalvevikNetProp.GetRoomProperty(room, "gameType");
                        currentGameType = dalvevikGlobal.GetGameType(gameTypeString);
                        return roomName;
                    }
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Scene lookups and the version come first. btnShipTypeListCurrent starts on the non-Ouya list
    /// so that OnGUI's joystick handling has an array before the first MainScreen frame.
    /// </summary>
    void Awake() {
        FindSceneObjects();
        version = dalvevikVersion.GetSceneVersion();
        optionTween = new dalvevikTween();
        btnShipTypeListCurrent = btnShipTypeListShips;
    }

    // The saved settings come back first; the remembered login is tried a frame later, once the scene's services have
    // started (the network system among them).
    IEnumerator Start() {
        // With nothing saved, the LAN address keeps the network controller's own value; the ship
        // type falls back to the first size of the "Ship" list.
        dalvevikNet.lanServer = PlayerPrefs.GetString("lanServer", dalvevikNet.lanServer);
        shipName = PlayerPrefs.GetString("shipName", string.Empty);
        ChooseShipType(PlayerPrefs.GetString("shipType", whiteList[0]));
        hasBeenCaptain = PlayerPrefs.GetInt("mainMenu_hasBeenCaptain", 0);
        txtLogin = PlayerPrefs.GetString("txtLogin", string.Empty);
        // A saved login name turns "remember me" on.
        rememberMe = txtLogin != string.Empty;
        TryQueryString();
        yield return null;
        if (gs.GetRememberMeKey() != string.Empty) {
            gs.AutoLogin();
        }
    }

    private float userListTimeLeft;

    void Update() {
        // Refreshed every frame, before anything below or in OnGUI reads the list.
        roomList = dalvevikNet.roomList;
        // The online users panel reads the game service's session list, asked for again every 30 s.
        userListTimeLeft -= Time.deltaTime;
        if ((userListTimeLeft <= 0f) && (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Internet)) {
            userListTimeLeft = 30f;
            gs.RequestChatList();
        }
        newsTicker = Mathf.Clamp01(newsTicker - (Time.deltaTime * 30f));
        // A login, signup, guest or offline play that went through opens the ship screen.
        if (justClickedSignupLogin && (menuState == MenuState.Begin) && (gs.IsLoggedIn() || gs.isGuest)) {
            justClickedSignupLogin = false;
            menuState = MenuState.MainScreen;
        }
        // A room that could not be created or joined gives the menu back.
        if (joining && !dalvevikNet.InRoom() && (PhotonNetwork.connectionStateDetailed != PeerState.Joining)) {
            joining = false;
        }
    }

    // The menu stays until its room is joined. A dialog or prompt that is up takes the clicks from the screen under it.
    void OnGUI() {
        // The scale comes first because every size below is multiplied by xScale or yScale.
        GetScale();
        if (joining || dalvevikNet.InRoom()) {
            if (joining) {
                dalvevikUIHelper.CenteredMessage(dalvevikUIHelper.LanguageFilter(joiningPhrase) + "...");
            }
            return;
        }
        string prompt = PromptText();
        // The screen under a dialog, prompt or extra login is drawn with its controls disabled.
        // GUI.enabled is restored before the dialogs, so only they take input.
        GUI.enabled = !Overlay() && !drawingExtraLogin && (prompt == string.Empty);
        DrawTopOfScreen();
        if (menuState != MenuState.Begin) {
            DrawOptionbuttons();
        }
        DrawMainMenu();
        if (menuState == MenuState.Begin) {
            DrawUserList();
        }
        if (menuState == MenuState.MainScreen) {
            DrawServerList();
        }
        if ((menuState == MenuState.Begin) || (menuState == MenuState.MainScreen)) {
            DrawNews();
        }
        DrawFooter();
        // Only one joystick list moves per frame: the launch list on PickShipType and the ship
        // list on the other screens except Begin.
        if (menuState == MenuState.PickShipType) {
            launchMenuIndex = dalvevikUIHelper.HandleJoystick(launchMenuIndex, launchMenu);
        }
        else if (menuState != MenuState.Begin) {
            shipTypeListIndex = dalvevikUIHelper.HandleJoystick(shipTypeListIndex, btnShipTypeListCurrent);
        }
        GUI.enabled = true;
        if (drawingNetworkSettings) {
            DrawNetworkSettings();
        }
        else if (drawingCredits) {
            DrawCredits();
        }
        else if (drawingLogin || drawingSignup || drawingExtraLogin) {
            DrawLoginScreen();
        }
        else if (drawingHelp) {
            DrawHelp();
        }
        // The prompt is drawn last, so it sits above any dialog.
        if ((prompt != string.Empty) && (dalvevikUIHelper.Message(dalvevikUIHelper.LanguageFilter(prompt), true, dalvevikUIHelper.LanguageFilter("OK"), string.Empty) == UIHelper.MessageResults.OK)) {
            // OK clears a pending game-service error first and leaves the show* flags alone, so an
            // error and a flag at the same time take two OK presses.
            if (gs.errorPending != string.Empty) {
                gs.errorPending = string.Empty;
            }
            else {
                showNameInUse = showNeedsUpgrade = showNeedsAccount = showNoScenario = showShipNameInUse = false;
            }
        }
    }

    // The prompt to show: an error from the game service first, then the show* flags; empty for none.
    string PromptText() {
        if (gs.errorPending != string.Empty) return gs.errorPending;
        if (showNameInUse) return "Your player name is already in use.";
        if (showNeedsUpgrade) return "This scenario needs the upgrade.";
        if (showNeedsAccount) return "This scenario needs an account.\nPlease log in or sign up.";
        if (showNoScenario) return "That ship flies a scenario you do not have.";
        if (showShipNameInUse) return "That ship name is not available.\nPlease choose another.";
        return string.Empty;
    }

    /// <summary>
    /// Builds one type name per InterfaceType enum name, in the enum's value order, as "race-Name".
    /// Example: race "Red" and a name "Duet" give "Red-Duet". The array comes fresh from GetNames,
    /// so it is filled in place.
    /// </summary>
    static string[] ShipTypes(string race) {
        string[] sizes = System.Enum.GetNames(typeof(dalvevikInterface.InterfaceType));
        for (int i = 0; i < sizes.Length; i++) {
            sizes[i] = race + "-" + sizes[i];
        }
        return sizes;
    }

    // "Yellow-Duet" (or "Yellows/Yellow-Duet") gives "Duet".
    static string CrewSize(string shipType) {
        // With no '-', IndexOf gives -1 and the whole string is returned. The first '-' is used,
        // so "Yellows/Yellow-Duet" also gives "Duet".
        return shipType.Substring(shipType.IndexOf('-') + 1);
    }

    string ShipTypeName(string shipType) {
        // The race of the type's colour, a space, then its crew size, as shown in the room list
        // and the ship details.
        return dalvevikGlobalVariables.ColorToRace(shipType) + " " + CrewSize(shipType);
    }

    // The ship type to launch: a name such as "Yellow-Duet", or a resource path ("Yellows/Yellow-Duet").
    void ChooseShipType(string shipType) {
        // LastIndexOf gives -1 when there is no '/', so a bare name is kept whole. The global
        // "shipType" is later read by LaunchShip.
        shipTypeSelected = shipType.Substring(shipType.LastIndexOf('/') + 1);
        dalvevikGlobal.Set("shipType", shipTypeSelected);
    }

    // A race-team scenario's faction is the race of the chosen ship; -1 when no team of that race plays.
    void SetFactionByRace() {
        // Needs currentSelectedGameType set. Array.IndexOf gives -1 when the chosen ship's race is
        // not among the scenario's teams.
        selectedFaction = System.Array.IndexOf(currentSelectedGameType.teamNameList, dalvevikGlobalVariables.ColorToRace(shipTypeSelected));
    }

    // Whether a ship type seats a console, as ShipConsole seats a crew of its size.
    bool HasConsole(string shipType, string console) {
        // crewSeats is indexed by player count minus one. Padding with spaces makes only whole
        // words match, ignoring case. Example: seats "Captain Helm" and console "helm" match
        // through " helm "; "hel" would not.
        string seats = ShipConsole.crewSeats[dalvevikGlobalVariables.NameToNumberOfPlayers(CrewSize(shipType)) - 1];
        return (" " + seats + " ").ToLower().Contains(" " + console.ToLower() + " ");
    }

    // The menu shows no ship previews (samplers) here, so there is nothing to hide.
    void HideAllSampler() {
    }

    void SetCurrentServer(int index) {
        // The press sound plays before the network controller switches servers.
        PlayButtonPress();
        dalvevikNet.SetCurrentServer(index);
    }

    void DrawShipNameEntry(Rect containerRect) {
        dalvevikUIHelper.GUILayoutLabel("Ship Name", dalvevikUIHelper.smallHeading);
        GUILayout.Space(10f * yScale);
        if (dalvevikGlobal.isOuya) {
            // On Ouya the field is a button whose joystick focus comes from the current list
            // entry; elsewhere a text field named "txtShipName" matches the list entry.
            shipName = ButtonTextField(shipName, "btnTxtShipName", btnShipTypeListCurrent[shipTypeListIndex], 450f * xScale, false, containerRect);
        }
        else {
            shipName = TextField(shipName, dalvevikUIHelper.largeTextField, 500f * xScale, containerRect, "txtShipName", false);
        }
    }

    void DrawShipPasswordEntry(Rect containerRect) {
        dalvevikUIHelper.GUILayoutLabel("Ship Password (optional)", dalvevikUIHelper.smallHeading);
        GUILayout.Space(10f * yScale);
        if (dalvevikGlobal.isOuya) {
            shipPassword = ButtonTextField(shipPassword, "btnTxtShipPassword", btnShipTypeListCurrent[shipTypeListIndex], 450f * xScale, true, containerRect);
        }
        else {
            // The true argument is passed only for the password field, as in the Ouya branch.
            shipPassword = TextField(shipPassword, dalvevikUIHelper.largeTextField, 500f * xScale, containerRect, "txtShipPassword", true);
        }
    }

    // The ship type last chosen (it is chosen again with its faction after the scenario), and Next, which takes a ship
    // with a free name on to the scenarios. Locked or without a name, Next is faded and does nothing.
    void DrawShipTypeEntry(bool locked, Rect containerRect) {
        dalvevikUIHelper.GUILayoutLabel("Ship Type", dalvevikUIHelper.smallHeading);
        dalvevikUIHelper.GUILayoutLabel(ShipTypeName(shipTypeSelected), dalvevikUIHelper.normalText);
        GUILayout.Space(24f * yScale);
        // A joystick press counts only while the focus is on Next.
        bool isPressed = (btnShipTypeListCurrent[shipTypeListIndex] == "btnChooseShip0") && joystick.AButtonPressed();
        bool ready = !locked && (shipName.Trim() != string.Empty);
        if (!ready) {
            GUI.color = new Color(1f, 1f, 1f, 0.3f);
        }
        GUI.SetNextControlName("btnChooseShip0");
        // ready is checked after the click, so a faded Next plays no sound and changes nothing.
        if ((dalvevikUIHelper.GreenButton("Next >", dalvevikUIHelper.smallButtonOff, true, containerRect) || isPressed) && ready) {
            PlayButtonSelect();
            // The trimmed name is kept, so it is what is checked, launched and saved.
            shipName = shipName.Trim();
            // A name is refused when it is unavailable or already in use by another ship; either
            // case gives the same prompt.
            if (ShipNameUnavailable(shipName) || ShipNameInUse(shipName)) {
                showShipNameInUse = true;
            }
            else {
                menuState = MenuState.PickGameType;
                HideAllSampler();
            }
        }
        GUI.color = Color.white;
    }

    // "Join a Ship": each ship of the listed rooms with its type, scenario and captain, and a Join button. A picked ship
    // is joined through HandleClickedJoin.
    void DrawRoomList(Rect containerRect, bool showShipInfo) {
        // While a join is being set up, its steps take the place of the list.
        if (clickedJoin) {
            HandleClickedJoin(containerRect);
            return;
        }
        shipCount = 0;
        // The scroll view is the rect height less 560 px (scaled). rowsThatFit is how many 84 px
        // rows fit, rounded down. Example: 646 at yScale 1 gives 86, so 1 row.
        scrollViewHeight = containerRect.height - (560f * yScale);
        rowsThatFit = (int)(scrollViewHeight / (84f * yScale));
        roomListScrollBar.listScroll = GUILayout.BeginScrollView(roomListScrollBar.listScroll, false, false, GUIStyle.none, GUIStyle.none, GUILayout.Height(scrollViewHeight));
        // Every team of every "sg_" room becomes one row. shipCount counts them and numbers the
        // Join controls from 1.
        foreach (RoomInfo room in roomList) {
            if (!room.name.StartsWith("sg_")) continue;
            dalvevikGameType gt = RoomScenario(room);
            foreach (dalvevikTeam team in dalvevikTeam.FromTeamList(dalvevikNetProp.GetRoomProperty(room, "teamList"))) {
                shipCount++;
                string info = team.teamName + " <color=#888888>" + ShipTypeName(team.shipType);
                if (showShipInfo) {
                    info += " - " + ((gt == null) ? "?" : gt.gameName) + " - Captain: " + team.captain;
                }
                if (team.hashedPassword != string.Empty) {
                    info += " (password)";
                }
                GUILayout.BeginHorizontal();
                dalvevikUIHelper.GUILayoutLabel(info + "</color>", dalvevikUIHelper.normalText);
                GUILayout.FlexibleSpace();
                GUI.SetNextControlName("btnJoin" + shipCount);
                // Join does nothing for a room whose scenario is unknown, though the button is
                // still drawn.
                if (dalvevikUIHelper.GreenButton("Join", dalvevikUIHelper.superSmallButtonOffWide, true, containerRect) && (gt != null)) {
                    PlayButtonSelect();
                    DoJoining(string.Empty, team.teamName, gt, room.name, team.shipType, team.hashedPassword);
                }
                GUILayout.EndHorizontal();
            }
        }
        if (shipCount == 0) {
            dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("(no ships to join on this server yet)") + "</color>", dalvevikUIHelper.normalText);
        }
        GUILayout.EndScrollView();
        // Tells DrawMainMenu how many rows there are, for its scroll bar check.
        totalRowsDisplayed = shipCount;
    }

    // The scenario a room flies: a known one, or the custom scenario in its "customJSON", which is then kept (SetDetails).
    dalvevikGameType RoomScenario(RoomInfo room) {
        dalvevikGameType gt = dalvevikGlobal.GetGameType(dalvevikNetProp.GetRoomProperty(room, "gameType"));
        int size = dalvevikNetProp.GetRoomPropertyAsInt(room, "customJSONSize");
        // A known game type wins. A room with no custom JSON size gives null, which the list shows
        // as "?".
        if ((gt != null) || (size == 0)) return gt;
        gt = new dalvevikGameType();
        // The byte array is decompressed to the stored size, read as a string and parsed. The
        // details are passed to the game service each time the room is drawn.
        gt.ParseCustomScenario(dalvevikGlobalVariables.GetString(dalvevikGlobalVariables.DecompressBytes(dalvevikNetProp.GetRoomPropertyAsByteArray(room, "customJSON"), size)));
        gs.SetDetails(gt.id, gt.customJSON);
        return gt;
    }

    // Picks a ship to join, from the room list or by a kiosk's device id (with its console). HandleClickedJoin then asks
    // for its password and a station, and joins.
    void DoJoining(string console, string teamName, dalvevikGameType gt, string roomName, string shipType, string hashedPassword) {
        // Both checks run before any join state changes, so a refused ship leaves the menu as it
        // was and only raises its prompt.
        if (gt.requiresUpgrade && !IsUpgraded()) {
            showNeedsUpgrade = true;
            return;
        }
        if (gt.requiresAccount && gs.isGuest) {
            showNeedsAccount = true;
            return;
        }
        joinConsole = console;
        joinTeamName = teamName;
        joinGameType = gt;
        joinRoomName = roomName;
        joinShipType = shipType;
        joinHashedPassword = hashedPassword;
        // tempPasswordStatus: 0 not tried yet, 1 right, 2 wrong.
        joinPassword = string.Empty;
        tempPasswordStatus = 0;
        clickedJoin = true;
    }

    /// <summary>
    /// Runs every frame of a join, in three steps: the ship password (when the ship has one), then
    /// a station when none was given, then the join itself. Kiosk joins arrive with a console
    /// already set and skip the station step.
    /// </summary>
    void HandleClickedJoin(Rect containerRect) {
        if ((joinHashedPassword != string.Empty) && (tempPasswordStatus != 1)) {
            DrawHeader(dalvevikUIHelper.LanguageFilter("Ship Password") + ": " + joinTeamName);
            if (tempPasswordStatus == 2) {
                dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Wrong password.") + "</color>", dalvevikUIHelper.normalText);
            }
            GUILayout.BeginHorizontal();
            joinPassword = TextField(joinPassword, dalvevikUIHelper.largeTextField, 500f * xScale, containerRect, "txtJoinPassword", true);
            GUILayout.Space(20f * xScale);
            GUI.SetNextControlName("btnJoinPassword");
            if (dalvevikUIHelper.GreenButton("OK", dalvevikUIHelper.smallButtonOff, true, containerRect) || joystick.AButtonPressed()) {
                PlayButtonSelect();
                // The typed password is MD5-hashed and compared with the ship's stored hash. A
                // wrong one shows the red line and the step stays open. A press of A anywhere in
                // this step also counts as OK.
                tempPasswordStatus = (dalvevikGlobalVariables.CalculateMD5Hash(joinPassword) == joinHashedPassword) ? 1 : 2;
            }
            GUILayout.Space(20f * xScale);
            GUI.SetNextControlName("btnJoinCancel");
            if (dalvevikUIHelper.RedSmallButtonOff("Cancel", false) || joystick.BButtonPressed()) {
                CancelJoin();
            }
            GUILayout.EndHorizontal();
        }
        else if (joinConsole == string.Empty) {
            // The crew popup's type is the ship's player count minus one. Example: a crew size
            // whose player count is 2 gives InterfaceType value 1.
            dalvevikInterface.InterfaceType crew = (dalvevikInterface.InterfaceType)(dalvevikGlobalVariables.NameToNumberOfPlayers(CrewSize(joinShipType)) - 1);
            // DrawJoinSeat draws each station row. A chosen station sets joinConsole, and the last
            // step runs on the next frame.
            dalvevikUIHelper.DisplayConsoleSwitchesPopup(crew, DrawJoinSeat, CancelJoin, FindJoinTeam(), false, true);
        }
        else {
            // The game start reads these globals; the console name is stored in lower case.
            dalvevikGlobal.Set("teamName", joinTeamName);
            dalvevikGlobal.Set("shipType", joinShipType);
            dalvevikGlobal.Set("consoleName", joinConsole.ToLower());
            dalvevikGlobal.Set("gameType", joinGameType.id);
            dalvevikNet.SetScenarioDetails(joinGameType.id, joinGameType.customJSON, joinTeamName);
            clickedJoin = false;
            // clickedJoin is cleared and joining set, so OnGUI shows the "Joining" message until
            // the room is entered or Update sees the join fail.
            joining = true;
            joiningPhrase = "Joining";
            dalvevikNet.JoinRoom(joinRoomName);
        }
    }

    // A station row of the crew popup: Join when the ship seats that station and nobody holds it.
    void DrawJoinSeat(string controlName, ShipConsole.ConsoleType consoleType, string playerName) {
        // A station someone already holds, or one this ship type does not seat, gets no Join
        // button.
        if ((playerName != string.Empty) || !HasConsole(joinShipType, consoleType.ToString())) return;
        GUI.SetNextControlName(controlName);
        if (dalvevikUIHelper.BlueSmallButtonOff("Join")) {
            PlayButtonSelect();
            joinConsole = consoleType.ToString();
        }
    }

    void CancelJoin() {
        // Only the flag is cleared; the other join fields keep their values until DoJoining writes
        // them again.
        clickedJoin = false;
    }

    dalvevikTeam FindJoinTeam() {
        foreach (RoomInfo room in roomList) {
            // The team is looked up in the current copy of the room list; null when that room is
            // no longer listed.
            if (room.name == joinRoomName) return dalvevikTeam.FindTeam(dalvevikNetProp.GetRoomProperty(room, "teamList"), joinTeamName);
        }
        return null;
    }

    // Launch (DrawLaunchButton): this player captains the new ship. The game start reads it from the global settings
    // (teamName, shipType, consoleName, gameType).
    void CreateRoom(string roomName) {
        LaunchShip();
        // Each "GUID" in the name becomes a new Guid, so every launch asks for a room name not
        // used before.
        dalvevikNet.CreateRoom(roomName.Replace("GUID", System.Guid.NewGuid().ToString()));
    }

    void JoinRoom(string roomName) {
        // Same captain setup as CreateRoom, but joins the named room.
        LaunchShip();
        dalvevikNet.JoinRoom(roomName);
    }

    void LaunchShip() {
        dalvevikGlobal.Set("teamName", shipName);
        dalvevikGlobal.Set("consoleName", "captain");
        // Stored as an MD5 hash, the same form HandleClickedJoin compares against; an empty
        // password stays empty, meaning none.
        dalvevikGlobal.Set("hashedPassword", (shipPassword == string.Empty) ? string.Empty : dalvevikGlobalVariables.CalculateMD5Hash(shipPassword));
        // The scenario id comes from the global "gameType" and the custom JSON from roomGameType,
        // which must be set by now.
        dalvevikNet.SetScenarioDetails(dalvevikGlobal.Get("gameType"), roomGameType.customJSON, shipName);
        // The race sent with the launch is the one of the chosen ship type.
        gs.RequestLaunch(shipName, dalvevikGlobal.Get("shipType"), roomGameType.gameName, dalvevikGlobalVariables.ColorToRace(dalvevikGlobal.Get("shipType")));
        // Setting joining hands the screen to OnGUI's joining message.
        joining = true;
    }

    // The faction and ship type screen: one column per faction with a button per crew size, the chosen one drawn on. A
    // race-team scenario offers only its teams' races (collected in teamList).
    void DrawPickShipType(Rect containerRect, string raceName, string[] shipTypes) {
        // A scenario that is not a race-team one offers every race; a race-team scenario offers
        // only the races named in its team list.
        bool offered = (currentSelectedGameType.teamType != "race") || (System.Array.IndexOf(currentSelectedGameType.teamNameList, raceName) >= 0);
        if (offered) {
            teamList += raceName + " ";
        }
        else {
            // A column that is not offered is faded, and its buttons are still drawn but do
            // nothing.
            GUI.color = new Color(1f, 1f, 1f, 0.3f);
        }
        foreach (string shipType in shipTypes) {
            GUILayout.Space(10f * yScale);
            GUI.SetNextControlName("btnShip" + shipType);
            // The chosen type is drawn "on" in its column.
            GUIStyle style = (shipType == shipTypeSelected) ? dalvevikUIHelper.superSmallButtonOnWide : dalvevikUIHelper.superSmallButtonOffWide;
            if (dalvevikUIHelper.GreenButton(CrewSize(shipType), style, true, containerRect) && offered) {
                PlayButtonSelect();
                ChooseShipType(shipType);
                // The faction follows the ship's race, so changing ship type can also change or
                // clear the team.
                SetFactionByRace();
            }
        }
        GUI.color = Color.white;
    }

    // Under the factions: the scenario, the ship and its type, a public or private room, and Launch.
    void DrawShipInfo(Rect containerRect) {
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("Scenario") + ":</color> " + currentSelectedGameType.gameName, dalvevikUIHelper.normalText);
        dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("Ship") + ":</color> " + shipName + " - " + ShipTypeName(shipTypeSelected), dalvevikUIHelper.normalText);
        // With more than one team and no matching faction, a red line lists the races on offer.
        if ((currentSelectedGameType.numberOfTeams > 1) && (selectedFaction < 0)) {
            dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Choose a ship of a team") + ": " + teamList.Trim() + "</color>", dalvevikUIHelper.normalText);
        }
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("Room") + ":</color> " + (privateRoom ? "Private" : "Public"), dalvevikUIHelper.normalText);
        GUILayout.Space(10f * xScale);
        // The room's label above is drawn before the toggle, so a change shows on the next frame.
        privateRoom = dalvevikUIHelper.Toggle(privateRoom, "Private", "Public", containerRect);
        GUILayout.Space(30f * xScale);
        GUILayout.BeginVertical();
        // The "GUID" room name is turned into a new Guid when the room is created.
        DrawLaunchButton(containerRect, "GUID", "Launch", dalvevikUIHelper.smallButtonOff);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    // A scenario group of the left column, drawn on while chosen. Choosing "others" fetches the custom scenario list.
    void DrawGameTypeGroupSelector(string group, string title, string subtitle) {
        GUI.SetNextControlName("btnGroup_" + group);
        if (currentGameTypeGroup == group) {
            // The chosen group is drawn "on" and clicking it does nothing.
            dalvevikUIHelper.BlueSmallButtonOn(title);
        }
        else if (dalvevikUIHelper.BlueSmallButtonOff(title)) {
            PlayButtonPress();
            currentGameTypeGroup = group;
            // A new group starts its scenario list at the top.
            scenarioListScrollBar.JumpTo(0);
            if (group == "others") {
                gs.RequestCustomScenarioList();
            }
        }
        GUI.color = Color.grey;
        dalvevikUIHelper.GUILayoutLabel(subtitle, dalvevikUIHelper.smallText);
        GUI.color = Color.white;
        GUILayout.Space(10f * yScale);
    }

    // A scenario row: its name (drawn on while selected; a click selects it), then its teams, playlist and needs.
    void DrawGameType(dalvevikGameType gt, bool showRequirements) {
        bool selected = (currentSelectedGameType != null) && (currentSelectedGameType.id == gt.id);
        GUI.SetNextControlName("btnScenario_" + gt.id);
        // The row is drawn with an empty container rect. Clicking the scenario already selected
        // does nothing.
        if (dalvevikUIHelper.GreenButton(gt.gameName, selected ? dalvevikUIHelper.superSmallButtonOnWide : dalvevikUIHelper.superSmallButtonOffWide, false, new Rect()) && !selected) {
            PlayButtonPress();
            currentSelectedGameType = gt;
        }
        string notes = string.Empty;
        // Example: 3 teams and a playlist of 4 give "3 teams. A playlist of 4 scenarios."
        if (gt.numberOfTeams > 1) {
            notes += gt.numberOfTeams + " teams. ";
        }
        if (gt.playlist.Count > 0) {
            notes += "A playlist of " + gt.playlist.Count + " scenarios. ";
        }
        // Requirement notes are added only when the caller asks for them.
        if (showRequirements && gt.requiresUpgrade) {
            notes += "Needs the upgrade. ";
        }
        if (showRequirements && gt.requiresAccount) {
            notes += "Needs an account. ";
        }
        GUI.color = Color.grey;
        dalvevikUIHelper.GUILayoutLabel(notes.Trim(), dalvevikUIHelper.smallText);
        GUI.color = Color.white;
        GUILayout.Space(20f * yScale);
    }

    // "yours": the custom games this player loaded (a GM script's customgame line); "others": the game service's custom
    // scenarios, whose details come when one is chosen (Next).
    void DrawGameTypeCustom(string group) {
        // Counts the rows drawn, for the scenario scroll bar and the "(none yet)" line.
        totalRowsDisplayed = 0;
        if ((group == "yours") && (gs.customList != null)) {
            foreach (dalvevikGameType gt in gs.customList) {
                totalRowsDisplayed++;
                DrawGameType(gt, true);
            }
        }
        if ((group == "others") && (gs.customScenarios != null)) {
            foreach (object o in gs.customScenarios) {
                // Each entry is read as a dictionary with "id" and "name" keys.
                Dictionary<string, object> d = o as Dictionary<string, object>;
                dalvevikGameType gt = dalvevikGlobal.GetGameType(dalvevikGameType.GetString(d, "id"));
                // An id already known reuses the full game type. Otherwise a placeholder carries
                // only the id, the name and the "custom" category.
                if (gt == null) {
                    gt = new dalvevikGameType();
                    gt.id = dalvevikGameType.GetString(d, "id");
                    gt.gameName = dalvevikGameType.GetString(d, "name");
                    gt.category = "custom";
                }
                totalRowsDisplayed++;
                DrawGameType(gt, false);
            }
        }
        if (totalRowsDisplayed == 0) {
            dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("(none yet)") + "</color>", dalvevikUIHelper.normalText);
        }
    }

    // On to the factions and ship types. An open-world scenario (web API map) first waits for its sign-in.
    void SwitchToPickShip() {
        // The wait is needed only when the scenario has a map that uses the web API and the game
        // service's web API login has not yet succeeded.
        waitingForWebAPI = (currentSelectedGameType.map != null) && currentSelectedGameType.map.useWebAPI && !gs.webAPILoginSuccessful;
        // While waiting, CheckWebAPILogin calls this again once the login succeeds.
        if (waitingForWebAPI) return;
        menuState = MenuState.PickShipType;
        HideAllSampler();
    }

    // While an open-world scenario waits for its sign-in: on to the ships once in, or its own login when refused.
    void CheckWebAPILogin() {
        if (!waitingForWebAPI) return;
        dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("Signing in to") + " " + currentSelectedGameType.gameName + "...</color>", dalvevikUIHelper.smallText);
        if (gs.webAPILoginSuccessful) {
            SwitchToPickShip();
        }
        else if (gs.errorPending != string.Empty) {
            // A refusal opens the extra login dialog. The same error also appears as the pending
            // prompt in OnGUI.
            drawingExtraLogin = true;
        }
    }

    // The scenarios a short list offers: the built-in ones this player can start now.
    List<dalvevikGameType> MakeGameTypeList() {
        List<dalvevikGameType> list = new List<dalvevikGameType>();
        foreach (dalvevikGameType gt in dalvevikGlobal.gameTypes) {
            // A scenario is kept unless it needs the upgrade this player lacks, or an account
            // while playing as a guest.
            if ((!gt.requiresUpgrade || IsUpgraded()) && (!gt.requiresAccount || !gs.isGuest)) {
                list.Add(gt);
            }
        }
        return list;
    }

    /// <summary>
    /// The short scenario list in its own area. Requirement notes are left off, since
    /// MakeGameTypeList has already dropped what this player cannot start.
    /// </summary>
    void DrawPickGameTypeShort(Rect containerRect, List<dalvevikGameType> list) {
        GUILayout.BeginArea(containerRect);
        DrawHeader("Choose a Scenario");
        foreach (dalvevikGameType gt in list) {
            DrawGameType(gt, false);
        }
        GUILayout.EndArea();
    }
}
