/*
 * Builds a map of locations keyed by their coordinate string from parsed JSON: from a Resources
 * text asset, from a dictionary holding a "locations" list, or from that list directly. Every
 * constructor ends in ParseMapList, which creates each dalvevikLocation, notes whether any has a
 * title, and sizes the grid from the largest coordinates. Callers then look locations up by
 * coords, by race and type, or by team, and can merge in or prune locations.
 */
#pragma warning disable 0219     // Local variable "v" declared but never used
#pragma warning disable 0618     // 'glLocation' is obsolete

using UnityEngine;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

public class dalvevikMap {

	/// <summary>
	/// Only one map type exists; ParseMapDict sets grid whatever mapType string it reads.
	/// </summary>
	public enum MapType : int {
		grid = 0
	}
	
	/// <summary>
	/// Default 5 by 5; ParseMapList overwrites a dimension only when some location gives a positive
	/// size for it.
	/// </summary>
	public int width = 5;
	public int height = 5;
	public bool homeLoaded = true;
	/// <summary>
	/// When set, TotalLocations reports 1000 for a map holding fewer than two locations.
	/// </summary>
	public bool useWebAPI;
	public bool hasLocationTitles;
	public MapType mapType;

	/// <summary>
	/// Set only when built from a dictionary or asset; the list constructor leaves it null.
	/// </summary>
	Dictionary<string,object> mapDictionary;
	Dictionary<string,dalvevikLocation> locationDictionary;

	public dalvevikMap( string roomPrefix, string mapName ) {
		// Resources.Load takes names without extensions, so "map1.txt" loads "json/map1"; a
		// missing asset leaves ta null and reading its text throws.
		TextAsset ta = (TextAsset) Resources.Load("json/" + mapName.Replace(".txt", string.Empty));
		ParseMapDict(roomPrefix, Json.Deserialize( ta.text ) as Dictionary<string, object> );
	}

	public dalvevikMap( string roomPrefix, Dictionary<string,object> dict ) {
		width = 5;
		height = 5;
		ParseMapDict(roomPrefix, dict);
	}
	
	public dalvevikMap( string roomPrefix, List<object> locationList ) {
		ParseMapList(roomPrefix, locationList);
	}
	
	public int TotalLocations() {
		if (locationDictionary == null)
			return 0;
		// A web-API map with fewer than two locations reports 1000 instead of its real count.
		if (useWebAPI && locationDictionary.Count < 2)
			return 1000;
		return locationDictionary.Count;
	}

	void ParseMapDict(string roomPrefix, Dictionary<string,object> dict) {
		mapDictionary = dict;
		width = 5;
		height = 5;
		string mapTypeStr = dalvevikGameType.GetString(mapDictionary, "mapType").ToLower();
		mapType = MapType.grid;
		if (mapTypeStr == "grid")
			mapType = MapType.grid;
		useWebAPI = dalvevikGameType.GetBool(mapDictionary, "useWebAPI");
		List<object> locationList = dalvevikGameType.GetList(mapDictionary, "locations");
		ParseMapList(roomPrefix, locationList);
	}
	
	/// <summary>
	/// Each entry's coords string, e.g. "2,3", is both its dictionary key and the suffix of its
	/// room prefix; the grid size is the largest x and y plus one, so "2,3" alone gives width 3 and
	/// height 4.
	/// </summary>
	void ParseMapList(string roomPrefix, List<object> locationList) {
		locationDictionary = new Dictionary<string,dalvevikLocation>();
		int maxX = 0;
		int maxY = 0;
		hasLocationTitles = false;
		for (int i = 0; i < locationList.Count; i++) {
			Dictionary<string,object> locationInfo = locationList[i] as Dictionary<string,object>;
			string coords = dalvevikGameType.GetString(locationInfo, "coords");
			// Any exception while splitting or reading coords is swallowed, so that entry is still
			// added but does not widen the grid.
			try {
				string[] coordsArray = coords.Split(new char[]{','});
				// The +1 turns a zero-based index into a size: x of 0 means a width of at least 1.
				int x = dalvevikGlobalVariables.CheckInt(coordsArray[0]) + 1;
				int y = dalvevikGlobalVariables.CheckInt(coordsArray[1]) + 1;
				if (x > maxX)
					maxX = x;
				if (y > maxY)
					maxY = y;
			}
			catch {
			}
			// Missing keys fall back to whatever dalvevikGameType returns as the default for that
			// field.
			dalvevikLocation newLocation = new dalvevikLocation();
			newLocation.coords = coords;
			newLocation.title = dalvevikGameType.GetString(locationInfo, "title");
			if (newLocation.title != string.Empty)
				hasLocationTitles = true;
			newLocation.locationStatus = dalvevikGameType.GetInt(locationInfo, "locationStatus");
			newLocation.universeSeed = dalvevikGameType.GetInt(locationInfo, "universeSeed");
			newLocation.asteroidSeed = dalvevikGameType.GetInt(locationInfo, "asteroidSeed");
			newLocation.startForTeamName = dalvevikGameType.GetString(locationInfo, "startForTeam");
			// A prefix "game" and coords "1,2" give "game|1,2".
			newLocation.roomPrefix = roomPrefix + "|" + coords;
			newLocation.sceneObjects = dalvevikGameType.GetList(locationInfo, "sceneObjects");
			newLocation.startupObjects = dalvevikGameType.GetList(locationInfo, "startupObjects");
			newLocation.race = dalvevikGameType.GetString(locationInfo, "race");
			newLocation.locationType = dalvevikGameType.GetString(locationInfo, "locationType");
			newLocation.attachEffect = dalvevikGameType.GetString(locationInfo, "attachEffect");
			newLocation.forceSkyBox = dalvevikGameType.GetInt(locationInfo, "forceSkyBox");
			newLocation.fogStart = dalvevikGameType.GetFloat(locationInfo, "fogStart");
			newLocation.fogEnd = dalvevikGameType.GetFloat(locationInfo, "fogEnd");
			newLocation.spawnDistance = dalvevikGameType.GetFloat(locationInfo, "spawnDistance");
			newLocation.useSpawnPoints = dalvevikGameType.GetBool(locationInfo, "useSpawnPoints");
			newLocation.respawn = dalvevikGameType.GetBool(locationInfo, "respawn");
			newLocation.startupAction = dalvevikGameType.GetString(locationInfo, "action");
			newLocation.planet = dalvevikGameType.GetString(locationInfo, "planet");
			newLocation.sun = dalvevikGameType.GetString(locationInfo, "sun");
			newLocation.customActionInfoText = dalvevikGameType.GetString(locationInfo, "customActionInfoText");
			newLocation.customActionButtonText = dalvevikGameType.GetString(locationInfo, "customActionButtonText");
			// Colors, scene number and ambient light are set only for non-empty strings, leaving
			// dalvevikLocation's defaults otherwise.
			string fcStr = dalvevikGameType.GetString(locationInfo, "fogColor");
			if (fcStr != string.Empty) {
				newLocation.fogColor = UIHelper.HexToColor(fcStr);
			}
			string ccStr = dalvevikGameType.GetString(locationInfo, "cameraColor");
			if (ccStr != string.Empty) {
				newLocation.cameraColor = UIHelper.HexToColor(ccStr);
			}
			string sceneNumberStr = dalvevikGameType.GetString(locationInfo, "sceneNumber");
			if (sceneNumberStr != string.Empty) {
				newLocation.sceneNumber = dalvevikGlobalVariables.CheckInt(sceneNumberStr);
			}
            string alStr = dalvevikGameType.GetString(locationInfo, "ambientLight");
            if (alStr != string.Empty) {
                newLocation.ambientLight = UIHelper.HexToColor(alStr);
            }
            // Add throws on repeated coords, so two entries with the same coords abort the whole
            // parse.
            locationDictionary.Add(coords, newLocation);
		}
		// If every coords failed to parse or was negative, the 5 by 5 default stays.
		if (maxX > 0)
			width = maxX;
		if (maxY > 0)
			height = maxY;
	}

	/// <summary>
	/// Returns the live dictionary, not a copy, so callers' changes affect this map.
	/// </summary>
	public Dictionary<string,dalvevikLocation> GetLocationDictionary() {
		return locationDictionary;
	}
	
	/// <summary>
	/// Entries are keyed by each location's own coords, not newDict's keys; an existing entry with
	/// the same coords is replaced.
	/// </summary>
	public void UpdateLocations(Dictionary<string,dalvevikLocation> newDict) {
		foreach (dalvevikLocation loc in newDict.Values) {
			if (locationDictionary.ContainsKey(loc.coords)) {
				locationDictionary.Remove(loc.coords);
			}
			Debug.Log("Adding Location: " + loc.coords);
			locationDictionary.Add(loc.coords, loc);
		}
	}
	
	public dalvevikLocation FindLocation(string coords) {
		if (! locationDictionary.ContainsKey(coords))
			return null;

		return locationDictionary[coords];
	}
	
	/// <summary>
	/// Returns the first location, in enumeration order, matching both type and race; otherwise it
	/// looks locationType up as a coords key, which finds nothing unless some coords equal that
	/// string.
	/// </summary>
	public dalvevikLocation FindLocation(string race, string locationType) {
		foreach (dalvevikLocation loc in locationDictionary.Values) {
			if (loc.locationType != locationType)
				continue;
			if (loc.race == race) {
				return loc;
			}
		}
		return FindLocation(locationType);
	}

	/// <summary>
	/// Keys are collected first because removing from a Dictionary while enumerating it throws; if
	/// coords names no location, every location is removed.
	/// </summary>
	public void ClearAllBut(string coords) {
		if (locationDictionary == null)
			return;
		
		List<string> removeList = new List<string>();
		foreach (dalvevikLocation loc in locationDictionary.Values) {
			if (loc.coords == coords)
				continue;
			removeList.Add(loc.coords);
		}
		if (removeList.Count <= 0)
			return;
		foreach (string key in removeList) {
			Debug.Log("Removing: " + key);
			locationDictionary.Remove(key);
		}
	}

	/// <summary>
	/// Tries, in order: a location whose startForTeamName equals the team or its color name (e.g.
	/// "Davul" or "Red"), then one marked "any" or "all" ignoring case and spaces, then the first
	/// coords scanning rows y then columns x, then the first enumerated location.
	/// </summary>
	public dalvevikLocation GetStartLocation(string teamName) {
		string txtColor = teamName;
		if (teamName == "Human")
			txtColor = "White";
		if (teamName == "Zurna")
			txtColor = "Yellow";
		if (teamName == "Davul")
			txtColor = "Red";
		if (teamName == "Santoor")
			txtColor = "Green";
		if (teamName == "Udu")
			txtColor = "Blue";

		// An empty team name skips straight to the any/all search.
		if (teamName != string.Empty) {
			foreach (dalvevikLocation loc in locationDictionary.Values) {
				if (loc.startForTeamName == teamName)
					return loc;
				if (loc.startForTeamName == txtColor)
					return loc;
			}
		}

		// Special case for "Any" or "All" teams.
		dalvevikLocation defLocation = null;
		foreach (dalvevikLocation loc in locationDictionary.Values) {
			// Remembers the first enumerated location as the last fallback.
			if (defLocation == null)
				defLocation = loc;
			string teamLower = loc.startForTeamName.ToLower().Trim();
			if (teamLower == "any" || teamLower == "all") {
				return loc;
			}
		}
		
		// If no team matches, use the first location in grid order.
		for (int y = 0; y < height; y ++) {
			for (int x = 0; x < width; x ++) {
				dalvevikLocation loc = FindLocation(x.ToString() + "," + y.ToString());
				if (loc != null)
					return loc;
			}
		}
		// This point is reached only when no location lies inside the grid.
		if (locationDictionary.Count == 1)
			return defLocation;
		dalvevikLocation zeroZero = FindLocation("0,0");
		if (zeroZero == null)
			return defLocation;
		return zeroZero;
	}
}
