/*
 * Finds a networked room whose team belongs to a given device and either joins it or raises a
 * prompt flag, and draws the immediate-mode GUI of the first menu, the top banner, the online user
 * list, the server switcher, the news ticker and section headers. The drawing methods are called
 * on each GUI pass, so each one lays out its rectangles from xScale, yScale and the screen size
 * and handles clicks or joystick A presses in the same call. Fields such as menuIndex,
 * currentMenuList, the show prompt flags, the scroll bar and the news position carry state from
 * frame to frame and to the rest of the class. The user list and the server list both read
 * gs.userSessionList, which is split into records on "~~~" and into fields on '|'.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityExtension;



public partial class dalvevikMainMenu : dalvevikScene{

	/// <summary>
	/// Scans roomList for a team registered to deviceid that can take the player at desiredconsole,
	/// then either calls DoJoining or sets one of the prompt flags. The first team that matches
	/// deviceid and passes the seat checks ends the search, whether it joins, shows a prompt or is
	/// refused for a name in use.
	/// </summary>
	private void FindDeviceID(string playerName, string deviceid, string desiredconsole) {
		if (roomList == null) return;
		// While any prompt flag is set, the search does nothing, so a prompt that is showing is
		// not replaced or repeated until its flag is cleared.
		if (showNameInUse) return;
		if (showNeedsUpgrade) return;
		if (showNeedsAccount) return;
		if (showNoScenario) return;

		foreach(RoomInfo r in roomList) {
			if (r == null) continue;
			string rn = r.name;
			// Only rooms whose name starts with "sg_" are searched. Every other room is skipped.
			if (!rn.StartsWith("sg_")) continue;
			string teamList = dalvevikNetProp.GetRoomProperty(r, "teamList");
			string gameType = dalvevikNetProp.GetRoomProperty(r, "gameType");
			int customJSONSize = dalvevikNetProp.GetRoomPropertyAsInt(r, "customJSONSize");
			// A room without a teamList property has no teams to match, so it is skipped before
			// any parsing.
			if (teamList == string.Empty) continue;
			dalvevikTeam[] teams = dalvevikTeam.FromTeamList(teamList);
			foreach (dalvevikTeam team in teams) {
				// A team with an empty deviceid never matches, even when the deviceid argument is
				// also empty.
				if (team.deviceid == string.Empty) continue;
				if (team.deviceid != deviceid) continue;



				dalvevikGameType gt = dalvevikGlobal.GetGameType(gameType);
				// A nonzero customJSONSize marks a custom scenario. A new game type with
				// requiresUpgrade set replaces the looked-up one, so the null check below passes
				// even when gameType is unknown. It is replaced again once the custom JSON is
				// parsed further down.
				if (customJSONSize != 0) {
					gt = new dalvevikGameType();
					gt.requiresUpgrade = true;
				}
				if (gt == null) continue;
				// Teams without a captain and ships in the middle of warping in or out cannot be
				// joined.
				if (team.captain == string.Empty) continue;
				if (team.shipStatus == "warpin") continue;
				if (team.shipStatus == "warpout") continue;
				// A team is skipped when AtConsole gives a non-empty result for the console, so
				// only a console that returns empty can be joined.
				if (team.AtConsole(desiredconsole) != string.Empty) continue;
				string prefixless = team.shipType;
				// Strips every race prefix plus "-" from the ship type. For a prefix "X", the type
				// "X-Solo" becomes "Solo", so solo ships and escape pods are skipped whatever
				// their race.
				foreach (string pre in shipTypeRacePrefix) {
					prefixless = prefixless.Replace((pre + "-"), string.Empty);
				}
				if (prefixless == "Solo") continue;
				if (prefixless == "EscapePod") continue;
				string dc = desiredconsole.ToLower();
				// The front and back viewscreens, in any letter case, skip the HasConsole test.
				// Any other console must exist on the ship type, and HasConsole receives
				// desiredconsole as it was passed, not lowercased.
				if (dc != "viewscreen" && dc != "backviewscreen" && !HasConsole(team.shipType, desiredconsole)) continue;
				// If this player's name is already on the team, the name-in-use prompt is raised,
				// the join state is cleared and the whole search ends without joining.
				if (team.HasPlayer(playerName)) {
					showNameInUse = true;
					joining = false;
					clickedJoin = false;
					return;
				}
				// The custom scenario arrives compressed in the customJSON property.
				// customJSONSize is passed as the decompressed length, the bytes are turned into a
				// string, and that string is parsed into a new game type, replacing the one that
				// only carried requiresUpgrade.
				if (customJSONSize != 0) {
					byte[] cj = dalvevikNetProp.GetRoomPropertyAsByteArray(r, "customJSON");
					byte[] bytesCustomJSON = dalvevikGlobalVariables.DecompressBytes(cj, customJSONSize);
					string cjson = dalvevikGlobalVariables.GetString(bytesCustomJSON);
					gt = new dalvevikGameType();
					gt.ParseCustomScenario(cjson);
				}


				// Scenario details are passed to gs only when both the id and the custom JSON are
				// non-empty.
				if (gt.id != string.Empty && gt.customJSON != string.Empty) {
					gs.SetDetails(gt.id, gt.customJSON);
				}
				// The checks run in order: upgrade, then the scenario being present locally, then
				// an account for guests. The first one that fails raises its prompt flag and
				// clears clickedJoin. Only a team that passes all three reaches DoJoining.
				if (gt.requiresUpgrade && !IsUpgraded()) {
					Debug.Log("Requires Upgrade");
					PlayButtonPress();
					showNeedsUpgrade = true;
					clickedJoin = false;
				}
				else if (!dalvevikGlobal.HasScenario(gt.id)) {
					Debug.Log("Does not have scenario.");
					PlayButtonPress();
					showNoScenario = true;
					clickedJoin = false;
				}
				else if (gt.requiresAccount && gs.isGuest) {
					Debug.Log("Requires Upgrade");
					PlayButtonPress();
					showNeedsAccount = true;
					clickedJoin = false;
				}
				else {
					DoJoining(desiredconsole, team.teamName, gt, rn, team.shipType, team.hashedPassword);
				}
				// The first team that passes the checks is joined, or its prompt shown; the search
				// ends there.
				return;
			}
		}
	}


	/// <summary>
	/// The game type list is rebuilt on every call before the short picker draws it into
	/// middleRect.
	/// </summary>
	private void DrawScenarioShortList(Rect middleRect) {
		List<dalvevikGameType> list = this.MakeGameTypeList();
		this.DrawPickGameTypeShort(middleRect, list);
	}

	/// <summary>
	/// This is the first menu that the user sees. It allows them to login to an existing account or signup for a new one.
	/// You can also play this game as a guest, or play offline or on a LAN when in those network modes.
	/// </summary>
	private void DrawBeginning() {
		// While an overlay is showing, the whole first menu is left undrawn.
		if (Overlay()) return;
		Color colorBlue = dalvevikUIHelper.colorBlue;
		Color white = new Color(1f, 1f, 1f, 1f);
		Color colorYellow = new Color(0.66f, 0.66f, 0f, 1f);
		Color colorRed = new Color(0.66f, 0f, 0f, 1f);
		Color colorGreen = new Color(0f, 0.66f, 0f, 1f);
		Color colorLightBlue = new Color(0f, 0.78f, 1f, 1f);
		Color colorGray = new Color(0.3f, 0.3f, 0.3f, 1f);
		// Each button step is the wide button's fixed height plus a 40*yScale margin. The column
		// is sized for six steps, plus one for Quit. Example with fixedHeight 60, yScale 1 and a
		// height of 1080: the step is 100, the column is 600, and btnRect.y = 540 - 300 - 100 =
		// 140.
		float btnMarginBottom = 40f * this.yScale;
		float buttonHeight = dalvevikUIHelper.wideButton.fixedHeight * 1f + btnMarginBottom * 1f;
		float numberOfButtons = buttonHeight * 6f;
		bool showQuit = dalvevikGlobalVariables.ShowQuit();
		if (showQuit) {
			numberOfButtons += buttonHeight;
		}
		float btnExtraSpace = 100f * yScale;
		// Screens shorter than 700 pixels lose two steps and the extra lift, matching the Options
		// and Network Setup buttons that are only drawn at 700 and above.
		if (Screen.height < 700) {
			numberOfButtons -= buttonHeight * 2f;
			btnExtraSpace = 0f;
		}
		Rect btnRect = new Rect(Screen.width / 2 - dalvevikUIHelper.wideButton.fixedWidth / 2f, Screen.height / 2 - numberOfButtons / 2f - btnExtraSpace, dalvevikUIHelper.wideButton.fixedWidth, dalvevikUIHelper.wideButton.fixedHeight);
		bool drawBorders = true;
		int fontShift = 0;
		// a decides whether a click acts. It is false during an overlay or while quickTickLeft is
		// positive, so the buttons still draw but clicks and A presses do nothing.
		bool a = true;
		if (Overlay()) {
			a = false;
		}
		if (dalvevikGlobal.quickTickLeft > 0f) {
			a = false;
		}
		bool clickedA = false;

		// Each network mode chooses its own currentMenuList. Every button reads
		// currentMenuList[menuIndex], so menuIndex must be a valid index into whichever list is
		// chosen here.
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {

			currentMenuList = btnListOfflineMode;



			GUI.Label(btnRect, "<color=#aa0000>" + dalvevikUIHelper.LanguageFilter("You are in offline mode.")+"</color>", dalvevikUIHelper.normalTextCentered);
			btnRect.y += btnRect.height + btnMarginBottom;
			GUI.SetNextControlName("btnPlay");
			clickedA = false;
			// A joystick A press counts as a click only when the highlighted entry in
			// currentMenuList has this button's control name.
			if (currentMenuList[menuIndex] == "btnPlay" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Play Offline", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					// Offline play picks a random name, forces a guest login and sets
					// justClickedSignupLogin. The stored ship password is cleared as well.
					dalvevikNet.SetPlayerName(dalvevikNet.RandomizeName());
					// when in Offline mode always login as a guest!!
					if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {
						gs.ForceGuestLogin();
					}
					justClickedSignupLogin = true;
					shipPassword = string.Empty;
					PlayButtonSelect();
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;

		}
		else if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN) {

			// LAN mode reuses the offline button list, which matches its single Play button.
			currentMenuList = btnListOfflineMode;

			GUI.Label(btnRect, "<color=#aa0000>" + dalvevikUIHelper.LanguageFilter("You are in LAN mode.") + "</color>", dalvevikUIHelper.normalTextCentered);
			btnRect.y += btnRect.height + btnMarginBottom;

			GUI.SetNextControlName("btnPlay");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnPlay" && joystick.AButtonPressed()) clickedA = true;

			// In kiosk mode, with kioskmode equal to 1 and a desireddeviceid set, clickedA is
			// forced true, so Play on LAN acts on every frame with no input whenever a is true.
			int kioskmode = dalvevikGlobalVariables.CheckInt(dalvevikGlobal.Get("kioskmode"));
			string desireddeviceid = dalvevikGlobal.Get("desireddeviceid");
			if (kioskmode == 1 && desireddeviceid != string.Empty) {
				clickedA = true;
			}

			if (dalvevikUIHelper.WideButton(btnRect, "Play on LAN", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					dalvevikNet.SetPlayerName(dalvevikNet.RandomizeName());
					// when in Offline or LAN mode always login as a guest!!
					if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline || dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN) {
						gs.ForceGuestLogin();
					}
					justClickedSignupLogin = true;
					shipPassword = string.Empty;
					PlayButtonSelect();
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;

		}
		else if (gs.IsLoggedIn() || gs.isGuest) {
			currentMenuList = btnListLoggedIn;
			string playerName = dalvevikNetworkController.GetPlayerName();
			GUI.Label(btnRect, "<color=#666666>" + dalvevikUIHelper.LanguageFilter("You are logged in as") + ":</color> " + playerName, dalvevikUIHelper.normalTextCentered);
			btnRect.y += btnRect.height + btnMarginBottom;

			GUI.SetNextControlName("btnPlay");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnPlay" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Play", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					PlayButtonSelect();
					this.drawingLogin = false;
					this.drawingSignup = false;
					this.drawingExtraLogin = false;
					shipPassword = string.Empty;
					// Play closes the login, signup and extra login panels and moves the menu to
					// MainScreen. It also resets clickedJoin and tempPasswordStatus, so no earlier
					// join attempt carries over.
					this.menuState = MenuState.MainScreen;
					HideAllSampler();

					this.clickedJoin = false;
					this.tempPasswordStatus = 0;
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;

			GUI.SetNextControlName("btnLogout");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnLogout" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Logout", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					// Logout also clears the typed password and the stored ship password.
					Logout();
					this.txtPassword = "";
					shipPassword = string.Empty;
					PlayButtonSelect();
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;
		}
		else {
			// Users who are not logged in get Login, Signup and Play as Guest. Login and Signup
			// open their panel and reset the highlighted entry on that screen to 0.
			currentMenuList = btnListNotLoggedIn;
			GUI.SetNextControlName("btnLogin");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnLogin" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Login", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					PlayButtonSelect();
					this.txtPassword = "";
					drawingLogin = true;
					this.btnLoginScreenListIndex = 0;
					shipPassword = string.Empty;
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;

			
			GUI.SetNextControlName("btnSignup");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnSignup" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Signup", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					PlayButtonSelect();
					this.txtPassword = "";
					drawingSignup = true;
					this.btnLoginScreenListIndex = 0;
					shipPassword = string.Empty;
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;

			
			GUI.SetNextControlName("btnPlay");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnPlay" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Play as Guest", colorGreen, fontShift, drawBorders) || clickedA) {
				if (a) {
					shipPassword = string.Empty;
					// Play as Guest picks a random name before the guest login so that the session
					// has a name. It then sets justClickedSignupLogin, as the offline and LAN
					// paths do.
					dalvevikNet.SetPlayerName(dalvevikNet.RandomizeName());
					if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {
						gs.ForceGuestLogin();
					}
					else {
						gs.GuestLogin();
					}
					justClickedSignupLogin = true;
					PlayButtonSelect();

				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;
		}
		// An extra margin separates the account buttons from the general buttons below them.
		btnRect.y += btnMarginBottom;

		// Options and Network Setup are drawn only on screens at least 700 pixels tall, which
		// matches the two steps taken out of the column height above.
		if (Screen.height >= 700) {
			GUI.SetNextControlName("btnOptions");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnOptions" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Options", colorLightBlue, fontShift, drawBorders) || clickedA) {
			    if (a) {
					PlayButtonSelect();
					options.drawOptions = true;
			    }
			}
			btnRect.y += btnRect.height + btnMarginBottom;
			GUI.SetNextControlName("btnNetworkSettings");
			clickedA = false;
			if (currentMenuList[menuIndex] == "btnNetworkSettings" && joystick.AButtonPressed()) clickedA = true;
			if (dalvevikUIHelper.WideButton(btnRect, "Network Setup", colorLightBlue, fontShift, drawBorders) || clickedA) {
				if (a) {
					PlayButtonSelect();
					drawingNetworkSettings = true;
				}
			}
			btnRect.y += btnRect.height + btnMarginBottom;
		}
		GUI.SetNextControlName("btnCredits");
		clickedA = false;
		if (currentMenuList[menuIndex] == "btnCredits" && joystick.AButtonPressed()) clickedA = true;
		if (dalvevikUIHelper.WideButton(btnRect, "Credits", colorLightBlue, fontShift, drawBorders) || clickedA) {
			if (a) {
				PlayButtonSelect();
				drawingCredits = true;
			}
		}
		if (showQuit) {
			btnRect.y += btnRect.height + btnMarginBottom;
			// Quit has no control name and no joystick check, and clickedA is reset just before
			// it, so only a pointer click can quit.
			clickedA = false;
			if (dalvevikUIHelper.WideButton(btnRect, "Quit", colorRed, fontShift, drawBorders) || clickedA) {
				if (a) {
					PlayButtonSelect();
					options.QuitIt();
				}
			}
		}
		// After all buttons are drawn, HandleJoystick gives the highlighted index for the next
		// frame, based on the list chosen for this one.
		menuIndex = dalvevikUIHelper.HandleJoystick(menuIndex, currentMenuList);

	}




	/// <summary>
	/// This is the banner at the top of the main menu with the logo and version information on the left
	/// and the network or login status of the player on the right.
	/// </summary>
	private void DrawTopOfScreen() {
		// The left panel shows the title and version. The right panel shows the network state or
		// the login state, checked in the order offline, error, logged in, then waiting.
		string playerName = dalvevikNetworkController.GetPlayerName();

		bool isTight = UIHelper.TightFit();
		float marginTop = dalvevikUIHelper.masterMarginTop * 1f;
		float marginLeft = dalvevikUIHelper.masterMarginLeft;
		float playerWidth = 200f * yScale;
		float gutter = 20f * xScale;
		float playerLeftPadding = 15f * yScale;
		float playerColumnWidth = 560f * xScale;
		string playerParsed = ("Quintet");
		string verString = string.Empty;
		int fontShift2 = (int)(48f * yScale);
		Texture2D tex = dalvevikUIHelper.roundedRectOn;
		
		isTight = true;
		// The short layout sets shortTop and shrinks playerWidth to 84*yScale, which raises the
		// banner texture further up.
		if (isTight || Screen.height <= 720) {
			this.shortTop = true;
			playerWidth = 84f * yScale;
		}




		if (dalvevikGlobalVariables.IsIOS()) {
			verString = string.Empty;
		}
		// The version text becomes ": " followed by the version and a trailing space.
		verString = ": " + dalvevikVersion.thisVersion + " " + verString;
		Color col = dalvevikUIHelper.colorBlue;
		col.a = 0.7f;
		GUI.color = col;
		// The texture is drawn at its full scaled size, pushed left and up, so that its visible
		// bottom-right corner ends exactly at masterMarginLeft plus playerColumnWidth and
		// masterMarginTop plus playerWidth.
		Rect rPlayer = new Rect(dalvevikUIHelper.masterMarginLeft - ((tex.width * xScale) - playerColumnWidth), dalvevikUIHelper.masterMarginTop - ((tex.height * yScale) - playerWidth), tex.width * xScale, tex.height * yScale);
		GUI.DrawTexture(rPlayer, tex, ScaleMode.StretchToFill);
		GUI.color = Color.white;



		String playerColor = dalvevikUIHelper.GetConsoleColor(ShipConsole.ConsoleType.Captain);
		string versionColor = "#666666";
		// The short layout puts the title and the version on one line in normalHeading. Otherwise
		// the title uses largeHeading and the version goes 120*yScale below it, shifted 4*xScale
		// to the right.
		if (isTight || Screen.height <= 720) {
			Rect playerNamePosition = new Rect(gutter + marginLeft, (20f * yScale) + marginTop, playerColumnWidth - gutter, playerWidth - playerLeftPadding);
			GUI.Label(playerNamePosition, "<color=" + playerColor + ">" + playerParsed + "</color> <color=" + versionColor + ">" + verString + "</color>", dalvevikUIHelper.normalHeading);
		}
		else {
			Rect playerNamePosition = new Rect(gutter + marginLeft, playerLeftPadding + marginTop, playerColumnWidth - gutter, playerWidth - playerLeftPadding);
			GUI.Label(playerNamePosition, "<color=" + playerColor + ">" + playerParsed + "</color>", dalvevikUIHelper.largeHeading);
			playerNamePosition.y += (120f * yScale);
			playerNamePosition.x += (4f * xScale);
			GUI.Label(playerNamePosition, "<color=" + versionColor + ">" + verString + "</color>", dalvevikUIHelper.normalHeading);
		}
		// The same rectangle is reused on the right. Its left edge sits playerColumnWidth plus the
		// right margin in from the screen edge, and the rest of the texture runs off screen.
		rPlayer.x = Screen.width - playerColumnWidth - dalvevikUIHelper.masterMarginRight;
		col.a = 0.7f;
		GUI.color = col;
		GUI.DrawTexture(rPlayer, tex, ScaleMode.StretchToFill);
		GUI.color = Color.white;
		Rect rPlayer2 = new Rect(rPlayer);
		rPlayer2.y = playerLeftPadding + dalvevikUIHelper.masterMarginTop;
		rPlayer2.width = playerColumnWidth;
		rPlayer2.x += gutter;
		GUILayout.BeginArea(rPlayer2);
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline) {
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>" + dalvevikUIHelper.LanguageFilter("Network") + ":</color> <color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Offline Mode!") + "</color>", dalvevikUIHelper.smallText);
		}
		else if (dalvevikNet.statusCode == dalvevikNetworkController.StatusCode.Error) {
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>" + dalvevikUIHelper.LanguageFilter("Network") + ":</color> <color=#ff0000>" + dalvevikUIHelper.LanguageFilter(dalvevikNet.statusString) + "</color>", dalvevikUIHelper.smallText);
		}
		else if (gs.isGuest || gs.IsLoggedIn()) {
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>" + dalvevikUIHelper.LanguageFilter("Logged in as") + ":</color> <color=" + dalvevikUIHelper.colorBlueHex + ">" + playerName + "</color>", dalvevikUIHelper.smallText);
		}
		else {
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>" + dalvevikUIHelper.LanguageFilter("Logged in as") + ":</color> <color=" + dalvevikUIHelper.colorBlueHex + ">Waiting for login...</color>", dalvevikUIHelper.smallText);
		}



		GUILayout.EndArea();
	}

	/// <summary>
	/// This is the list of users that are currently online right now. It only shows the name of the server and the names
	/// of people playing on that server.
	/// </summary>
	private void DrawUserList() {
		// userListRows is rebuilt on each call: two per server for its header and list, and one
		// per listed user. The scroll bar below uses this count.
		userListRows = 0;
		if (dalvevikNet.networkSystem != dalvevikNetworkController.NetworkSystem.Internet) {
			return;
		}
		float w = 520f * xScale;
		float top = 800f * yScale;
		float tw = 800f * xScale;
		top += dalvevikUIHelper.masterMarginBottom;
		tw += dalvevikUIHelper.masterMarginRight;
		float gutter = 20f * xScale;
		float headerSize = 20f * yScale;
		Color col = dalvevikUIHelper.colorBlue;
		col.a = 0.5f;
		GUI.color = col;
		Texture2D tex = dalvevikUIHelper.roundedRectBlackOn;
		// The panel's x makes its right edge land at w plus the left margin, so most of the wider
		// texture is off screen to the left. Its top is measured up from the bottom margin by
		// BottomHeight.
		Rect r = new Rect(0f - tw + (w + dalvevikUIHelper.masterMarginLeft), Screen.height - dalvevikUIHelper.masterMarginBottom - dalvevikUIHelper.BottomHeight(), tw, top);
		Rect r3 = new Rect(r);
		r3.y += headerSize;
		r3.x = gutter + dalvevikUIHelper.masterMarginLeft;
		r3.width = w - (gutter * 2f);
		r3.height = Screen.height - r3.y - headerSize;
		GUI.DrawTexture(r, tex);
		GUI.color = Color.white;
		float serverName = 100f * xScale;
		float numOnline = 100f * xScale;
		float waitTime = 240f * xScale;
		float padding = 20f * xScale;
		GUIStyle smallTextAlignLeft = new GUIStyle(dalvevikUIHelper.smallText);

		GUILayout.BeginArea(r3);
		float listAreaHeight = r3.height;
		userListScrollBar.listScroll = GUILayout.BeginScrollView(userListScrollBar.listScroll, false, false, GUIStyle.none, GUIStyle.none, new GUILayoutOption[] { GUILayout.Width(w - (60f * xScale)), GUILayout.Height(listAreaHeight) });
		if (gs.userSessionList == string.Empty) {
			dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("(waiting for server data...)") + "</color>", smallTextAlignLeft);
		}
		else {
			// Each record has the fields name|player|character|server|version with an optional
			// language field. Records with fewer than five fields are skipped, and an empty server
			// field is counted as "US".
			string[] someUsers = gs.userSessionList.Split(new string[] { "~~~" }, StringSplitOptions.None);
			for (int i = 0; i < dalvevikNetworkController.serverArrayNames.Length; i++) {
				userListRows += 2;
				string desiredServer = dalvevikNetworkController.serverArrayNames[i];
				GUILayout.Space(2f * yScale);
				int thisServerNum = 0;
				string str = string.Empty;
				string previousName = string.Empty;
				foreach (string aUser in someUsers) {
					string[] txtInfo = aUser.Split(new char[] { '|' });
					if (txtInfo.Length < 5) continue;
					string serverName2 = txtInfo[3];
					if (serverName2 == string.Empty) serverName2 = "US";
					if (serverName2 != desiredServer) continue;


					string thisUserName = txtInfo[0];
					string realPlayer = txtInfo[1];
					string realCharacter = txtInfo[2];
					string thisUserVersion = txtInfo[4];
					string thisUserLanguage = txtInfo.Length > 5 ? txtInfo[5] : string.Empty;


					// Only back-to-back duplicate names are dropped. For the records A, A, B, A,
					// the list shows A, B, A.
					if (previousName == thisUserName) continue;
					previousName = thisUserName;
					str += "  ";
					if (realPlayer != string.Empty) {
						if (realCharacter != string.Empty) {
							str += "<color=#444444>[" + realPlayer + "-" + realCharacter + "]</color> ";
						}
						else {
							str += "<color=#444444>[" + realPlayer + "]</color> ";
						}
					}
					str += thisUserName;
					// A user whose version differs from this build gets a red version tag. An
					// empty version is shown as "v??".
					if (thisUserVersion == string.Empty) {
						thisUserVersion = "??";
					}
					if (thisUserVersion != dalvevikVersion.thisVersion) {
						str += " <color=#aa0000>v" + thisUserVersion + "</color>";
					}
					if (thisUserName == gs.userName) {
						str += " <color=#444444>(you)</color>";
					}
					str += "\n";
					thisServerNum++;
					userListRows++;
				}
				dalvevikUIHelper.GUILayoutLabel("<color=#ffffff>" + desiredServer + " Server: " + thisServerNum.ToString() + " " + dalvevikUIHelper.LanguageFilter("Players") + "</color>", smallTextAlignLeft);
				dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + str + "</color>", smallTextAlignLeft);
			} // end for loop through servers
		}
		GUILayout.EndScrollView();

		GUILayout.EndArea();
		Rect r5 = new Rect(r3);
		float scrollBarWidth = 40f * xScale;
		float scrollBarHeight = 0f * yScale;
		userListScrollBar.scrollRect = new Rect(r5.xMax - scrollBarWidth, r5.y + scrollBarHeight, scrollBarWidth, listAreaHeight);
		userListScrollBar.scrollRectFudge = new Rect(userListScrollBar.scrollRect);
		userListScrollBar.scrollRectFudge.width += (20f * xScale);
		// The scroll bar appears once userListRows + 1 is more than 8. For example, two servers
		// with four users give 2*2 + 4 = 8 rows, and 9 > 8 draws it.
		int maxRows = 8;
		if (userListRows + 1 > maxRows) {
			userListScrollBar.DrawScrollBar(maxRows, userListRows, 40f, xScale, yScale);
		}
	}

	
	/// <summary>
	/// If you want to switch what server you connect to right now, you can see a list and can choose to switch.
	/// </summary>
	private void DrawServerList() {
		if (dalvevikNet.networkSystem != dalvevikNetworkController.NetworkSystem.Internet) {
			return;
		}
		float w = 450f * xScale;
		float top = 800f * yScale;
		float tw = 800f * xScale;
		top += dalvevikUIHelper.masterMarginBottom;
		tw += dalvevikUIHelper.masterMarginRight;
		float gutter = 20f * xScale;
		float headerSize = 20f * yScale;
		Color col = dalvevikUIHelper.colorBlue;
		col.a = 0.5f;
		GUI.color = col;
		Texture2D tex = dalvevikUIHelper.roundedRectBlackOn;
		// This panel is anchored 340*yScale above the bottom margin, and it is only shown in
		// Internet mode.
		Rect r = new Rect(0f - tw + (w + dalvevikUIHelper.masterMarginLeft), Screen.height - dalvevikUIHelper.masterMarginBottom - (340f * yScale), tw, top);
		Rect r3 = new Rect(r);
		r3.y += headerSize;
		r3.x = gutter + dalvevikUIHelper.masterMarginLeft;
		r3.width = w - (gutter * 2f);
		r3.height = Screen.height - r3.y;
		GUI.DrawTexture(r, tex);
		GUI.color = Color.white;
		float serverName = 100f * xScale;
		float numOnline = 100f * xScale;
		float waitTime = 240f * xScale;
		float padding = 20f * xScale;
		GUIStyle smallTextAlignLeft = new GUIStyle(dalvevikUIHelper.smallTextCentered);
		smallTextAlignLeft.contentOffset = new Vector2(0f, 8f * yScale);
		GUILayout.BeginArea(r3);
		if (gs.userSessionList == string.Empty) {
			dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + dalvevikUIHelper.LanguageFilter("(waiting for server data...)") + "</color>", smallTextAlignLeft);
		}
		else {
			string[] someUsers = gs.userSessionList.Split(new string[] { "~~~" }, StringSplitOptions.None);
			for (int i = 0; i < dalvevikNetworkController.serverArrayNames.Length; i++) {
				string desiredServer = dalvevikNetworkController.serverArrayNames[i];
				GUILayout.Space(2f * yScale);
				int thisServerNum = 0;
				// The current server's count comes from PlayersOnCurrentServerCount. For other
				// servers the count comes from records with at least four fields whose server
				// field matches exactly, and here an empty field is not mapped to "US".
				if (i == dalvevikNet.currentServer) {
					thisServerNum = dalvevikNet.PlayersOnCurrentServerCount();
				}
				else {
					foreach (string aUser in someUsers) {
						string[] txtInfo = aUser.Split(new char[] { '|' });
						if (txtInfo.Length < 4) continue;
						string serverName2 = txtInfo[3];
						if (serverName2 != desiredServer) continue;
						thisServerNum++;
					}
				}
				GUILayout.BeginHorizontal(new GUILayoutOption[] {});
				dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + desiredServer + "</color>", smallTextAlignLeft, new GUILayoutOption[]{ GUILayout.Width(serverName+padding) } );
				dalvevikUIHelper.GUILayoutLabel("<color=#888888>" + thisServerNum.ToString() + "</color>", smallTextAlignLeft, new GUILayoutOption[]{ GUILayout.Width(numOnline+padding) } );
				// The current server's Switch button uses the "on" style and its click is ignored.
				// Any other server's button calls SetCurrentServer with that server's index.
				if (i == dalvevikNet.currentServer) {
					dalvevikUIHelper.GreenButton("Switch", dalvevikUIHelper.superSmallButtonOnWide, true, r3);
				}
				else {
					if (dalvevikUIHelper.GreenButton("Switch", dalvevikUIHelper.superSmallButtonOffWide, true, r3)) {
						SetCurrentServer(i);
					}
				}
				GUILayout.EndHorizontal();
			} // end for loop through servers
		}
		GUILayout.EndArea();
	}

	/// <summary>
	/// This is the news panel, typed out one character at a time. It has a link at the bottom
	/// that opens the news link in the web browser.
	/// </summary>
	private void DrawNews() {
		if (dalvevikNet.networkSystem != dalvevikNetworkController.NetworkSystem.Internet) {
			return;
		}
		float w = 520f * xScale;
		float top = 800f * yScale;
		float tw = 800f * xScale;
		top += dalvevikUIHelper.masterMarginBottom;
		tw += dalvevikUIHelper.masterMarginRight;
		float gutter = 20f * xScale;
		float headerSize = 20f * yScale;
		Color col = dalvevikUIHelper.colorBlue;
		col.a = 0.5f;
		GUI.color = col;
		Texture2D tex = dalvevikUIHelper.roundedRectBlackOn;
		Rect r = new Rect(Screen.width - w - dalvevikUIHelper.masterMarginRight, Screen.height - dalvevikUIHelper.masterMarginBottom - dalvevikUIHelper.BottomHeight(), tw, top);
		Rect r3 = new Rect(r);
		r3.y += headerSize;
		r3.x += gutter;
		r3.width = w - (gutter * 2f);
		r3.height = Screen.height - r3.y;
		GUI.DrawTexture(r, tex);
		GUI.color = Color.white;
		GUILayout.BeginArea(r3);
		dalvevikUIHelper.GUILayoutLabel("News", dalvevikUIHelper.normalHeading);
		GUILayout.Space(10f * yScale);
		string str = string.Empty;
		if (version.news == string.Empty) {
			str = "(loading news...)";
		}
		else {
			// Typewriter effect: each time newsTicker is exactly 0 it is set back to 1 and one
			// more character is revealed. The count stops at the news length, so the Substring
			// below stays within range.
			if (newsTicker == 0f) {
				newsTicker = 1f;
				if (newsPos < version.news.Length) {
					newsPos++;
				}
			}
			str = version.news.Substring(0, newsPos);
		}
		GUILayout.Label("<color=#999999>" + str + "</color>", dalvevikUIHelper.smallTextWrap, new GUILayoutOption[] { GUILayout.Width(r3.width) });
		string link = version.newslink;
		if (link != string.Empty) {
			GUILayout.FlexibleSpace();
			GUILayout.Space(10f * yScale);
			dalvevikUIHelper.GUILayoutLabel("<color=" + dalvevikUIHelper.colorBlueHex + ">" + dalvevikUIHelper.LanguageFilter("open link in web browser") + "</color>", dalvevikUIHelper.smallTextCentered);
			GUILayout.Space(10f * yScale);
			// A click anywhere inside the news area opens the link, not only on the label, and
			// only when a link exists.
			if (dalvevikUIHelper.CheckOnMouseDown(r3, false)) {
				Application.OpenURL(link);
			}
		}
		GUILayout.Space((float)dalvevikUIHelper.masterMarginBottom);
		GUILayout.EndArea();

	}

	/// <summary>
	/// This is the heading for the user list and the news.
	/// </summary>
	/// <param name="s">the heading text</param>
	private void DrawHeader(string s) {
		Color col = dalvevikUIHelper.colorBlue;
		col.a = 0.3f;
		GUIStyle gsHelp = dalvevikUIHelper.normalHeading;
		dalvevikUIHelper.GUILayoutLabel(s, gsHelp);
		// The divider is a blank label drawn in a copy of mediumHeading, 2*yScale high with
		// blueTex as its background and at half alpha. GUI.color is set back to white afterwards
		// so that later controls are not tinted.
		GUIStyle txt = new GUIStyle(dalvevikUIHelper.mediumHeading);
		txt.fixedHeight = 2f * yScale;
		txt.normal.background = dalvevikUIHelper.blueTex;
		GUI.color = new Color(1f, 1f, 1f, 0.5f);
		dalvevikUIHelper.GUILayoutLabel(" ", txt);
		GUI.color = Color.white;
	}
	
}
