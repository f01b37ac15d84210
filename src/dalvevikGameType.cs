/*
 * Holds one scenario's settings, read from a parsed JSON dictionary through forgiving static
 * getters that turn missing or mistyped values into empty strings, zeros or false. Parse fills the
 * fields, gives defaults for the room name and team count, builds the map from text, an object or
 * a list, and collects missions and named action scripts. dalvevikInterface uses the same getters,
 * and the position and type-code helpers, to read the spawn data that Spawn writes as JSON for the
 * network controller. SetGameOver and CreateLocationFleet act on the scene's controllers while a
 * game runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

// A scenario: one entry of json/gametypes-top ("scenarios"), a custom scenario's JSON, or a web-API map answer.
public class dalvevikGameType
{
	public string id = string.Empty;
	public string gameName = string.Empty;
	public string category = string.Empty;
	public string roomName = string.Empty;
	public bool useMap;
	public dalvevikMap map;
	public string teamType = string.Empty;
	public string[] teamNameList = new string[0];
	public string[] teamColorList = new string[0];
	public int numberOfTeams = 1;
	public string raceBehavior = string.Empty;
	public bool requiresUpgrade;
	public bool requiresAccount;
	public string loginHeading = string.Empty;
	public Dictionary<string, string> actionList = new Dictionary<string, string>();
	public string customJSON = string.Empty;
	public string pendingCustomJSON = string.Empty;
	public string localShipResource = string.Empty;
	public string localShipName = string.Empty;
	public string localShipLayout = string.Empty;
	public string finalGameStatus = string.Empty;
	public List<string> playlist = new List<string>();
	public List<dalvevikMission> missions = new List<dalvevikMission>();

	public dalvevikGameType()
	{
	}

	public dalvevikGameType(Dictionary<string, object> json)
	{
		Parse(json);
	}

	/// <summary>
	/// The raw text is stored before parsing, but Parse overwrites customJSON if the text itself
	/// has a "customJSON" key; text that is not a JSON object reaches Parse as null and only the
	/// category default is applied.
	/// </summary>
	public void ParseCustomScenario(string json)
	{
		customJSON = json;
		Parse(Json.Deserialize(json) as Dictionary<string, object>);
		if (category == string.Empty) category = "custom";
	}

	/// <summary>
	/// missions and actionList are added to rather than replaced, so parsing twice into one object
	/// keeps the earlier entries; playlist is replaced.
	/// </summary>
	void Parse(Dictionary<string, object> d)
	{
		if (d == null) return;
		id = GetString(d, "id");
		gameName = GetString(d, "gameName");
		if (gameName == string.Empty) gameName = GetString(d, "name");
		category = GetString(d, "category");
		roomName = GetString(d, "roomName");
		// Without a roomName, an id "duel" gives the room "sg_duel".
		if (roomName == string.Empty) roomName = "sg_" + id;
		teamType = GetString(d, "teamType");
		teamNameList = GetStrings(d, "teamNameList");
		teamColorList = GetStrings(d, "teamColorList");
		numberOfTeams = GetInt(d, "numberOfTeams");
		// A missing or zero count falls back to the number of team names, at least 1: three names
		// give 3, none give 1.
		if (numberOfTeams <= 0) numberOfTeams = Mathf.Max(1, teamNameList.Length);
		raceBehavior = GetString(d, "raceBehavior");
		requiresUpgrade = GetBool(d, "requiresUpgrade");
		requiresAccount = GetBool(d, "requiresAccount");
		loginHeading = GetString(d, "loginHeading");
		localShipResource = GetString(d, "localShipResource");
		localShipName = GetString(d, "localShipName");
		localShipLayout = GetJSON(d, "localShipLayout");
		// The key is read only when present, so the raw text kept by ParseCustomScenario survives
		// otherwise.
		if (d.ContainsKey("customJSON")) customJSON = GetJSON(d, "customJSON");
		playlist = new List<string>(GetStrings(d, "playlist"));
		useMap = GetBool(d, "useMap");
		object m = d.ContainsKey("map") ? d["map"] : null;
		// A non-empty string, an object and a list each use their own map constructor; any other
		// value leaves map as it was.
		if (m is string && (string)m != string.Empty) map = new dalvevikMap(roomName, (string)m);
		else if (m is Dictionary<string, object>) map = new dalvevikMap(roomName, (Dictionary<string, object>)m);
		else if (m is List<object>) map = new dalvevikMap(roomName, (List<object>)m);
		// Mission entries that are not objects are passed on as null.
		foreach (object o in GetList(d, "missions") ?? new List<object>()) missions.Add(new dalvevikMission(o as Dictionary<string, object>));
		List<object> actions = GetList(d, "actions");
		if (actions == null) return;
		foreach (object o in actions)
		{
			Dictionary<string, object> a = o as Dictionary<string, object>;
			// Entries without an id are skipped, a repeated id overwrites the earlier script, and
			// the script is kept as text or re-serialized JSON.
			if (GetString(a, "id") != string.Empty) actionList[GetString(a, "id")] = GetJSON(a, "script");
		}
	}

	public dalvevikGameType GetPlaylistGameType(int index)
	{
		// An index outside the playlist gives null; otherwise the id is looked up through the
		// scene's global variables.
		if (index < 0 || index >= playlist.Count) return null;
		return dalvevikGlobalVariables.GetSceneGlobalVariables().GetGameType(playlist[index]);
	}

	// the "screen" score: the scenario is over, its status is shown, its running actions stop, and then the players
	// leave for the main menu
	public void SetGameOver()
	{
		dalvevikAction ac = dalvevikAction.GetSceneActionController();
		if (ac != null) ac.StopAllActions();
		dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
		// Without a network controller the actions are still stopped but no status, music or game
		// end follows.
		if (net == null) return;
		if (finalGameStatus == "Failure") net.ShowFailure(string.Empty);
		else if (finalGameStatus == "Success") net.ShowSuccess(string.Empty);
		else net.ShowText("Game Over", string.Empty, 10f);
		// Any status other than "Success", including an empty one, plays the losing music.
		dalvevikAssets.CrossFadeMusic(finalGameStatus == "Success" ? dalvevikAssets.MusicType.Win : dalvevikAssets.MusicType.Lose);
		net.EndGame(10f);
	}

	// spawns a fleet for the location's size (locationType) in its race (a colour name), grouped as given
	public void CreateLocationFleet(dalvevikLocation location, string group)
	{
		Dictionary<string, object> fleet = dalvevikGlobalVariables.GetSceneGlobalVariables().PickFleet(location);
		List<object> ships = GetList(fleet, "ships");
		// A fleet without a "ships" list spawns nothing.
		if (ships == null) return;
		string race = location.race;
		// White or unnamed races use the "Ship" prefix and Hive uses "Alien"; a resource without a
		// hyphen gets the prefix, so "Solo" at a Red location becomes "Red-Solo".
		if (race == "White" || race == string.Empty) race = "Ship";
		if (race == "Hive") race = "Alien";
		float distance = GetFloat(fleet, "distance");
		// The whole fleet shares one centre, 10000 units from the local player when the fleet
		// gives no distance.
		Vector3 center = PosByDistance(distance > 0f ? distance : 10000f);
		foreach (object o in ships)
		{
			Dictionary<string, object> ship = o as Dictionary<string, object>;
			string resource = GetString(ship, "resource");
			if (resource == string.Empty) continue;
			if (!resource.Contains("-")) resource = race + "-" + resource;
			Spawn(ship, resource, group, string.Empty, center);
		}
	}

	public static string GetString(Dictionary<string, object> d, string key)
	{
		// Null values count as missing; anything else is returned as its ToString.
		if (d == null || !d.ContainsKey(key) || d[key] == null) return string.Empty;
		return d[key].ToString();
	}

	public static int GetInt(Dictionary<string, object> d, string key)
	{
		// MiniJSON gives whole numbers as long; other values go through GetFloat and are
		// truncated, so 2.7 gives 2 and "3" gives 3.
		if (d != null && d.ContainsKey(key) && d[key] is long) return (int)(long)d[key];
		return (int)GetFloat(d, key);
	}

	public static float GetFloat(Dictionary<string, object> d, string key)
	{
		if (d == null || !d.ContainsKey(key) || d[key] == null) return 0f;
		object v = d[key];
		if (v is long) return (long)v;
		if (v is double) return (float)(double)v;
		if (v is bool) return (bool)v ? 1f : 0f;
		// Strings are read with the invariant culture, so "1.5" parses the same in every locale.
		return ParseFloat(v.ToString());
	}

	public static bool GetBool(Dictionary<string, object> d, string key)
	{
		if (d == null || !d.ContainsKey(key) || d[key] == null) return false;
		if (d[key] is bool) return (bool)d[key];
		string s = d[key].ToString().Trim().ToLower();
		// "true", "yes" or any non-zero number count as true: "1" and "Yes" give true, "no" gives
		// false.
		return s == "true" || s == "yes" || GetFloat(d, key) != 0f;
	}

	public static List<object> GetList(Dictionary<string, object> d, string key)
	{
		if (d == null || !d.ContainsKey(key)) return null;
		// A value that is not a list gives null, just like a missing key.
		return d[key] as List<object>;
	}

	static string[] GetStrings(Dictionary<string, object> d, string key)
	{
		List<object> l = GetList(d, key);
		if (l == null) return new string[0];
		// Null elements become empty strings, so the array keeps the list's length.
		return l.ConvertAll(o => o == null ? string.Empty : o.ToString()).ToArray();
	}

	// text as is, or other JSON (an object or list) written back as JSON text
	static string GetJSON(Dictionary<string, object> d, string key)
	{
		if (d == null || !d.ContainsKey(key) || d[key] == null) return string.Empty;
		return d[key] is string ? (string)d[key] : Json.Serialize(d[key]);
	}

	static float ParseFloat(string s)
	{
		float r = 0f;
		// A failed TryParse leaves 0, so unreadable text reads as zero.
		float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out r);
		return r;
	}

	// an object of a mission: {"resource", "name", "position" or "distance", "rotation", "count", "behavior", "group", ...}
	public static void ParseObject(Dictionary<string, object> objectInfo, string missionGUID)
	{
		string resource = GetString(objectInfo, "resource");
		// An object without a resource spawns nothing.
		if (resource == string.Empty) return;
		float distance = GetFloat(objectInfo, "distance");
		// The group is lowercased here, unlike the group CreateLocationFleet passes on.
		Spawn(objectInfo, resource, GetString(objectInfo, "group").ToLower(), missionGUID, PosByDistance(distance > 0f ? distance : 10000f));
	}

	// spawns count copies near pos (or at "position") through the network controller, with the spawn data of
	// dalvevikAction's "spawn" command plus missionGUID
	static void Spawn(Dictionary<string, object> info, string resource, string group, string missionGUID, Vector3 pos)
	{
		dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
		if (net == null) return;
		// A bare resource name gets its folder prefix; a path with "/" is used as given.
		if (!resource.Contains("/")) resource = dalvevikGlobalVariables.ResourceFolder(resource) + resource;
		string position = GetString(info, "position");
		string rotation = GetString(info, "rotation");
		// A missing or zero count still spawns one copy.
		int count = Mathf.Max(1, GetInt(info, "count"));
		for (int i = 0; i < count; i++)
		{
			string objName = GetString(info, "name");
			// A given name is kept only for a single copy; otherwise names are generated as
			// "<race>-<code><100..998>", e.g. "<race>-SOL417" for "Aliens/Alien-Solo".
			if (objName == string.Empty || objName.ToUpper() == "AUTO" || count > 1)
				objName = dalvevikGlobalVariables.ColorToRace(resource) + "-" + GetTypeCode(resource) + Random.Range(100, 999);
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["objectName"] = objName.Replace("Environment/", string.Empty);
			// Keys missing from info are written as empty strings, so the reader always finds
			// them.
			foreach (string key in new string[] {"namecolor", "targetname", "deathaction", "groupdeathaction", "despawnaction", "customaction", "waypointaction", "waypointlist"})
				data[key] = GetString(info, key);
			// Without a findbytag, the AI looks for the good guys, AI enemies and AI allies.
			data["findByTag"] = GetString(info, "findbytag") != string.Empty ? GetString(info, "findbytag") : dalvevikAI.allTheGoodGuys + "|AIEnemy|AIAlly";
			data["aiBehavior"] = GetString(info, "behavior") != string.Empty ? GetString(info, "behavior") : "Default";
			data["group"] = group;
			data["missionGUID"] = missionGUID;
			// An explicit position is taken relative to the local player; otherwise each copy
			// lands at its own random point within 300 units of pos.
			Vector3 p = position != string.Empty ? ParsePosition(position, true) : pos + Random.insideUnitSphere * 300f;
			Quaternion rot = rotation != string.Empty ? ParseRotation(rotation, true) : Quaternion.identity;
			net.RequestNetworkInstantiate(resource, Json.Serialize(data), p, rot);
		}
	}

	static Transform LocalPlayer()
	{
		GameObject go = GameObject.FindWithTag("LocalPlayer");
		return go == null ? null : go.transform;
	}

	public static Vector3 PosByDistance(float distance)
	{
		Transform lp = LocalPlayer();
		// With no local player the point is picked around the world origin.
		return (lp == null ? Vector3.zero : lp.position) + Random.onUnitSphere * distance;
	}

	public static Vector3 ParsePosition(string s, bool relative)
	{
		string[] p = s.Split(',');
		// Missing y or z components are 0, so "500" gives (500,0,0); with relative set, the local
		// player's transform maps it, so "0,0,500" lies 500 units ahead of the player.
		Vector3 v = new Vector3(ParseFloat(p[0]), p.Length > 1 ? ParseFloat(p[1]) : 0f, p.Length > 2 ? ParseFloat(p[2]) : 0f);
		Transform lp = relative ? LocalPlayer() : null;
		return lp == null ? v : lp.TransformPoint(v);
	}

	public static Quaternion ParseRotation(string s, bool relative)
	{
		// The text is read as Euler degrees; relative rotations are applied within the player's
		// own rotation.
		Quaternion q = Quaternion.Euler(ParsePosition(s, false));
		Transform lp = relative ? LocalPlayer() : null;
		return lp == null ? q : lp.rotation * q;
	}

	// "Aliens/Alien-Solo" -> "SOL", "Scenarios/TransportShip" -> "TRA"
	public static string GetTypeCode(string resourcePath)
	{
		// "Scenarios/TransportShip" has no hyphen, so LastIndexOf gives -1 and the whole name
		// "TRANSPORTSHIP" is cut to "TRA"; names under three letters are kept whole.
		string s = resourcePath.Substring(resourcePath.LastIndexOf('/') + 1);
		s = s.Substring(s.LastIndexOf('-') + 1).ToUpper();
		return s.Length > 3 ? s.Substring(0, 3) : s;
	}

	public static string EncodeJSON(string s)
	{
		if (s == null) return string.Empty;
		string j = Json.Serialize(s);
		// The text is serialized as a JSON string literal and its quotes are stripped, so a"b
		// becomes a\"b, ready to sit inside quotes in hand-built JSON.
		return j.Substring(1, j.Length - 2);
	}
}
