/*
 * Central component of each spawned object: PreInitialize, run once from Start or from any getter,
 * caches the object's system components and reads its Photon instantiation data to set its name,
 * faction, group, actions and AI settings. Every command is a pipe-separated string. SendData
 * carries a command out directly when this client controls the object; otherwise it sends the
 * command by RPC to the owner, or to the master client for scene and AI objects. ReceiveData then
 * hands it to the stats, engines, weapons, shields, the AI or a system picked by its code. Die and
 * Remove run death, group and despawn actions and destroy the object once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

// The object's hub: its systems, its identity (from the spawn data), who controls it, and the "code|element|values"
// messages, which go to the controlling client and are carried out there.
public class dalvevikInterface : MonoBehaviour
{
	public enum InterfaceType { Solo, Duet, Trio, Quartet, Quintet }

	public InterfaceType interfaceType = InterfaceType.Solo;
	public dalvevikShipComponent[] allComponents = new dalvevikShipComponent[0];
	public bool forceNoConnect;
	public string createdByTeam = string.Empty;
	public bool instantFleet;
	public bool isBackupFleet;
	public string isBackupFor = string.Empty;
	public string group = string.Empty;
	/// <summary>
	/// -1 means no faction; dalvevikCollectible treats a base with a negative faction as neutral.
	/// </summary>
	public int currentFaction = -1;
	public bool iAmNoPVP;
	public bool isSpawn;
	public dalvevikGameType currentGameType;
	public string originalResourceName = string.Empty;
	public string missionGUID = string.Empty;
	/// <summary>
	/// Set by the cloak that was turned on last; IsPhased looks for a "Phas" prefix.
	/// </summary>
	public string cloakText = string.Empty;
	public string deathAction = string.Empty, groupDeathAction = string.Empty, despawnAction = string.Empty;
	public GameObject gmSelectedObject;
	public ShipConsole console;

	/// <summary>
	/// These arrays are null until PreInitialize, which is why every getter calls it first.
	/// </summary>
	dalvevikEngine[] engines;
	dalvevikWeapon[] weapons;
	dalvevikShield[] shields;
	dalvevikScanner[] scanners;
	dalvevikTractorBeam[] tractors;
	dalvevikHack[] hacks;
	dalvevikCloak[] cloaks;
	dalvevikShieldTransfer[] shieldTransfers;
	dalvevikDropAThing[] dropAThings;
	dalvevikDeflector[] deflectors;
	dalvevikStats stats;
	dalvevikAI ai;
	/// <summary>
	/// removed makes the object ignored by FindByObjectID, Detonate, the group-death check and
	/// SendData.
	/// </summary>
	bool preInitialized, removed;

	// message code and system class
	static readonly string[] codes = { "e", "dalvevikEngine", "w", "dalvevikWeapon", "s", "dalvevikShield", "c", "dalvevikScanner",
		"r", "dalvevikTractorBeam", "m", "dalvevikShieldTransfer", "k", "dalvevikCloak", "f", "dalvevikDeflector", "o", "dalvevikPushForce", "h", "dalvevikHack",
		"n", "dalvevikRam", "u", "dalvevikMultiEffectControl" };

	/// <summary>
	/// The table alternates a code and a class name, so the class name is found and the entry
	/// before it returned: dalvevikWeapon at index 3 gives "w"; a class not in the table gives an
	/// empty string.
	/// </summary>
	public static string CodeOf(dalvevikShipComponent c)
	{
		int i = System.Array.IndexOf(codes, c.GetType().Name);
		return i > 0 ? codes[i - 1] : string.Empty;
	}

	/// <summary>
	/// The match ignores case, takes the first live object and scans every interface in the scene
	/// on each call.
	/// </summary>
	public static GameObject FindByObjectID(string id)
	{
		if (id == null || id == string.Empty) return null;
		foreach (dalvevikInterface i in FindObjectsOfType(typeof(dalvevikInterface)))
			if (!i.removed && i.ObjectID().ToLower() == id.ToLower()) return i.gameObject;
		return null;
	}

	public static dalvevikInterface GetObjectInterface(GameObject go)
	{
		// Walking up the parents lets a hit on a child collider find the ship's root interface; a
		// null object gives null.
		for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			dalvevikInterface i = t.GetComponent<dalvevikInterface>();
			if (i != null) return i;
		}
		return null;
	}

	void Start()
	{
		PreInitialize();
	}

	public void PreInitialize()
	{
		if (preInitialized) return;
		preInitialized = true;
		// The order of allComponents fixes the indexes that Boost uses.
		allComponents = GetComponentsInChildren<dalvevikShipComponent>();
		engines = GetComponentsInChildren<dalvevikEngine>();
		weapons = GetComponentsInChildren<dalvevikWeapon>();
		shields = GetComponentsInChildren<dalvevikShield>();
		scanners = GetComponentsInChildren<dalvevikScanner>();
		tractors = GetComponentsInChildren<dalvevikTractorBeam>();
		hacks = GetComponentsInChildren<dalvevikHack>();
		cloaks = GetComponentsInChildren<dalvevikCloak>();
		shieldTransfers = GetComponentsInChildren<dalvevikShieldTransfer>();
		dropAThings = GetComponentsInChildren<dalvevikDropAThing>();
		deflectors = GetComponentsInChildren<dalvevikDeflector>();
		stats = GetComponent<dalvevikStats>();
		ai = GetComponent<dalvevikAI>();
		// ReadSpawnData runs last because it needs stats and engines.
		ReadSpawnData();
	}

	// The spawn data: JSON (dalvevikAction's spawn), a "***GMSPAWN***" block, or plain text lines (kind, name, faction).
	void ReadSpawnData()
	{
		// "Red-Solo(Clone)" becomes "Red-Solo", the name that drop resources and generated names
		// are built from.
		if (originalResourceName == string.Empty) originalResourceName = name.Replace("(Clone)", string.Empty);
		name = originalResourceName;
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		if (currentGameType == null && global != null) currentGameType = global.GetGameType();
		PhotonView pv = GetComponent<PhotonView>();
		object[] data = pv == null ? null : pv.instantiationData;
		// Only a string in the first slot of the instantiation data is read.
		string s = data != null && data.Length > 0 ? data[0] as string : null;
		// stats must exist on the object, as it is used without a check; the current stats name is
		// kept unless the spawn data gives one.
		string objectName = stats.objectName, findBy = string.Empty, behavior = string.Empty, targetName = string.Empty, waypoints = string.Empty;
		if (s != null && s.StartsWith("***GMSPAWN***"))
		{
			string[] l = s.Split('\n');
			objectName = l[2];
			group = l[3];
			findBy = l[4];
			if (l[5] != string.Empty) stats.nameColor = l[5];
			isSpawn = true;
		}
		else if (s != null && s.TrimStart().StartsWith("{"))
		{
			// These keys are the ones Spawn and dalvevikDropAThing write; the faction changes only
			// when its key is present and otherwise stays -1.
			Dictionary<string, object> d = Json.Deserialize(s) as Dictionary<string, object>;
			objectName = dalvevikGameType.GetString(d, "objectName");
			findBy = dalvevikGameType.GetString(d, "findByTag");
			behavior = dalvevikGameType.GetString(d, "aiBehavior");
			targetName = dalvevikGameType.GetString(d, "targetname");
			waypoints = dalvevikGameType.GetString(d, "waypointlist");
			stats.waypointAction = dalvevikGameType.GetString(d, "waypointaction");
			deathAction = dalvevikGameType.GetString(d, "deathaction");
			groupDeathAction = dalvevikGameType.GetString(d, "groupdeathaction");
			despawnAction = dalvevikGameType.GetString(d, "despawnaction");
			group = dalvevikGameType.GetString(d, "group");
			missionGUID = dalvevikGameType.GetString(d, "missionGUID");
			createdByTeam = dalvevikGameType.GetString(d, "createdByTeam");
			if (d.ContainsKey("faction")) currentFaction = dalvevikGameType.GetInt(d, "faction");
			iAmNoPVP = dalvevikGameType.GetBool(d, "noPVP");
			if (dalvevikGameType.GetString(d, "namecolor") != string.Empty) stats.nameColor = dalvevikGameType.GetString(d, "namecolor");
			isSpawn = true;
		}
		else if (s != null)
		{
			string[] l = s.Split('\n');
			objectName = l.Length > 2 ? l[1] : l[0];
			if (l.Length > 2) currentFaction = dalvevikGlobalVariables.CheckInt(l[2]);
		}
		if (objectName == string.Empty)
			objectName = dalvevikGlobalVariables.ColorToRace(originalResourceName) + "-" + dalvevikGameType.GetTypeCode(originalResourceName) + Random.Range(100, 999);
		stats.objectName = objectName;
		// Waypoints are absolute "x,y,z" points separated by "|"; blank entries are skipped.
		foreach (string w in waypoints.Split('|'))
			if (w.Trim() != string.Empty) stats.waypoints.Add(dalvevikGameType.ParsePosition(w, false));
		// a race or Human ship (the ships whose prefab carries no AI) spawned as an NPC is an AI ship, like the aliens
		if (isSpawn && ai == null && engines.Length > 0)
		{
			// The AIEnemy tag is among the default find-by tags that Spawn writes, so other AI
			// ships can target it.
			ai = gameObject.AddComponent<dalvevikAIDrone>();
			tag = "AIEnemy";
		}
		// Without an AI, the find-by tags, target name and behavior are dropped.
		if (ai == null) return;
		if (findBy != string.Empty) ai.SetFindByTag(findBy);
		if (targetName != string.Empty) ai.SetFindByTargetName(targetName);
		// A behavior that reads as Default leaves stateOverride unchanged.
		if (behavior != string.Empty && dalvevikAI.StateFromString(behavior) != dalvevikAI.State.Default) ai.stateOverride = dalvevikAI.StateFromString(behavior);
	}

	public dalvevikEngine[] GetEngines() { PreInitialize(); return engines; }
	public dalvevikWeapon[] GetWeapons() { PreInitialize(); return weapons; }
	public dalvevikShield[] GetShields() { PreInitialize(); return shields; }
	public dalvevikTractorBeam[] GetTractors() { PreInitialize(); return tractors; }
	public dalvevikHack[] GetHacks() { PreInitialize(); return hacks; }
	public dalvevikCloak[] GetCloaks() { PreInitialize(); return cloaks; }
	public dalvevikScanner[] GetScanners() { PreInitialize(); return scanners; }
	public dalvevikShieldTransfer[] GetShieldTransfers() { PreInitialize(); return shieldTransfers; }
	public dalvevikDropAThing[] GetDropAThings() { PreInitialize(); return dropAThings; }
	public dalvevikDeflector[] GetDeflectors() { PreInitialize(); return deflectors; }
	/// <summary>
	/// Objects here never report teleporters.
	/// </summary>
	public dalvevikShipComponent[] GetTeleporters() { return new dalvevikShipComponent[0]; }
	public dalvevikShield GetTheShield() { PreInitialize(); return shields.Length > 0 ? shields[0] : null; }
	public bool HasDAT() { return GetDropAThings().Length > 0; }
	public bool HasForceField() { return GetDeflectors().Length > 0; }
	public bool HasShieldTransfer() { return GetShieldTransfers().Length > 0; }
	public bool HasCloak() { return GetCloaks().Length > 0; }
	/// <summary>
	/// Push forces are not cached and are searched for on every call.
	/// </summary>
	public dalvevikPushForce[] GetPushForces() { return GetComponentsInChildren<dalvevikPushForce>(); }
	public bool HasPushForce() { return GetPushForces().Length > 0; }

	public dalvevikStats GetStats() { PreInitialize(); return stats; }
	/// <summary>
	/// The object ID and the display name are the same stats name.
	/// </summary>
	public string ObjectID() { return GetStats().objectName; }
	public string GetObjectName() { return GetStats().objectName; }
	public string GetTag() { return gameObject.tag; }

	public void GetHealth(out float current, out float max, out int section)
	{
		current = GetStats().healthCurrent;
		max = stats.healthMax;
		section = 0;
	}

	public bool IsCloaked()
	{
		// The object counts as cloaked while any of its cloaks has effect time left.
		foreach (dalvevikCloak c in GetCloaks()) if (c.effectTimeLeft > 0f) return true;
		return false;
	}

	public bool IsPhased() { return IsCloaked() && cloakText.StartsWith("Phas"); }

	// offline, forced, mine, or (for AI and scene objects) the master client's
	public bool IControlThis()
	{
		// Offline or outside a room, every object is run locally.
		if (forceNoConnect || !PhotonNetwork.inRoom) return true;
		PhotonView pv = GetComponent<PhotonView>();
		// Scene objects, objects without a view and objects with an AI belong to the master
		// client, even an AI ship another client spawned; players' ships belong to their owner.
		if (pv == null || pv.viewID == 0 || pv.isSceneView || GetComponent<dalvevikAI>() != null) return dalvevikNetworkController.IsMaster();
		return pv.isMine;
	}

	public void SendStatsUpdate(string playerName)
	{
		if (ai != null && IControlThis()) ai.StatsUpdate();
	}

	public void SendData(string c, string e, string v) { SendData(c + "|" + e + "|" + v); }
	public void SendData(string c, string e, int v) { SendData(c + "|" + e + "|" + v); }
	/// <summary>
	/// Floats are written in the invariant culture so that P reads "0.5" back on every client.
	/// </summary>
	public void SendData(string c, string e, float v) { SendData(c + "|" + e + "|" + F(v)); }
	public void SendData(string c, string e, int index, string id) { SendData(c + "|" + e + "|" + index + "|" + id); }
	public void SendData(string c, string e, string s, float v) { SendData(c + "|" + e + "|" + s + "|" + F(v)); }
	public void RemoteSendData(string msg) { SendData(msg); }

	public void RemoteSendData(string senderName, string a, string b, string colliderName, float damage, string senderTag)
	{
		// The layout "d|p|sender|collider|damage|tag" puts the damage fields at positions 2 to 5,
		// where ReceiveData reads them.
		SendData(a + "|" + b + "|" + senderName + "|" + colliderName + "|" + F(damage) + "|" + senderTag);
	}

	public void SendData(string msg)
	{
		if (removed) return;
		// The controlling client runs the message at once, with no network round trip.
		if (IControlThis()) { ReceiveData(msg); return; }
		PhotonView pv = GetComponent<PhotonView>();
		// Without a network view the message is dropped.
		if (pv == null || pv.viewID == 0) return;
		// The target chosen here follows the same rules as IControlThis, so the message lands
		// where it will be carried out.
		if (pv.isSceneView || pv.owner == null || GetComponent<dalvevikAI>() != null) pv.RPC("RPCData", PhotonTargets.MasterClient, msg);
		else pv.RPC("RPCData", pv.owner, msg);
	}

	[RPC]
	void RPCData(string msg)
	{
		ReceiveData(msg);
	}

	static string F(float f) { return f.ToString(CultureInfo.InvariantCulture); }
	/// <summary>
	/// Unparsable text gives 0.
	/// </summary>
	static float P(string s) { float f; float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f); return f; }

	void ReceiveData(string msg)
	{
		// An RPC can arrive before Start has run.
		PreInitialize();
		string[] p = msg.Split('|');
		// The prefix is stripped and the rest handled as this object's own message: "ex|e|f|1"
		// runs as "e|f|1".
		if (p[0] == "ex" || p[0] == "targetex") { ReceiveData(msg.Substring(p[0].Length + 1)); return; }
		// Mission control sees every message, even one too short to act on.
		dalvevikMissionControl.Message(this, msg);
		if (p.Length < 2) return;
		// The specific pairs are tested before SystemCommand, so "e|f", "e|r", "w|j" and "s|a"
		// never reach it; "i" is forwarded to the other clients' RPCInfo, and "d" needs six
		// fields.
		if (p[0] == "a") Command(p);
		else if (p[0] == "i") { PhotonView pv = GetComponent<PhotonView>(); if (PhotonNetwork.inRoom && !PhotonNetwork.offlineMode && pv != null && pv.viewID != 0) pv.RPC("RPCInfo", PhotonTargets.Others, msg); }
		else if (p[0] == "d" && p.Length > 5) stats.TakeDamage(p[2], p[3], P(p[4]), p[5]);
		else if (p[0] == "l") { if (console != null) console.AddLogMessage(msg); }
		else if (p[0] == "b") SendMessage("FakeWarp", SendMessageOptions.DontRequireReceiver);
		else if (p[0] == "e" && p[1] == "f") foreach (dalvevikEngine e in engines) e.SetThrustFactor(P(p[2]));
		else if (p[0] == "e" && p[1] == "r" && p.Length > 4) foreach (dalvevikEngine e in engines) e.SetTurn(new Vector3(P(p[2]), P(p[3]), P(p[4])));
		else if (p[0] == "g" && p[1] == "r") stats.healing = (int)P(p[2]);
		else if (p[0] == "g" && p[1] == "b") Boost(p);
		else if (p[0] == "w" && p[1] == "j") foreach (dalvevikWeapon w in weapons) w.jamTimeLeft = P(p[2]);
		else if (p[0] == "s" && p[1] == "a" && p.Length > 3) { foreach (dalvevikShield s in shields) if (s.componentName == p[2]) s.activated = P(p[3]) > 0f; }
		else if (p.Length > 2) SystemCommand(p);
	}

	// "g|b|i|ebr|ebs|ebc|factor": Engineering boosts the range, strength or cool down of component i; one boost at a time
	public void Boost(string[] p)
	{
		// Fewer than five fields gives no index and nothing happens: "g|b|2|ebs|1.5" sets the
		// strength of allComponents[2] to 1.5.
		int i = p.Length > 4 ? (int)P(p[2]) : -1;
		if (i < 0 || i >= allComponents.Length) return;
		// Every boost is reset first, so boosting one component ends the boost on any other.
		foreach (dalvevikShipComponent c in allComponents) c.engBoostRange = c.engBoostStrength = c.engBoostCoolDown = 1f;
		if (p[3] == "ebr") allComponents[i].engBoostRange = P(p[4]);
		if (p[3] == "ebs") allComponents[i].engBoostStrength = P(p[4]);
		if (p[3] == "ebc") allComponents[i].engBoostCoolDown = P(p[4]);
	}

	// "x|t|i|id" aims system i, "x|a|i[|id]" (also "i", and "f" for weapons) starts it, "w|q|i|freq" tunes a weapon.
	void SystemCommand(string[] p)
	{
		int at = System.Array.IndexOf(codes, p[0]);
		int index = (int)P(p[2]);
		// Only an even index is a code; a class name passed as p[0] is rejected.
		if (at < 0 || at % 2 != 0) return;
		List<dalvevikShipComponent> list = new List<dalvevikShipComponent>();
		// The index counts only components of exactly that class, in allComponents order, so
		// "w|a|1" starts the second weapon.
		foreach (dalvevikShipComponent c in allComponents) if (c.GetType().Name == codes[at + 1]) list.Add(c);
		if (index < 0 || index >= list.Count) return;
		dalvevikShipComponent sc = list[index];
		string id = p.Length > 3 ? p[3] : null;
		if (p[1] == "q" && sc is dalvevikWeapon) ((dalvevikWeapon)sc).frequency = (int)P(id);
		else if (p[1] == "t" && sc is dalvevikWeapon) ((dalvevikWeapon)sc).SetTargetID(id ?? string.Empty);
		else if (p[1] == "t") sc.SetTarget(id ?? string.Empty);
		else if (p[1] == "a" || p[1] == "i" || p[1] == "f")
		{
			// An optional id aims the system before it starts.
			if (id != null && id != string.Empty) { if (sc is dalvevikWeapon) ((dalvevikWeapon)sc).SetTargetID(id); else sc.SetTarget(id); }
			sc.Activate();
		}
	}

	// "a|c|x" AI orders, "a|i" instant death, "a|a|a" detonate, "a|v" despawn, "a|w|a" waypoint action
	void Command(string[] p)
	{
		// Only the hull is set to 0; Die is not called here.
		if (p[1] == "i") stats.healthCurrent = 0f;
		else if (p[1] == "a") Detonate();
		else if (p[1] == "v") { RunAction(despawnAction); Remove(); }
		else if (p[1] == "w") { stats.waypointActionRan = true; RunAction(stats.waypointAction); }
		else if (p[1] == "c" && ai != null && p.Length > 2)
		{
			string o = p[2];
			// "r" clears the target and override; "t…" with at least four fields takes the last
			// field as the target name; a, f, i and w pick a state and anything else gives
			// Default.
			if (o == "r") { ai.targetObject = null; ai.SetStateOverride(dalvevikAI.State.Default); }
			else if (o.StartsWith("t") && p.Length > 3) { ai.SetFindByTargetName(p[p.Length - 1]); ai.FindNewTarget(); ai.UpdateTarget(); }
			else ai.SetStateOverride(o == "a" ? dalvevikAI.State.Attack : o == "f" ? dalvevikAI.State.Creep : o == "i" ? dalvevikAI.State.Ignore
				: o == "w" ? dalvevikAI.State.Wander : dalvevikAI.State.Default);
		}
	}

	// AI state of a ship run by another client
	[RPC]
	void RPCInfo(string msg)
	{
		// "o" sets the target by object ID, "s" and "x" cast numbers to AI states, and "a" carries
		// the dontAttack and targeting flags as "1" or other.
		string[] p = msg.Split('|');
		if (ai == null || p.Length < 3) return;
		if (p[1] == "o") ai.targetObject = FindByObjectID(p[2]);
		else if (p[1] == "s") ai.state = (dalvevikAI.State)(int)P(p[2]);
		else if (p[1] == "x") ai.stateOverride = (dalvevikAI.State)(int)P(p[2]);
		else if (p[1] == "a" && p.Length > 3) { ai.dontAttack = p[2] == "1"; ai.useAIControllerTargeting = p[3] == "1"; }
	}

	// splash damage to everything within splashDistance, then death; only once (a mine reports each collider it touches)
	void Detonate()
	{
		// A hull already at 0 means the blast has happened, so later reports from other colliders
		// do nothing.
		if (stats.healthCurrent <= 0f) return;
		foreach (dalvevikInterface i in FindObjectsOfType(typeof(dalvevikInterface)))
		{
			if (i == this || i.removed) continue;
			float d = Vector3.Distance(i.transform.position, transform.position);
			// Damage falls off linearly: splashDamage 100, splashDistance 500 and a target 200
			// away give 100 × (1 − 0.4) = 60.
			if (d < stats.splashDistance) i.RemoteSendData(GetObjectName(), "d", "p", i.name, stats.splashDamage * (1f - d / stats.splashDistance), GetTag());
		}
		stats.healthCurrent = 0f;
	}

	// on the controlling client, when the hull reaches 0
	public void Die()
	{
		if (removed) return;
		// Mission control hears "a|d" before any action runs.
		dalvevikMissionControl.Message(this, "a|d");
		// a ship destroyed by another ship: the battle is reported (the destroyer, then the destroyed)
		if (engines.Length > 0 && stats.lastObjectIDThatDamagedMe != string.Empty) dalvevikGameService.GetSceneGameService().RequestBattle(stats.lastObjectIDThatDamagedMe, GetObjectName());
		// The object's own death action runs before the group check.
		RunAction(deathAction);
		if (group != string.Empty && groupDeathAction != string.Empty)
		{
			// The group action runs only when no other live member of the same group is left in
			// the scene.
			bool last = true;
			foreach (dalvevikInterface i in FindObjectsOfType(typeof(dalvevikInterface))) if (i != this && !i.removed && i.group == group) last = false;
			if (last) RunAction(groupDeathAction);
		}
		// The local player's ship also reports its loss to the network controller.
		if (tag == "LocalPlayer") dalvevikNetworkController.GetSceneNetworkController().ShipDestroyed(this);
		Remove();
	}

	public void Remove()
	{
		if (removed) return;
		// The flag is set before destroying, so repeated calls and late messages are ignored.
		removed = true;
		PhotonView pv = GetComponent<PhotonView>();
		// A networked object in a room is destroyed for every client; otherwise only the local
		// copy goes.
		if (pv != null && pv.viewID != 0 && PhotonNetwork.inRoom) PhotonNetwork.Destroy(gameObject);
		else Destroy(gameObject);
	}

	void RunAction(string actionID)
	{
		dalvevikAction act = dalvevikAction.GetSceneActionController();
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		// An action runs only with a non-empty id, an action controller and a current game type.
		if (actionID != string.Empty && act != null && global.GetGameType() != null) act.ParseActionAtCurrentLocation(actionID);
	}
}
