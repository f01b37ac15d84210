/*
 * Draws part of the main menu's immediate-mode GUI and handles its input: the scenario list with
 * its Next/Back buttons, the login and signup panel, the footer, and the launch button that turns
 * the chosen scenario into a Photon room to create or join. All of it runs once per GUI pass and
 * works through fields shared across the partial class. Next > sets up state that later passes
 * read: it requests custom scenario details, restores a saved web login and resets
 * selectedFaction. DrawLaunchButton waits until that data has arrived before it builds the room
 * name. Joystick input is matched against a list of control names, and the highlighted index
 * advances after each panel is drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public partial class dalvevikMainMenu : dalvevikScene
{

	/// <summary>
	/// Returns true only when a multi-team scenario has no faction picked and the launch button is
	/// drawn dimmed. Every other path returns false, including the early "waiting" exits. On launch
	/// it records the ship choice in PlayerPrefs and refuses a ship name already used in a listed
	/// room. It then builds a room name and creates that room if no listed room has the name, or
	/// joins it if one does.
	/// </summary>
	private bool DrawLaunchButton(Rect containerRect, string instance_id, string buttontext, GUIStyle style)
	{
		bool teamsUnavailable = false;
		
		if (!dalvevikNetworkController.IsConnected())
		{
			dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("WARNING: You do not appear to be online! Check your network settings.") + "</color>\n", dalvevikUIHelper.smallText);
			GUILayout.Space(8 * yScale);
		}
		
		dalvevikGameType gameType = currentSelectedGameType;
		// Custom scenarios are swapped for the full entry from dalvevikGlobal. A null entry means
		// the details requested by DrawGameTypeNextBack have not arrived, so the button stays
		// hidden.
		if (currentSelectedGameType.category == "custom")
		{
			dalvevikGameType customGameType = dalvevikGlobal.GetGameType(gameType.id);
			if (customGameType == null)
			{
				GUILayout.Space(12*yScale);
				dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Loading scenario data...") + "</color>\n", dalvevikUIHelper.normalText);
				GUILayout.Space(8*yScale);
				return false;
			}
			gameType = customGameType;
		}
		
		// Web-API maps must have a location dictionary and a loaded home before launching. Logging
		// in from the extra login panel clears homeLoaded, which puts this check back into the
		// waiting state.
		if (gameType.map != null && gameType.map.useWebAPI)
		{
			bool okayToDraw = true;
			
			Dictionary<string, dalvevikLocation> locationDictionary = gameType.map.GetLocationDictionary();
			if (locationDictionary == null)
			{
				okayToDraw = false;
			}
			else if (locationDictionary.ContainsKey(",") == true)
			{
				GUILayout.Space(12*yScale);
				dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Waiting for ship data...") + "</color>\n", dalvevikUIHelper.normalText);
				GUILayout.Space(8*yScale);
				return false;
			}
			
			if (gameType.map.homeLoaded == false)
			{
				okayToDraw = false;
			}
			
			if (okayToDraw == false)
			{
				GUILayout.Space(12*yScale);
				dalvevikUIHelper.GUILayoutLabel("<color=#ff0000>" + dalvevikUIHelper.LanguageFilter("Waiting for ship data...") + "</color>\n", dalvevikUIHelper.normalText);
				GUILayout.Space(8*yScale);
				return false;
			}
		}
		
		// No faction chosen yet (DrawGameTypeNextBack resets it to -1). The button is drawn
		// half-transparent and its click result is ignored.
		if (gameType.numberOfTeams > 1 && selectedFaction < 0)
		{
			Color color = Color.white;
			color.a = 0.5f;
			GUI.color = color;
			
			GUI.SetNextControlName("btnLaunch");
			dalvevikUIHelper.GreenButton(buttontext, style, true, containerRect);
			
			GUI.color = Color.white;
			teamsUnavailable = true;
		}
		else
		{
			bool useJoystick = false;
			// The A button counts as a click only while btnLaunch is the highlighted entry in
			// launchMenu.
			if (launchMenu[launchMenuIndex] == "btnLaunch")
			{
				if (joystick.AButtonPressed() == true)
				{
					useJoystick = true;
				}
			}
			
			GUI.SetNextControlName("btnLaunch");
			// A pending dalvevikGlobal.localShipResource launches without a click. Every exit below
			// must clear it, or the launch repeats on the next GUI pass.
			if (dalvevikUIHelper.GreenButton(buttontext, style, true, containerRect) || useJoystick || dalvevikGlobal.localShipResource != string.Empty)
			{
				// If the upgrade is missing, the pending ship values are cleared here so the
				// upgrade prompt does not keep retriggering on later passes.
				if (gameType.requiresUpgrade == true)
				{
					if (IsUpgraded() == false)
					{
						Debug.Log ("Requires Upgrade");
						PlayButtonSelect();
						showNeedsUpgrade = true;
						
						dalvevikGlobal.localShipResource = string.Empty;
						dalvevikGlobal.localShipName = string.Empty;
						dalvevikGlobal.localShipLayout = string.Empty;	
						return teamsUnavailable;
					}
				}
				
				options.missionListScrollBar.JumpTo(0);
				
				joiningPhrase = "Launching";
				
				dalvevikGlobal.SetCurrentPlaylist(string.Empty);
				
				if (dalvevikGlobal.localShipName != string.Empty)
				{
					shipName = dalvevikGlobal.localShipName;
					dalvevikGlobal.localShipName = string.Empty;
				}
				
				// A pending ship resource selects that ship type directly. A real click plays the
				// select sound instead.
				if (dalvevikGlobal.localShipResource != string.Empty)
				{
					shipTypeSelected = dalvevikGlobal.localShipResource;
					ChooseShipType(shipTypeSelected);
					dalvevikGlobal.localShipResource = string.Empty;
				}
				else
				{
					PlayButtonSelect();
				}
				
				string shipType = dalvevikGlobal.Get("shipType");
				PlayerPrefs.SetString("shipType", shipType);
				
				hasBeenCaptain = 1;
				PlayerPrefs.SetInt("mainMenu_hasBeenCaptain", hasBeenCaptain);
				
				// This check comes after the ship type and captain flag are saved but before the
				// ship name is stored. A clash leaves the previous stored name untouched.
				if (ShipNameInUse(shipName) == true)
				{
					showShipNameInUse = true;
					return teamsUnavailable;
				}
				
				PlayerPrefs.SetString("shipName", shipName);

				dalvevikGlobal.Set("gameType", gameType.id);

				dalvevikGlobal.currentInstance = string.Empty;
				
				dalvevikGlobal.SetCurrentPlaylist(string.Empty);
				
				string roomName = gameType.roomName;
				
				roomGameType = gameType;
				
				// The room name is taken first from playlist entry 0 and then replaced by an
				// active playlist if FindActivePlaylist returns a non-empty id. The later
				// assignment wins, and gameType in dalvevikGlobal follows whichever one was used.
				if (gameType.category == "playlist")
				{
					dalvevikGlobal.SetCurrentPlaylist(gameType.id);
					
					dalvevikGameType startPlaylistGameType = gameType.GetPlaylistGameType(0);
					if (startPlaylistGameType != null)
					{
						roomName = startPlaylistGameType.roomName;
						
						dalvevikGlobal.Set("gameType", startPlaylistGameType.id);
					}

					dalvevikGameType activePlaylistGameType = null;
					string activePlaylistID = FindActivePlaylist(dalvevikGlobal.GetCurrentPlaylist(), out activePlaylistGameType);
					if (activePlaylistID != string.Empty)
					{
						roomName = activePlaylistGameType.roomName;
						
						dalvevikGlobal.Set("gameType", activePlaylistGameType.id);
					}
				}

				if (gameType.useMap == true)
				{
					// The literal "GUID" asks for a freshly generated instance id, so each such
					// launch gets its own instance.
					if (instance_id == "GUID")
					{
						instance_id = System.Guid.NewGuid().ToString();
					}
					
					dalvevikGlobal.currentInstance = instance_id;
					
					gs.RequestInstanceAdd(instance_id, gameType.gameName);
					
					string startNode = string.Empty;
					
					if (gameType.teamType == "race")
					{
						SetFactionByRace();
					}
										
					if (gameType.teamNameList != null && gameType.teamNameList.Length > 0)
					{
						// A faction index past the end of teamNameList falls back to team 0 before
						// it is used as the start node.
						if (selectedFaction >= gameType.teamNameList.Length)
						{
							selectedFaction = 0;
						}
						startNode = gameType.teamNameList[selectedFaction];
					}
					
					dalvevikLocation location = gameType.map.GetStartLocation(startNode);
					dalvevikGlobal.currentCoords = location.coords;
					roomName = location.roomPrefix;
				}
				else
				{
					// Example: a map-less scenario with roomName "abc", an empty currentInstance
					// and an empty playlist id becomes "abc|", then "abc||", then "abc|||". A map
					// scenario with prefix "P", instance "X" and no playlist ends as "P|X|".
					roomName = roomName + "|";
				}

				roomName = roomName + "|" + dalvevikGlobal.currentInstance;
				roomName = roomName + "|" + dalvevikGlobal.GetCurrentPlaylist();
				
				if (privateRoom == true)
				{
					CreateRoom("sg_GUID");
				}
				else
				{
					// The match is exact and case-sensitive against the cached roomList. A room
					// that is not in that list is created rather than joined.
					bool roomEmpty = true;
					foreach(RoomInfo nextRoom in roomList)
					{
						if (nextRoom.name == roomName)
						{
							roomEmpty = false;
							break;
						}
					}
					
					if (roomEmpty == true)
					{
						CreateRoom(roomName);
					}
					else
					{
						JoinRoom(roomName);
					}
				}
			}
		}
		
		return teamsUnavailable;
	}
	
	void UnFocus()
	{
		FocusControl("mainMenuDummy");
	}
	
	void DrawHelp()
	{
		// The help dialog stays up on each pass until OK is chosen. OK also sets the captain flag,
		// which stops the hint from returning in later sessions.
		UIHelper.MessageResults result = dalvevikUIHelper.Message(dalvevikUIHelper.LanguageFilter("First time as Captain?\nChoose a Solo ship to get the hang of the controls."), true, dalvevikUIHelper.LanguageFilter("OK"), string.Empty);
		if (result == UIHelper.MessageResults.OK)
		{
			hasBeenCaptain = 1;
			PlayerPrefs.SetInt("mainMenu_hasBeenCaptain", hasBeenCaptain);
			
			drawingHelp = false;
		}
	}
	
	/// <summary>
	/// The panel works in three modes: login, the per-scenario extra login, and signup when neither
	/// flag is set. The mode decides the heading, the fields, the panel height and which
	/// control-name list the joystick cycles through.
	/// </summary>
	void DrawLoginScreen()
	{
		// Cleared on every pass, so a true value set by a Login or Signup click lasts only until
		// this method runs again.
		justClickedSignupLogin = false;
		
		dalvevikUIHelper.BlackOut(0.5f);
		
		float width = 950 * xScale;
		float height = 950 * yScale;
		float tWidth = 450 * xScale;
		if (drawingSignup == true)
		{
			height = 1150 * yScale;
		}
		// This check comes after the signup check, so if both flags are set the extra-login height
		// of 800 wins.
		if (drawingExtraLogin == true)
		{
			height = 800 * yScale;
		}
		
		Texture2D tex = dalvevikUIHelper.roundRectGrid;
		Color brightBlue = dalvevikUIHelper.colorBlue;
		
		GUIStyle style = dalvevikUIHelper.normalTextCentered;
		GUIStyle style2 = dalvevikUIHelper.normalTextCentered;
		
		Color lightBlue = dalvevikUIHelper.colorBlue;
		lightBlue.a = 0.8f;
		Rect rect = new Rect(Screen.width/2 - width/2, Screen.height/2 - height/2, width, height);
		GUI.color = lightBlue;
		GUI.DrawTexture(rect, tex);
		GUI.color = Color.white;
		
		GUILayout.BeginArea(rect);
		GUILayout.Space(40*yScale);
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		if (drawingLogin == true)
		{
			dalvevikUIHelper.GUILayoutLabel("Login", dalvevikUIHelper.largeHeading);
			btnLoginScreenListCurrent = btnLoginScreenListLogin;
		}
		else if (drawingExtraLogin == true)
		{
			string heading = "Login";
			if (currentSelectedGameType != null && currentSelectedGameType.loginHeading != string.Empty)
			{
				heading = currentSelectedGameType.loginHeading;
			}
			dalvevikUIHelper.GUILayoutLabel(heading, dalvevikUIHelper.largeHeading);
			btnLoginScreenListCurrent = btnLoginScreenListLogin;
		}
		else
		{
			dalvevikUIHelper.GUILayoutLabel("Signup", dalvevikUIHelper.largeHeading);
			btnLoginScreenListCurrent = btnLoginScreenListSignup;
		}

		// The two button lists can differ in length, so a highlight index left over from the
		// longer list is clamped to the last entry of the current one.
		if (btnLoginScreenListIndex >= btnLoginScreenListCurrent.Length)
		{
			btnLoginScreenListIndex = btnLoginScreenListCurrent.Length - 1;
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Space(60*yScale);
		clickedJoin = false;
		shipCount = -1;
		
		GUIStyle style3 = dalvevikUIHelper.smallHeadingCentered;
		if (drawingLogin == true)
		{
			dalvevikUIHelper.GUILayoutLabel("Username or Email", style3);
		}
		else if (drawingExtraLogin == true)
		{
			dalvevikUIHelper.GUILayoutLabel("Username", style3);
		}
		else
		{
			dalvevikUIHelper.GUILayoutLabel("Username", style3);
		}
		
		GUILayout.Space(20*yScale);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		// With isOuya set, each field is drawn as a button-driven text field that joins the
		// joystick navigation. Otherwise it is an ordinary text field.
		if (dalvevikGlobal.isOuya == false)
		{
			txtLogin = TextField(txtLogin, dalvevikUIHelper.largeTextField, 500 * xScale, rect, "txtLogin", false);
		}
		else
		{
			txtLogin = ButtonTextField(txtLogin, "btnTxtLogin", btnLoginScreenListCurrent[btnLoginScreenListIndex], tWidth, false, rect);
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		if (drawingSignup == true)
		{
			GUILayout.Space(60*yScale);
			dalvevikUIHelper.GUILayoutLabel("Email Address", style3);
			
			GUILayout.Space(20*yScale);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			if (dalvevikGlobal.isOuya == false)
			{
				txtEmail = TextField(txtEmail, dalvevikUIHelper.largeTextField, 500 * xScale, rect, "txtEmail", false);
			}
			else
			{
				txtEmail = ButtonTextField(txtEmail, "btnTxtEmail", btnLoginScreenListCurrent[btnLoginScreenListIndex], tWidth, false, rect);
			}
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		GUILayout.Space(60*yScale);
		dalvevikUIHelper.GUILayoutLabel("Password", style3);
		
		GUILayout.Space(20*yScale);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		if (dalvevikGlobal.isOuya == false)
		{
			txtPassword = TextField(txtPassword, dalvevikUIHelper.largeTextField, 500 * xScale, rect, "txtLoginPassword", true);
		}
		else
		{
			txtPassword = ButtonTextField(txtPassword, "btnTxtPassword", btnLoginScreenListCurrent[btnLoginScreenListIndex], tWidth, true, rect);
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		firstPass = false;
		bool useJoystick = false;
		
		if (drawingExtraLogin == true)
		{
			//no remember me
		}
		else
		{
		
			GUILayout.Space(80 * yScale);

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			rememberMe = dalvevikUIHelper.Toggle(rememberMe, rect);
			GUILayout.Space(10 * xScale);
			dalvevikUIHelper.GUILayoutLabel("<color=#888888>remember me</color>", dalvevikUIHelper.normalTextRegular);
			GUILayout.Space(20 * xScale);
			rememberMe = ToggleHelper(rememberMe, "btnTxtLoginRemember", btnLoginScreenListCurrent[btnLoginScreenListIndex], 0, rect);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		useJoystick = false;
		if (btnLoginScreenListCurrent[btnLoginScreenListIndex] == "btnTxtLoginCancel")
		{
			if (joystick.AButtonPressed() == true)
			{
				useJoystick = true;
			}
		}

		GUI.SetNextControlName("btnTxtLoginCancel");
		// The B button cancels from anywhere on the panel. Cancel closes all three modes and
		// discards shipPassword.
		if (dalvevikUIHelper.RedButton("Cancel", dalvevikUIHelper.smallButtonOff, true, rect) || useJoystick || joystick.BButtonPressed())
		{
			drawingLogin = false;
			drawingSignup = false;
			drawingExtraLogin = false;

			justClickedSignupLogin = false;
			
			shipPassword = string.Empty;

			PlayButtonSelect();
		}
		
		GUILayout.Space(40 * xScale);
		
		if (drawingLogin == true || drawingExtraLogin == true)
		{
			useJoystick = false;
			if (btnLoginScreenListCurrent[btnLoginScreenListIndex] == "btnTxtLoginOK")
			{
				if (joystick.AButtonPressed() == true)
				{
					useJoystick = true;
				}
			}

			GUI.SetNextControlName("btnTxtLoginOK");
			if (dalvevikUIHelper.GreenButton("Login", dalvevikUIHelper.smallButtonOff, true, rect) || useJoystick)
			{
				justClickedSignupLogin = true;
				
				drawingLogin = false;
				drawingSignup = false;
				shipPassword = string.Empty;
				
				// The username is saved under the scenario id plus "_txtLogin", which is the key
				// DrawGameTypeNextBack reads back. homeLoaded is cleared so the launch button
				// waits for fresh data after this login.
				if (drawingExtraLogin == true)
				{
					if (currentSelectedGameType != null)
					{
						PlayerPrefs.SetString(currentSelectedGameType.id + "_txtLogin", txtLogin);
						
						currentSelectedGameType.map.homeLoaded = false;
						
						gs.WebAPILogin(txtLogin, txtPassword, "captain");
					}
							   
					 
					drawingExtraLogin = false;
				}
				else
				{
					gs.RequestLogin(txtLogin, txtPassword, rememberMe);
				}
			
				PlayButtonSelect();
			}
		}
		else
		{
			useJoystick = false;
			if (btnLoginScreenListCurrent[btnLoginScreenListIndex] == "btnTxtLoginOK")
			{
				if (joystick.AButtonPressed() == true)
				{
					useJoystick = true;
				}
			}

			GUI.SetNextControlName("btnTxtLoginOK");
			if (dalvevikUIHelper.GreenButton("Signup", dalvevikUIHelper.smallButtonOff, true, rect) || useJoystick)
			{
				justClickedSignupLogin = true;
				
				drawingLogin = false;
				drawingSignup = false;
				shipPassword = string.Empty;
				gs.RequestSignup(txtLogin, txtEmail, txtPassword, rememberMe);
			
				PlayButtonSelect();
			}
		}
			
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.Space(40 * yScale);
		
		GUILayout.EndArea();
		
		// Navigation runs after all controls are drawn, so a highlight change takes effect on the
		// next pass.
		btnLoginScreenListIndex = dalvevikUIHelper.HandleJoystick(btnLoginScreenListIndex, btnLoginScreenListCurrent);
	}
	
	/// <summary>
	/// Returns b unchanged unless isOuya is set. In that case it adds a small Toggle button that
	/// flips b when clicked or when A is pressed while controlName is highlighted.
	/// </summary>
	private bool ToggleHelper(bool b, string controlName, string currentSelected, float postSpace, Rect containerRect)
	{
		if (dalvevikGlobal.isOuya == false)
		{
			return b;
		}
		
		bool useJoystick = false;
		if (currentSelected == controlName)
		{
			if (joystick.AButtonPressed() == true)
			{
				useJoystick = true;
			}
		}
		
		GUI.SetNextControlName(controlName);
		if (dalvevikUIHelper.BlueButton("Toggle", dalvevikUIHelper.superSmallButtonOff, true, containerRect) || useJoystick)
		{
			b = !b;	
		}
		GUILayout.Space(postSpace);
		
		return b;
	}

	void DrawFooter()
	{
		float height = 50 * yScale;
		float width = 2048 * xScale;
		
		// The 2048-unit footer is capped at the screen width so it never runs past the edges.
		if (width > Screen.width)
		{
			width = Screen.width;
		}
		
		GUILayout.BeginArea(new Rect(Screen.width/2 - width/2, Screen.height - height, width, height));
		GUILayout.BeginHorizontal();
		GUILayout.Space(40 * xScale);
		
		string versionLabel = "<color=#666666>Your Version:</color> " + dalvevikVersion.thisVersion;
		// The latest version is shown in red only when it is known (non-empty) and differs from
		// the running build.
		if ((version.version != string.Empty) && (version.version != dalvevikVersion.thisVersion))
		{
			versionLabel = versionLabel + "<color=#666666> - Latest:</color> <color=#ff0000>" + version.version + "</color>";
		}
		
		dalvevikUIHelper.GUILayoutLabel(versionLabel, dalvevikUIHelper.smallText);
		
		GUILayout.FlexibleSpace();
		// Offline mode takes priority over the error state. Only an error shows statusString in
		// red.
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>Network Status:</color> <color=#ff0000>Offline Mode!</color>", dalvevikUIHelper.smallText);
		}
		else if (dalvevikNet.statusCode == dalvevikNetworkController.StatusCode.Error)
		{
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>Network Status:</color> <color=#ff0000>" + dalvevikNet.statusString + "</color>", dalvevikUIHelper.smallText);
		}
		else
		{
			dalvevikUIHelper.GUILayoutLabel("<color=#666666>Network Status:</color> " + dalvevikNet.statusString, dalvevikUIHelper.smallText);
		}
		
		GUILayout.Space(40 * xScale);
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Returns true while any of the listed panels or the chat popup is open. The first match ends
	/// the check.
	/// </summary>
	bool Overlay()
	{
		if (options.drawOptions) 
		{
			return true;
		}
		
		if (drawingCredits) 
		{
			return true;
		}
		
		if (drawingNetworkSettings) 
		{
			return true;
		}
		
		if (drawingLogin)
		{
			return true;
		}
		
		if (drawingSignup)
		{
			return true;
		}

		if (drawingHelp)
		{
			return true;
		}
		
		if (chat.displayPopup)
		{
			return true;
		}
		
		return false;
	}
	
	bool ShipNameUnavailable(string shipName)
	{
		// The comparison is case-insensitive, so "Base", "BASE" and "base" are all rejected.
		string shipNameLC = shipName.ToLower();
		
		if (shipNameLC == "base")
		{
			return true;	
		}
		
		if (shipNameLC == "basebig")
		{
			return true;	
		}
		
		if (shipNameLC == "ball")
		{
			return true;	
		}
		
		if (shipNameLC == "hedronbase")
		{
			return true;	
		}
		
		if (shipNameLC == "flag")
		{
			return true;	
		}
		
		if (shipNameLC == "flagadvanced")
		{
			return true;	
		}
		
		if (shipNameLC == "ball")
		{
			return true;	
		}
		
		if (shipNameLC == "precious")
		{
			return true;	
		}
		
		if (shipNameLC == "ring")
		{
			return true;	
		}
		
		if (shipNameLC == "collectible")
		{
			return true;	
		}
		
		if (shipNameLC == "dodecahedron")
		{
			return true;	
		}
		
		if (shipNameLC == "polyhedron")
		{
			return true;	
		}
		
		if (shipNameLC == "white")
		{
			return true;	
		}
		
		if (shipNameLC == "ship")
		{
			return true;	
		}
		
		if (shipNameLC == "red")
		{
			return true;	
		}
		
		if (shipNameLC == "yellow")
		{
			return true;	
		}
		
		if (shipNameLC == "green")
		{
			return true;	
		}
		
		if (shipNameLC == "blue")
		{
			return true;	
		}
		
		if (shipNameLC == "drone")
		{
			return true;	
		}
		
		if (shipNameLC == "fighter")
		{
			return true;	
		}
		
		if (shipNameLC == "cruiser")
		{
			return true;	
		}
		
		if (shipNameLC == "destroyer")
		{
			return true;	
		}
		
		if (shipNameLC == "battleship")
		{
			return true;	
		}
		
		if (shipNameLC == "sentry")
		{
			return true;	
		}
		
		if (shipNameLC == "mothership")
		{
			return true;	
		}

		if (shipNameLC == "pod")
		{
			return true;	
		}

		if (shipNameLC == "transport")
		{
			return true;	
		}

		if (shipNameLC == "transport-ship")
		{
			return true;	
		}

		if (shipNameLC == "transport-1")
		{
			return true;	
		}
		
		if (shipNameLC == "space station")
		{
			return true;	
		}
		
		if (shipNameLC == "science station")
		{
			return true;	
		}
		
		if (shipNameLC == "aeon")
		{
			return true;	
		}
		
		if (shipNameLC == "astraea")
		{
			return true;	
		}
		
		if (shipNameLC == "outpost")
		{
			return true;	
		}
		
		if (shipNameLC == "nebula")
		{
			return true;	
		}
		
		if (shipNameLC == "artifact")
		{
			return true;	
		}
		
		if (shipNameLC == "gate")
		{
			return true;	
		}
		
		if (shipNameLC == "warp gate")
		{
			return true;	
		}
		
		if (shipNameLC == "cosmic gate")
		{
			return true;	
		}
		
		if (shipNameLC == "ancient gate")
		{
			return true;	
		}

		// These last names are rejected for everyone except the single account name paired with
		// each one, also compared in lower case.
		if (shipNameLC == "uss second prize" && gs.userName.ToLower() != "pilotalpha")
		{
			return true;	
		}

		if (shipNameLC == "pilotalpha" && gs.userName.ToLower() != "pilotalpha")
		{
			return true;	
		}

		if (shipNameLC == "prometheus" && gs.userName.ToLower() != "pilotbravo")
		{
			return true;	
		}
		
		if (shipNameLC == "fhs foe hammer" && gs.userName.ToLower() != "pilotcharlie")
		{
			return true;	
		}
		
		return false;
	}

	/// <summary>
	/// Returns false while offline or for an empty name. Otherwise it returns true if any listed
	/// room's "teamList" property contains a team with this name.
	/// </summary>
	bool ShipNameInUse(string shipName)
	{
		if (dalvevikNetworkController.IsConnected() == false)
		{
			return false;
		}
		
		if (shipName == string.Empty)
		{
			return false;
		}
		
		foreach(RoomInfo nextRoom in roomList)
		{
			string thisTeamList = dalvevikNetProp.GetRoomProperty(nextRoom, "teamList");
			
			if (dalvevikTeam.FindTeam(thisTeamList, shipName) != null)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Both guards run before the role-word checks. While offline, or with an empty name, even
	/// "captain" or "all" is reported as not in use.
	/// </summary>
	bool NameInUse(string playerName)
	{
		if (dalvevikNetworkController.IsConnected() == false)
		{
			return false;
		}
		
		if (playerName == string.Empty)
		{
			return false;
		}
	
		string playerNameLC = playerName.ToLower();
		
		if (playerNameLC == "captain")
		{
			return true;	
		}

		if (playerNameLC == "helm")
		{
			return true;	
		}
		
		if (playerNameLC == "tactical")
		{
			return true;	
		}
		
		if (playerNameLC == "engineering")
		{
			return true;	
		}
		
		if (playerNameLC == "science")
		{
			return true;	
		}
		
		if (playerNameLC == "viewscreen")
		{
			return true;	
		}
		
		if (playerNameLC == "backviewscreen")
		{
			return true;	
		}
		
		if (playerNameLC == "all")
		{
			return true;	
		}
				
		return false;
	}
	
	/// <summary>
	/// Returns null for an unknown resource name. Otherwise it casts the stored entry to
	/// dalvevikConfig.
	/// </summary>
	dalvevikConfig GetConfig(string resourceName)
	{
		if (dalvevikGlobal.configList.ContainsKey(resourceName) == false)
		{
			return null;
		}
		else
		{
			dalvevikConfig conf = (dalvevikConfig)dalvevikGlobal.configList[resourceName];
			return conf;
		}
	}
	
	void DrawGameTypeList(Rect containerRect)
	{
		GUI.color = Color.white;
		
		// Example at xScale 1 with a 1600-wide container: left column 460, gap 40, right column
		// 1100, and a scroll view of 1040.
		int leftContainerWidth = (int)(460 * xScale);
		int middleContainerWidth = (int)(40 * xScale);
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.BeginVertical(GUILayout.Width(leftContainerWidth));
		DrawHeader("Scenario Type");
		GUILayout.Space(18 * yScale);
		DrawGameTypeGroupSelector("beginners", "Getting Started", "Scenerios for beginners");
		DrawGameTypeGroupSelector("coop", "Cooperative", "Players work together");
		DrawGameTypeGroupSelector("pvp", "PVP / Team", "Players verses other Players");
		DrawGameTypeGroupSelector("open", "Open World / MMO", "Explore and Conquer");
		DrawGameTypeGroupSelector("playlist", "Playlists", "Collections of scenarios");
		DrawGameTypeGroupSelector("others", "Created By Other Players", "Made by others");
		DrawGameTypeGroupSelector("yours", "Your Scenarios", "Built by you");
		GUILayout.Space(40 * yScale);
		
		DrawGameTypeNextBack(containerRect);
		GUILayout.EndVertical();
		GUILayout.Space(middleContainerWidth);
		
		int rightContainerWidth = (int)(containerRect.width - (leftContainerWidth + middleContainerWidth));
		
		
		GUILayout.BeginVertical(GUILayout.Width(rightContainerWidth));
		DrawHeader("Choose a Scenario");
		GUILayout.Space(18 * yScale);
		
		totalRowsDisplayed = 0;
		scrollViewHeight = containerRect.height - (160 * yScale);
		// Example at yScale 1 with a 1000-high container: the scroll view is 840 high and 840/170
		// truncates to 4 rows. With isOuya set, the view loses another 100 and the row count is
		// fixed at 5.
		rowsThatFit = (int)(scrollViewHeight/(170 * yScale));
		
		if (dalvevikGlobal.isOuya == true)
		{
			scrollViewHeight = scrollViewHeight - (100 * yScale);
			rowsThatFit = 5;
		}
		
		scenarioListScrollBar.listScroll = GUILayout.BeginScrollView(
			scenarioListScrollBar.listScroll, 
			false, false, 
			GUIStyle.none, 
			GUIStyle.none, GUILayout.Width(rightContainerWidth - 60*xScale), GUILayout.Height(scrollViewHeight));
		DrawGameTypeGroup();
		GUILayout.EndScrollView();
		
		GUILayout.EndVertical();
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Next &gt; is skipped when no scenario is selected. Otherwise it checks upgrade and then
	/// account requirements. If both pass, it starts the custom-detail request and the web-API
	/// quick login, then moves to ship selection.
	/// </summary>
	private void DrawGameTypeNextBack(Rect containerRect)
	{
		string btnName = "btnChooseShip0";
		GUI.SetNextControlName(btnName);
		
		bool useJoystick = false;
		// The A button acts on whichever of these buttons is highlighted in
		// btnShipTypeListCurrent.
		if (btnShipTypeListCurrent[shipTypeListIndex] == btnName)
		{
			if (joystick.AButtonPressed() == true)
			{
				useJoystick = true;
			}
		}
		
		if (currentSelectedGameType == null)
		{
			GUI.color = new Color(1,1,1, 0.3f);
			dalvevikUIHelper.GreenButton("Next >", dalvevikUIHelper.wideButtonOff, true, containerRect);
			GUI.color = Color.white;
		}
		else if (dalvevikUIHelper.GreenButton("Next >", dalvevikUIHelper.wideButtonOff, true, containerRect) || useJoystick)
		{
			PlayButtonSelect();
			// Resetting the faction makes DrawLaunchButton dim the launch button for multi-team
			// scenarios until a faction is chosen again.
			selectedFaction = -1;
			if (currentSelectedGameType.requiresUpgrade == true && dalvevikGlobal.IsUpgraded() == false)
			{
				showNeedsUpgrade = true;
			}
			else if (currentSelectedGameType.requiresAccount == true && gs.isGuest == true)
			{
				showNeedsAccount = true;
			}
			else
			{
				if (currentSelectedGameType.category == "custom")
				{
					gs.RequestCustomScenarioDetails(currentSelectedGameType.id);
				}
				
				// For web-API maps the login result is cleared, the username saved for this
				// scenario is restored and the password is blanked before the quick login is sent.
				if (currentSelectedGameType.map != null && currentSelectedGameType.map.useWebAPI == true)
				{
					gs.webAPILoginSuccessful = false;
					
					txtLogin = PlayerPrefs.GetString(currentSelectedGameType.id + "_txtLogin");
					txtPassword = string.Empty;
					
					gs.WebAPIQLogin(shipName, "captain");
				}
				
				// If drawingExtraLogin is set at this point, the ship picker is not opened and the
				// extra login panel is left to be completed.
				if (drawingExtraLogin == false)
				{
					SwitchToPickShip();
				}
			}
		}
		
		GUI.color = Color.white;
		GUILayout.Space(24 * yScale);

		useJoystick = (btnShipTypeListCurrent[shipTypeListIndex] == "btnBack") && joystick.AButtonPressed();
		GUI.SetNextControlName("btnBack");
		// Back also fires on the B button, returns to the main screen and hides the samplers.
		if (dalvevikUIHelper.RedSmallButtonOff("< Back", false) || useJoystick || joystick.BButtonPressed())
		{
			PlayButtonSelect();
			menuState = dalvevikMainMenu.MenuState.MainScreen;
			
			HideAllSampler();
		}
	}
	
	/// <summary>
	/// Selects the list to draw for currentGameTypeGroup. "yours" and "others" use the
	/// custom-scenario list, "open" also runs the web-API login check each pass, and an
	/// unrecognised group draws nothing.
	/// </summary>
	private void DrawGameTypeGroup()
	{
		if (currentGameTypeGroup == "beginners") 
		{
			DrawGameTypeGroupByCategory("beginners");
		}
		else if (currentGameTypeGroup == "coop") 
		{
			DrawGameTypeGroupByCategory("coop");
		}
		else if (currentGameTypeGroup == "pvp") 
		{
			DrawGameTypeGroupByCategory("pvp");
		}
		else if (currentGameTypeGroup == "open")
		{
			DrawGameTypeGroupByCategory("open");
			CheckWebAPILogin();
		}
		else if (currentGameTypeGroup == "yours") 
		{
			DrawGameTypeCustom("yours");
		}
		else if (currentGameTypeGroup == "others") 
		{
			DrawGameTypeCustom("others");
		}
		else if (currentGameTypeGroup == "playlist") 
		{
			DrawGameTypeGroupByCategory("playlist");
		}
	}
	
	/// <summary>
	/// Draws each global game type whose category matches exactly, in list order, and counts them
	/// in totalRowsDisplayed.
	/// </summary>
	private void DrawGameTypeGroupByCategory(string category)
	{
		totalRowsDisplayed = 0;
		
		foreach (dalvevikGameType gameType in dalvevikGlobal.gameTypes) 
		{
			if (gameType.category == category) 
			{
				totalRowsDisplayed++;
				DrawGameType(gameType, true);
			}
		}
	}
}
