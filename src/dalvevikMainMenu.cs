using UnityEngine;

public partial class dalvevikMainMenu : dalvevikScene {
    // Methods
    private void DrawNetworkSettings() {
        // Clamp first: the button list can be swapped for a shorter one between frames, and every
        // joystick check below indexes it with this value.
        if (btnNetworkSettingsListIndex >= btnNetworkSettingsListCurrent.Length) {
            btnNetworkSettingsListIndex = btnNetworkSettingsListCurrent.Length - 1;
        }
        bool isPressed = false;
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
        // The joystick A press only counts for the entry the joystick cursor is on, so one press
        // activates at most one of the buttons below.
        if ((this.btnNetworkSettingsListCurrent[this.btnNetworkSettingsListIndex] == "btnNetworkSetupOffline") && joystick.AButtonPressed()) {
            isPressed = true;
        }
        // The On/Off style only shows which system is active. Pressing either one still reapplies
        // the system, resets the menu and logs out; only the Off branch plays the press sound.
        if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {
            // The control name must match the string in the joystick list so keyboard and joystick
            // focus line up with this button.
            GUI.SetNextControlName("btnNetworkSetupOffline");
            if (dalvevikUIHelper.BlueSmallButtonOn("Switch") || isPressed) {
                dalvevikNet.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Offline);
                // Offline and Internet both clear timeOffLineLeft when chosen. The LAN branches
                // below leave it as it is.
                this.timeOffLineLeft = 0f;
                this.menuIndex = 0;
                // Logout comes after SetNetworkSystem and the menuIndex reset, so the next screen
                // starts from the first menu under the newly chosen system.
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
        // One toggle button per entry in serverArray, with labels taken from serverArrayNames at
        // the same index. That array must be at least as long as serverArray.
        for (int i = 0; i < dalvevikNetworkController.serverArray.Length; i++) {
            if (i > 0) {
                GUILayout.Space(10f * xScale);
            }
            // The current server is drawn in the "on" style and its click is ignored, so
            // SetCurrentServer only runs when the server actually changes.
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
        // A copy of the style is used, so the content offset only lowers this label to line up
        // with the taller text field and leaves the shared normalText style unchanged.
        GUIStyle txtStyle = new GUIStyle(dalvevikUIHelper.normalText);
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
        // Joystick navigation runs after the whole panel is drawn, so a cursor move takes effect
        // on the next frame's button checks and not on this frame's.
        this.btnNetworkSettingsListIndex = dalvevikUIHelper.HandleJoystick(this.btnNetworkSettingsListIndex, this.btnNetworkSettingsListCurrent);
    }

    /// <summary>
    /// Modal credits panel over a half-dimmed screen. It closes on OK or on either joystick A or B,
    /// since it has no other focusable control.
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
        // On iOS the names are shown without the web addresses, and the "more info" row below is
        // left out entirely.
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
        // A or B from anywhere closes the panel. No control name or list index is needed because
        // OK is the only action.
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
    /// Draws the row of Network Setup, Options and optional Feedback buttons at the top, which
    /// slides in through optionTween.
    /// </summary>
    private void DrawOptionbuttons() {
        // Tween offset going from -100 (scaled) up to 0, so the row starts above its resting place
        // and slides down to it.
        float upLimit = this.optionTween.Float(1f, 2f, -100f * yScale, 0f);
        GUIStyle buttonStyle = dalvevikUIHelper.smallButtonOff;
        float buttonSpacingX = 30f * xScale;
        float top = 10f * yScale;
        float height = buttonStyle.fixedHeight;
        // The width is worked out from the button count so the area fits the row. For example,
        // with 200-pixel buttons and 30-pixel spacing: 4*200 + 3*30 = 890, or 3*200 + 2*30 = 660
        // on mobile, plus 230 when feedback is asked for.
        float width = (buttonStyle.fixedWidth * 4f) + (buttonSpacingX * 3f);
        if (dalvevikGlobalVariables.IsMobileDevice()) {
            width = (buttonStyle.fixedWidth * 3f) + (buttonSpacingX * 2f);
        }
        if (AskFeedback()) {
            width += (buttonStyle.fixedWidth * 1f) + buttonSpacingX;
        }
        float masterMarginTop = dalvevikUIHelper.masterTopOffset;
        // On Ouya a fixed image is drawn instead of clickable buttons, and it ignores the slide
        // offset.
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
    /// Draws whichever screen menuState selects: the start screen, the main create/join screen (or
    /// the kiosk wait screen), faction and ship-type picking, or scenario choice.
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
        // Room for the extra join button column is always added. If this total is wider than the
        // screen, the width is clamped to the screen minus a small margin.
        screenWidth += joinButtonWidth + joinButtonSpacing;
        if (screenWidth > Screen.width) {
            screenWidth = (float) (Screen.width - (8f * xScale));
            // Below 1000 pixels wide there is no room for the ship info column in the room list,
            // so it is hidden.
            if (screenWidth < 1000) {
                showShipInfo = false;
            }
        }
        float screenHeight = Screen.height;
        float verticalSlack = 10f * yScale;
        float titleHeight = 84f * yScale;
        float logoHeight = 340f * yScale;
        // The menu height is what is left after the title, the slack and the logo. For example,
        // 1080 tall at scale 1 gives 1080 - (84 + 10 + 340) = 646.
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
            // Reaching the main screen without a login or guest session sends the menu back to
            // Begin instead of drawing it.
            if (!gs.IsLoggedIn() && !gs.isGuest) {
                this.menuState = dalvevikMainMenu.MenuState.Begin;
                this.HideAllSampler();
            }
            else {
                int kiosk = dalvevikGlobalVariables.CheckInt(dalvevikGlobal.Get("kioskmode"));
                string deviceID = dalvevikGlobal.Get("desireddeviceid");
                // Kiosk mode is only active when the flag is 1 and a device id is set. Otherwise
                // the normal create/join screen is drawn.
                if ((kiosk == 1) && (deviceID != string.Empty)) {
                    // A name already in use stops any pending kiosk join, so FindDeviceID is not
                    // retried with this name.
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
                        this.FindDeviceID(name, deviceID, console);
                    }
                }
                else {
                    // The ship-type button list is picked again on every frame from the platform,
                    // so the index check below works against the list that was just drawn.
                    if (dalvevikGlobal.isOuya) {
                        this.btnShipTypeListCurrent = this.btnShipTypeListExtra;
                    }
                    else {
                        this.btnShipTypeListCurrent = this.btnShipTypeListShips;
                    }
                    GUI.color = Color.white;
                    GUILayout.BeginArea(rect);
                    GUILayout.BeginVertical(new GUILayoutOption[0]);
                    // While a join is in progress the create-ship section is hidden and only the
                    // room list is shown.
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
                        // shipTypeListIndex is not clamped here, so it must already be valid for
                        // the list chosen above.
                        if ((this.btnShipTypeListCurrent[this.shipTypeListIndex] == "btnBack") && joystick.AButtonPressed()) {
                            isPressed = true;
                        }
                        GUI.SetNextControlName("btnBack");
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
                    float topOffsetY = (480f * yScale) + (80f * yScale);
                    float bottomOffsetY = 20f * yScale;
                    if (dalvevikGlobal.isOuya) {
                        // This subtracts from the stored field on every frame on Ouya. It only
                        // stays steady if scrollViewHeight is set again before this point on each
                        // frame.
                        this.scrollViewHeight -= 100f * yScale;
                    }
                    this.roomListScrollBar.scrollRect = new Rect(regionRect.xMax - scrollBarWidth, regionRect.y + topOffsetY, scrollBarWidth, this.scrollViewHeight - bottomOffsetY);
                    // The fudge rect is the scroll bar area widened by 20 scaled pixels, giving a
                    // larger hit area than the drawn bar.
                    this.roomListScrollBar.scrollRectFudge = new Rect(this.roomListScrollBar.scrollRect);
                    this.roomListScrollBar.scrollRectFudge.width = this.roomListScrollBar.scrollRectFudge.width + (20f * xScale);
                    // The scroll bar appears once the rows plus two spare rows no longer fit. The
                    // scenario list below uses one spare row.
                    if ((this.totalRowsDisplayed + 2) > this.rowsThatFit) {
                        this.roomListScrollBar.DrawScrollBar(this.rowsThatFit, this.totalRowsDisplayed, 84f, this.xScale, this.yScale);
                    }
                }
            }
        }
        else if (this.menuState == dalvevikMainMenu.MenuState.PickShipType) {
            GUI.color = Color.white;
            float YScaleFudge = 1f;
            // Screens shorter than 700 pixels halve the vertical gaps around the ship info so it
            // still fits.
            if (Screen.height < 700) {
                YScaleFudge = 0.5f;
            }
            GUILayout.BeginArea(rect);
            float colSpacing = 360f * xScale;
            float colMarginX = 28f * xScale;
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            GUILayout.FlexibleSpace();
            // teamList is cleared before the five faction columns are drawn, which lets each
            // DrawPickShipType call fill it again on every frame.
            this.teamList = string.Empty;
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(colSpacing) });
            // Faction columns always use raceNameList indexes 0 to 4, each paired with its own
            // colour list. raceNameList must have at least five entries.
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
            if (dalvevikUIHelper.RedSmallButtonOff("< Back", false) || joystick.BButtonPressed()) {
                this.PlayButtonSelect();
                this.menuState = dalvevikMainMenu.MenuState.PickGameType;
                this.HideAllSampler();
                // Going back clears the chosen faction, so no faction is selected when this screen
                // is opened again.
                this.selectedFaction = -1;
            }
            GUILayout.FlexibleSpace();
            GUILayout.Space(20f * yScale * YScaleFudge);
            GUILayout.EndArea();
            // Help is forced open on every frame while the player has never been captain.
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
            // The scroll bar fills the menu height minus 80 scaled pixels at the top and 80 at the
            // bottom, plus another 100 on Ouya.
            float scrollBarHeight = rect.height - (bottomOffsetY + topOffsetY);
            if (dalvevikGlobal.isOuya) {
                scrollBarHeight -= 100f * yScale;
            }
            this.scenarioListScrollBar.scrollRect = new Rect(regionRect.xMax - scrollBarWidth, regionRect.y + topOffsetY, scrollBarWidth, scrollBarHeight);
            this.scenarioListScrollBar.scrollRectFudge = new Rect(this.scenarioListScrollBar.scrollRect);
            this.scenarioListScrollBar.scrollRectFudge.width = this.scenarioListScrollBar.scrollRectFudge.width + (20f * xScale);
            if ((this.totalRowsDisplayed + 1) > this.rowsThatFit) {
                this.scenarioListScrollBar.DrawScrollBar(this.rowsThatFit, this.totalRowsDisplayed, 170, this.xScale, this.yScale);
            }
        }
    }

    /// <summary>
    /// Returns the name of the first listed room whose fourth '|' field matches playlistname, and
    /// reports that room's game type. An empty name or no match gives an empty string and a null
    /// game type.
    /// </summary>
    private string FindActivePlaylist(string playlistname, out dalvevikGameType currentGameType) {
        currentGameType = null;
        if (playlistname == string.Empty) {
            return string.Empty;
        }
        // roomList must not be null here; an empty list just gives no match.
        RoomInfo[] infoArray = this.roomList;
        int i = 0;
        while (true) {
            if (i >= infoArray.Length) {
                return string.Empty;
            }
            RoomInfo room = infoArray[i];
            if (room != null) {
                string roomName = room.name;
                // Only rooms whose names start with "sg_" are considered; any other room is
                // skipped.
                if (!roomName.StartsWith("sg_")) {
                }
                else {
                    // Room names are split into fields on '|'. Index 3 holds the playlist name,
                    // and a name with fewer fields gets an empty playlist, which can never match
                    // because an empty playlistname has already returned.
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
}
