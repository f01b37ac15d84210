using UnityEngine;
using System.Collections.Generic;

// The local player's station console on the ship: it drives the ship (the object tagged "LocalPlayer" unless
// SetShip points it at another), feeds and draws the station consoles it owns, and fills the HTML HUD.
public class ShipConsole : MonoBehaviour
{
	public enum ConsoleType { Captain, Helm, Tactical, Engineering, Science, Viewscreen, BackViewscreen }

	public ConsoleType currentDrawingConsole = ConsoleType.Captain;
	public ShipConsoleHelm shipConsoleHelm;
	public ShipConsoleEngineering shipConsoleEngineering;
	public ShipConsoleGM shipConsoleGM;
	public List<GameObject> fullObjectList = new List<GameObject>();
	public bool initialized;
	public bool warpMode;

	public GameObject ship;
	public GameObject currentTarget;
	public string sortMode = "default";
	public bool hideUI;
	public bool drawGM;
	public string focus = string.Empty;

	// Thrust change per frame for each unit of the helm's speedChange, and the factor of an engineering boost.
	public float speedStep = 0.01f;
	public float boostFactor = 1.5f;

	// The seats of each crew size, in dalvevikInterface.InterfaceType order (as in UIHelper's station popup).
	// The captain also works every station that has no seat on the ship.
	public static string[] crewSeats = {
		"Captain", "Captain Tactical", "Captain Engineering Science",
		"Captain Helm Tactical Engineering", "Captain Helm Tactical Engineering Science" };

	private dalvevikGlobalVariables dalvevikGlobal;
	private UIHelper dalvevikUIHelper;
	private dalvevikUIBuilder uiBuilder;
	private dalvevikOptions options;
	private dalvevikInterface shipInterface;
	private List<ObjectListItem> objectList = new List<ObjectListItem>();
	private float listTimeLeft;

	public static ShipConsole GetSceneShipConsole()
	{
		GameObject go = GameObject.Find("ShipConsoleController");
		if (go == null) go = GameObject.Find("ShipConsoleController(Clone)");
		if (go == null)
		{
			// the game level's radar comes with its console, before the camera that follows the console's ship starts
			dalvevikRadarController.GetSceneRadar();
			go = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceShipConsoleController));
		}
		return go.GetComponent<ShipConsole>();
	}

	// The final cloak verdict for the viewing ship: a ship never hides from itself.
	public static bool DoubleCheckCloak(string currentShipName, bool isCloaked, dalvevikInterface iface)
	{
		return isCloaked && iface.GetObjectName() != currentShipName;
	}

	void Start()
	{
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikUIHelper = UIHelper.GetSceneUIHelper();
		uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		options = dalvevikOptions.GetSceneOptions();
		dalvevikUIHelper.SetOptions(options);

		if (shipConsoleHelm == null) shipConsoleHelm = GetComponent<ShipConsoleHelm>();
		shipConsoleHelm.parentConsole = this;
		shipConsoleHelm.dalvevikUIHelper = dalvevikUIHelper;
		shipConsoleHelm.uiBuilder = uiBuilder;
		if (shipConsoleEngineering == null) shipConsoleEngineering = GetComponent<ShipConsoleEngineering>();
		shipConsoleEngineering.parentConsole = this;
		shipConsoleEngineering.dalvevikUIHelper = dalvevikUIHelper;
		shipConsoleEngineering.uiBuilder = uiBuilder;
		if (shipConsoleGM == null) shipConsoleGM = GetComponent<ShipConsoleGM>();
		shipConsoleGM.parentConsole = this;
		shipConsoleGM.dalvevikUIHelper = dalvevikUIHelper;

		foreach (ConsoleType t in System.Enum.GetValues(typeof(ConsoleType)))
			if (t.ToString().ToLower() == dalvevikGlobal.Get("consoleName").ToLower()) currentDrawingConsole = t;
	}

	// Points the console at the ship it drives.
	public void SetShip(GameObject go)
	{
		ship = go;
		shipInterface = go.GetComponent<dalvevikInterface>();
		if (shipInterface != null) shipInterface.console = this;
		currentTarget = null;
		shipConsoleHelm.Reset();
		shipConsoleEngineering.Reset();
		initialized = false;
		dalvevikCamera.Follow(go);
	}

	void Update()
	{
		if (shipInterface == null)
		{
			initialized = false;
			// a crew member's ship, or the escape pod, is the one that has the team's name
			GameObject go = GameObject.FindGameObjectWithTag("LocalPlayer");
			if (go == null) go = dalvevikInterface.FindByObjectID(dalvevikGlobal.Get("teamName"));
			if (go == null || go.GetComponent<dalvevikInterface>() == null) return;
			go.tag = "LocalPlayer";
			SetShip(go);
		}

		if (!initialized)
		{
			if (!dalvevikNetworkController.GetSceneNetworkController().InRoom()) return;
			uiBuilder.SetShipConsole(this);
			initialized = true;
			SwitchConsole(currentDrawingConsole);
		}

		if (warpMode) return;

		if (Covers(ConsoleType.Helm)) Steer();

		listTimeLeft -= Time.deltaTime;
		if (listTimeLeft <= 0f)
		{
			listTimeLeft = 1f;
			RefreshObjectList();
		}

		DrawHUD();
	}

	// Applies the helm's input to the engine and writes the speed back for the speed bar.
	private void Steer()
	{
		ShipConsoleHelm h = shipConsoleHelm;
		h.CheckHelmInput();
		dalvevikEngine e = GetEngine();
		if (e == null) return;

		float thrust = h.useSpeedSet ? h.speedSet : e.GetThrustFactor();
		thrust = Mathf.Clamp(thrust + h.speedChange * speedStep, -0.2f, 1f);
		// Through the ship's messages, so a helm on another client than the ship's reaches its engine.
		// On the ship's own client the messages have set the engine already; elsewhere it shows what was sent.
		if (thrust != e.GetThrustFactor()) shipInterface.SendData("e", "f", thrust);
		if (h.turnDesired != e.turnDesired) shipInterface.SendData("e|r|" + Num(h.turnDesired.x) + "|" + Num(h.turnDesired.y) + "|" + Num(h.turnDesired.z));
		if (!shipInterface.IControlThis())
		{
			e.SetThrustFactor(thrust);
			e.SetTurn(h.turnDesired);
		}
		h.desiredSpeed = e.GetThrustFactor();
		h.speedChange = 0;
		h.useSpeedSet = false;
	}

	static string Num(float f) { return f.ToString(System.Globalization.CultureInfo.InvariantCulture); }

	void OnGUI()
	{
		if (!initialized || warpMode) return;

		if (hideUI && GUI.Button(new Rect(Screen.width - 160, 10, 150, 40), dalvevikUIHelper.LanguageFilter("Show UI")))
			HandleHideUI(false);

		float xScale, yScale;
		dalvevikUIHelper.GetScale(out xScale, out yScale);
		int buttonID = 0;

		if (Covers(ConsoleType.Helm))
		{
			shipConsoleHelm.Draw(hideUI, shipInterface, 400 * xScale, xScale, yScale);
			shipConsoleHelm.DrawHelmControls(hideUI, shipInterface, UIHelper.HexToColor(dalvevikUIHelper.GetConsoleColor(ConsoleType.Helm)), xScale, yScale);
			foreach (dalvevikShipComponent c in shipInterface.allComponents)
				if (c.consoleType == dalvevikShipComponent.ConsoleType.Helm && !(c is dalvevikEngine) && !(c is dalvevikWarpDrive)) buttonID++;
			dalvevikWarpDrive warp = ship.GetComponentInChildren<dalvevikWarpDrive>();
			if (warp != null && !hideUI) warp.DrawWarp(xScale, yScale);
		}

		// The other stations' components, numbered per class as the helm does, on the buttons after the helm's.
		Dictionary<System.Type, int> typeCount = new Dictionary<System.Type, int>();
		foreach (dalvevikShipComponent c in shipInterface.allComponents)
		{
			int instanceNo = typeCount.ContainsKey(c.GetType()) ? typeCount[c.GetType()] + 1 : 0;
			typeCount[c.GetType()] = instanceNo;

			ConsoleType t = (ConsoleType)(int)c.consoleType;
			if (t == ConsoleType.Helm || t == ConsoleType.Engineering || !Covers(t)) continue;

			if (dalvevikUIHelper.ButtonIDPressed(buttonID, c is dalvevikWeapon ? "FireAll" : string.Empty) && c.CanActivate())
				c.ConsoleActivate(shipInterface, instanceNo);

			if (!hideUI) c.Draw(shipInterface, instanceNo, xScale, yScale, buttonID);
			buttonID++;
		}

		// Engineering draws its panels and its components on the next buttons, then the shield's modulation.
		if (Covers(ConsoleType.Engineering))
		{
			shipConsoleEngineering.firstButtonID = buttonID;
			shipConsoleEngineering.Draw(hideUI, 400 * xScale, 400 * xScale, shipInterface, xScale, yScale);
			foreach (dalvevikShipComponent c in shipInterface.allComponents)
				if (c.consoleType == dalvevikShipComponent.ConsoleType.Engineering) buttonID++;
			shipConsoleEngineering.DrawShieldFreqChange(hideUI, shipInterface, false, xScale, yScale, new Rect(), buttonID);
		}

		if (drawGM) shipConsoleGM.Draw(UIHelper.HexToColor(dalvevikUIHelper.GetConsoleColor(currentDrawingConsole)), 400 * xScale, 400 * xScale, shipInterface, xScale, yScale);
	}

	// The stations this ship has seats for, then the view screens.
	public List<ConsoleType> Seats()
	{
		List<ConsoleType> seats = new List<ConsoleType>();
		int crew = shipInterface == null ? 0 : (int)shipInterface.interfaceType;
		foreach (string s in crewSeats[crew].Split(' ')) seats.Add((ConsoleType)System.Enum.Parse(typeof(ConsoleType), s));
		seats.Add(ConsoleType.Viewscreen);
		seats.Add(ConsoleType.BackViewscreen);
		return seats;
	}

	// Whether the current console works that station.
	public bool Covers(ConsoleType t)
	{
		if (currentDrawingConsole == t) return true;
		if (currentDrawingConsole != ConsoleType.Captain || t >= ConsoleType.Viewscreen) return false;
		return !Seats().Contains(t);
	}

	public void SwitchConsole(ConsoleType t)
	{
		currentDrawingConsole = t;
		dalvevikGlobal.Set("consoleName", t.ToString().ToLower());
		dalvevikNetworkController.GetSceneNetworkController().SeatCrew();
		shipConsoleHelm.Reset();
		if (GetEngine() != null) GetEngine().SetTurn(Vector3.zero);
		uiBuilder.SwitchConsole();

		dalvevikUIBuilder.SetDisplay(uiBuilder.helmControls, "none");
		string engineering = Covers(ConsoleType.Engineering) ? "block" : "none";
		dalvevikUIBuilder.SetDisplay(uiBuilder.repairContainer, engineering);
		dalvevikUIBuilder.SetDisplay(uiBuilder.boostContainer, engineering);
		dalvevikUIBuilder.SetDisplay(uiBuilder.focusContainer, Covers(ConsoleType.Science) ? "block" : "none");
		DrawSwitches();
	}

	public dalvevikInterface GetTargetInterface()
	{
		return shipInterface;
	}

	public GameObject GetCurrentTarget()
	{
		return currentTarget;
	}

	public void SetTarget(GameObject go)
	{
		currentTarget = go;
		DrawTargetList();
	}

	public dalvevikEngine GetEngine()
	{
		if (ship == null) return null;
		return ship.GetComponentInChildren<dalvevikEngine>();
	}

	public string GetShipName()
	{
		dalvevikStats s = ship.GetComponent<dalvevikStats>();
		if (s == null || s.objectName == string.Empty) return ship.name;
		return s.objectName;
	}

	public bool HideUI()
	{
		return hideUI;
	}

	// A line for the log in the HUD, which dalvevikChat keeps (Unity colour tags are allowed), or a ship log message
	// from the ship's interface: "l|<console>|<code>|<object ID>".
	public void AddLogMessage(string s)
	{
		string[] p = s.Split('|');
		if (p.Length == 4 && p[0] == "l")
		{
			string code = p[2].Substring(0, 1);
			s = p[1] + ": " + (code == "y" ? "Targeted by " : code == "c" ? "Scanning " : code == "v" ? "Scanned by "
				: code == "u" ? "Tractored by " : p[2] + " ") + p[3];
		}
		dalvevikChat.GetSceneChat().AddLogMessage(dalvevikUIBuilder.UnityToHtml(s));
	}

	public void PlayButtonPress()
	{
		dalvevikGlobal.PlayButtonPress();
	}

	public void PlayButtonClick()
	{
		PlayButtonClick(0);
	}

	public void PlayButtonClick(int which)
	{
		if (which == 0) dalvevikGlobal.PlayButtonSelect();
		else dalvevikGlobal.PlayChirp();
	}

	// Lists the scene's objects (those with stats); the HUD lists the others this ship can see.
	public void RefreshObjectList()
	{
		fullObjectList.Clear();
		objectList.Clear();
		string myName = GetShipName();
		foreach (dalvevikStats s in FindObjectsOfType(typeof(dalvevikStats)))
		{
			fullObjectList.Add(s.gameObject);
			if (s.gameObject == ship) continue;
			ObjectListItem item = new ObjectListItem(myName, ship.transform.position, s.gameObject);
			if (!item.objectCloaked) objectList.Add(item);
		}
		if (sortMode == "name") objectList.Sort((a, b) => string.Compare(a.objectName, b.objectName));
		if (sortMode == "distance") objectList.Sort((a, b) => a.distance.CompareTo(b.distance));
		if (!objectList.Exists(i => i.gameObject == currentTarget)) currentTarget = null;
		DrawTargetList();
	}

	private void DrawTargetList()
	{
		if (uiBuilder.targetNames == null) return;
		string names = string.Empty, distances = string.Empty, buttons = string.Empty;
		foreach (ObjectListItem i in objectList)
		{
			bool targeted = i.gameObject == currentTarget;
			names += "<div>" + i.objectName + "</div>";
			distances += "<div>" + Mathf.RoundToInt(i.distance).ToString() + "</div>";
			buttons += "<div class=\"targetButton" + (targeted ? " targetButtonSelected" : string.Empty)
				+ "\" value=\"target_" + i.objectName + "\" onmousedown=\"dalvevikUIBuilder.UIHandler\">"
				+ dalvevikUIHelper.LanguageFilter(targeted ? "Targeted" : "Target") + "</div>";
		}
		uiBuilder.SetElement(uiBuilder.targetNames, names);
		uiBuilder.SetElement(uiBuilder.targetDistances, distances);
		uiBuilder.SetElement(uiBuilder.targetButtons, buttons);
	}

	// The ship's crew record in the room's team list.
	private dalvevikTeam GetTeam(dalvevikTeam[] teams)
	{
		foreach (dalvevikTeam team in teams) if (team.teamName == dalvevikGlobal.Get("teamName")) return team;
		return new dalvevikTeam();
	}

	private void DrawSwitches()
	{
		string names = string.Empty, players = string.Empty, switches = string.Empty, ejects = string.Empty;
		dalvevikTeam team = GetTeam(dalvevikTeam.FromTeamList(dalvevikNetworkProperties.GetSceneNetworkProperties().GetRoomProperty("teamList")));
		foreach (ConsoleType t in Seats())
		{
			bool current = t == currentDrawingConsole;
			string player = team.AtConsole(t.ToString());
			names += "<div>" + dalvevikUIHelper.LanguageFilter(t.ToString()) + "</div>";
			players += "<div>" + (player == string.Empty ? "&nbsp;" : player) + "</div>";
			switches += "<div class=\"switchButton" + (current ? " switchButtonSelected" : string.Empty)
				+ "\" value=\"switch_" + t.ToString() + "\" onmousedown=\"dalvevikUIBuilder.UIHandler\">"
				+ dalvevikUIHelper.LanguageFilter(current ? "Current" : "Switch") + "</div>";
			ejects += currentDrawingConsole != ConsoleType.Captain || t == ConsoleType.Captain || player == string.Empty ? "<div>&nbsp;</div>"
				: "<div class=\"ejectButton\" value=\"eject_" + t.ToString() + "\" onmousedown=\"dalvevikUIBuilder.UIHandler\">"
				+ dalvevikUIHelper.LanguageFilter("Eject") + "</div>";
		}
		uiBuilder.SetElement(uiBuilder.consoleSwitchNames, names);
		uiBuilder.SetElement(uiBuilder.consoleSwitchPlayers, players);
		uiBuilder.SetElement(uiBuilder.consoleSwitchSwitches, switches);
		uiBuilder.SetElement(uiBuilder.consoleSwitchEjects, ejects);
	}

	private void DrawHUD()
	{
		if (uiBuilder.divShipName == null) return;
		uiBuilder.SetElement(uiBuilder.divShipName, GetShipName());
		uiBuilder.SetElement(uiBuilder.divConsoleName, dalvevikUIHelper.LanguageFilter(currentDrawingConsole.ToString()));

		string info = string.Empty;
		dalvevikStats s = dalvevikStats.GetObjectStats(currentTarget);
		if (s != null)
		{
			Vector3 point;
			info = s.objectName + " " + Mathf.RoundToInt(s.GetDistance(ship.transform.position, out point)).ToString();
		}
		uiBuilder.SetElement(uiBuilder.targetInfo, info);
		dalvevikUIBuilder.SetDisplay(uiBuilder.targetInfoContainer, info == string.Empty ? "none" : "block");
	}

	public void HandleClickedView()
	{
		PlayButtonPress();
		dalvevikRadarController radar = dalvevikRadarController.GetSceneRadar();
		radar.display = !radar.display;
	}

	public void HandleHideUI(bool hide)
	{
		PlayButtonPress();
		hideUI = hide;
	}

	public void HandleClickedOptions()
	{
		PlayButtonPress();
		options.drawOptions = !options.drawOptions;
	}

	public void HandleClickedControls()
	{
		PlayButtonPress();
		options.drawControls = !options.drawControls;
	}

	public void HandleClickedGM()
	{
		PlayButtonPress();
		drawGM = !drawGM;
	}

	// Component cards use "componentButtonID_" ids, which the builder hands to the components; no other card exists.
	public void HandleFunctionClick(string id) { }

	// A station another player holds is not taken.
	public void HandleSwitch(string id)
	{
		dalvevikTeam team = GetTeam(dalvevikTeam.FromTeamList(dalvevikNetworkProperties.GetSceneNetworkProperties().GetRoomProperty("teamList")));
		foreach (ConsoleType t in Seats())
		{
			string player = team.AtConsole(t.ToString());
			if (t.ToString().ToLower() != id || (player != string.Empty && player != dalvevikNetworkController.GetPlayerName())) continue;
			PlayButtonPress();
			SwitchConsole(t);
		}
	}

	// The captain frees another station of the ship in the room's team list.
	public void HandleEject(string id)
	{
		if (currentDrawingConsole != ConsoleType.Captain || id == "captain") return;
		dalvevikNetworkProperties netProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		dalvevikTeam[] teams = dalvevikTeam.FromTeamList(netProp.GetRoomProperty("teamList"));
		dalvevikTeam team = GetTeam(teams);
		string player = team.AtConsole(id);
		if (player == string.Empty) return;
		PlayButtonPress();
		typeof(dalvevikTeam).GetField(id).SetValue(team, string.Empty);
		netProp.SetRoomProperty("teamList", dalvevikTeam.ToTeamList(teams));
		AddLogMessage(player + " ejected from " + id);
		DrawSwitches();
	}

	// id is the object ID (its name), in any case.
	public void HandleTarget(string id)
	{
		foreach (ObjectListItem i in objectList)
		{
			if (i.objectName.ToLower() != id.ToLower()) continue;
			PlayButtonPress();
			SetTarget(i.gameObject);
			return;
		}
	}

	public void HandleSort(string id)
	{
		PlayButtonPress();
		sortMode = id;
		RefreshObjectList();
	}

	// The repair rows: 0 is the hull, then the first engine and the first shield when the ship has them, then each
	// weapon (ShipConsoleEngineering's list).
	public void HandleRepair(string id)
	{
		int index;
		if (!int.TryParse(id, out index) || shipInterface == null) return;
		int rows = 1 + shipInterface.GetWeapons().Length;
		if (shipInterface.GetEngines().Length > 0) rows++;
		if (shipInterface.GetShields().Length > 0) rows++;
		if (index < 0 || index >= rows) return;
		PlayButtonPress();
		shipInterface.SendData("g|r|" + index);
		if (!shipInterface.IControlThis()) ship.GetComponent<dalvevikStats>().healing = index;
	}

	// id is "ebr|ebs|ebc" (range, strength, cool down), the component's name and its number among neighbouring
	// components of that name and class, lowercased. One boost is on at a time.
	public void HandleBoost(string id)
	{
		string[] p = id.Split('|');
		if (p.Length != 3 || shipInterface == null || (p[0] != "ebr" && p[0] != "ebs" && p[0] != "ebc")) return;
		dalvevikShipComponent boosted = null;
		foreach (dalvevikShipComponent c in shipInterface.allComponents)
		{
			int n = -1;
			string previous = null;
			foreach (dalvevikShipComponent o in shipInterface.allComponents)
			{
				if (o.GetType() != c.GetType()) continue;
				n = o.componentName == previous ? n + 1 : 0;
				previous = o.componentName;
				if (o == c) break;
			}
			if (c.componentName.ToLower() == p[1] && c.componentName != "Blink" && n.ToString() == p[2]) boosted = c;
		}
		if (boosted == null) return;

		PlayButtonPress();
		// Through the ship's messages, so Engineering on another client than the ship's reaches it; shown there at once too.
		string msg = "g|b|" + System.Array.IndexOf(shipInterface.allComponents, boosted) + "|" + p[0] + "|" + Num(boostFactor);
		shipInterface.SendData(msg);
		if (!shipInterface.IControlThis()) shipInterface.Boost(msg.Split('|'));
	}

	public void HandleFocus(string id)
	{
		PlayButtonPress();
		focus = id;
	}

	// Modulates the ship's shield to its next frequency unless a change is already under way.
	public void HandleFrequencyChange()
	{
		dalvevikShield shield = ship.GetComponentInChildren<dalvevikShield>();
		if (shield == null || shield.nextShieldFrequency >= 0) return;
		PlayButtonPress();
		shield.SetNextFrequency((shield.shieldFrequency + 1) % dalvevikShield.shieldFrequencies);
	}
}
