/*
 * Reads the query part of the start address into a name/value map and copies each pair into global
 * settings once. Also decides whether the menu counts as upgraded and whether to ask for feedback.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class dalvevikMainMenu : dalvevikScene {
	
	enum MenuState {
		Begin,
		MainScreen,
		PickGameType,
		PickShipType
	}
	
	private bool IsUpgraded() {
		// The PUNCHERRY and LAN network systems count as upgraded whatever the global flag says.
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.PUNCHERRY) {
			return true;
		}
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN) {
			return true;
		}
		return dalvevikGlobal.IsUpgraded();
	}
	
	public static Dictionary<string, string> GetQueryParams() {
		string query = Application.srcValue;
		// An empty or null string, no "?", or "?" as the last character gives an empty map, so the
		// Substring below always has text.
		if ((query == string.Empty) || (query == null) ||
			(query.IndexOf("?") == -1) || (query.IndexOf("?") == query.Length -1)) {
			return new Dictionary<string, string>();
		}
		query = query.Substring(query.IndexOf("?") + 1);
		return ParseQueryString(query);
	}
	public static Dictionary<string, string> ParseQueryString(string query) {
		Dictionary<string, string> pairs = new Dictionary<string, string>();
		string[] assignments = query.Split('&');
		for (int n = 0; n < assignments.Length; ++n) {
			string[] temp = assignments[n].Split('=');
			// A part without "=" maps to an empty value. Text after a second "=" is dropped, so
			// "a=b=c" gives a → b. A repeated name keeps its last value.
			string name = WWW.UnEscapeURL(temp[0]), value = temp.Length > 1 ? WWW.UnEscapeURL(temp[1]) : string.Empty;
			pairs[name] = value;
		}
		return pairs;
	}
	
	// Applies the start address's query (kioskmode, desireddeviceid, desiredconsole …) to the global settings, once.
	void TryQueryString() {
		if (triedQueryString) return;
		// The flag is set before the loop, so an exception thrown by Set is not retried on a later
		// call.
		triedQueryString = true;
		foreach (KeyValuePair<string, string> pair in GetQueryParams()) {
			dalvevikGlobal.Set(pair.Key, pair.Value);
		}
	}
	
	private bool AskFeedback() {
		if (gs.isGuest) {
			return false;
		}
		if (!gs.IsLoggedIn()) {
			return false;
		}
		// Skip the question on Ouya.
		if (dalvevikGlobal.isOuya) {
			return false;
		}
		return true;
	}
}
