#pragma warning disable 0219     // Local variable "v" declared but never used
#pragma warning disable 0168     // exception variable declared but not used
#pragma warning disable 0618     // 'glLocation' is obsolete

using UnityEngine;
using System.Collections.Generic;
#if !UNITY_WINRT || UNITY_EDITOR || UNITY_WP8
#endif

using ExitGames.Client.Photon;
public class dalvevikMission {

	public string key = string.Empty;
	public string name = string.Empty;
	public string description = string.Empty;
	public string location = string.Empty;
	public int sortOrder = 0;
	public bool requiresUpgrade = false;
	public string objective = string.Empty;
	public string requiresObjectTag = string.Empty;
	public string failOnTagDeath = string.Empty;
	public bool failOnPlayerDeath = false;
	public List<object> startupObjects;
	public List<object> updateObjects;
	public int updateObjectsIfUnder = 4;
	
	public dalvevikMission() {
	}
	
	// one entry of a scenario's "missions" list
	public dalvevikMission(Dictionary<string, object> d) {
		key = dalvevikGameType.GetString(d, "key");
		name = dalvevikGameType.GetString(d, "name");
		description = dalvevikGameType.GetString(d, "description");
		location = dalvevikGameType.GetString(d, "location");
		sortOrder = dalvevikGameType.GetInt(d, "sortOrder");
		requiresUpgrade = dalvevikGameType.GetBool(d, "requiresUpgrade");
		objective = dalvevikGameType.GetString(d, "objective");
		requiresObjectTag = dalvevikGameType.GetString(d, "requiresObjectTag");
		failOnTagDeath = dalvevikGameType.GetString(d, "failOnTagDeath");
		failOnPlayerDeath = dalvevikGameType.GetBool(d, "failOnPlayerDeath");
		startupObjects = dalvevikGameType.GetList(d, "startupObjects") ?? new List<object>();
		updateObjects = dalvevikGameType.GetList(d, "updateObjects");
		if (d.ContainsKey("updateObjectsIfUnder")) updateObjectsIfUnder = dalvevikGameType.GetInt(d, "updateObjectsIfUnder");
	}
	
	public bool CanStart() {
		if (requiresObjectTag != string.Empty) {
			GameObject go = GameObject.FindGameObjectWithTag(requiresObjectTag);
			if (go == null)
				return false;
		}
		return true;
	}

	public void CreateStartupObjects(string currentMissionInfo) {
		string[] mdata = currentMissionInfo.Split(new char[]{','});
		for (int i = 0; i < startupObjects.Count; i++) {
			Dictionary<string, object> objectInfo = startupObjects[i] as Dictionary<string, object>;
			dalvevikGameType.ParseObject(objectInfo, mdata[1]);
		}
	}

	public bool IsComplete(dalvevikMissionData missionData, string sender, string senderTag, string msg) {
		if (objective == "aially_av") {
			if (senderTag == "AIAlly" && msg.StartsWith("a|v"))
				return true;
		}
		return false;
	}
	
	public bool PeriodicUpdate(GameObject[] aiList, string missionGUID) {
		int aiExists = 0;
		for (int i = 0; i < aiList.Length; i ++) {
			dalvevikInterface ai = aiList[i].GetComponent<dalvevikInterface>();
			if (ai == null)
				continue;
			if (ai.missionGUID == string.Empty)
				continue;
			if (ai.missionGUID != missionGUID)
				continue;
			
			aiExists ++;
		}

		if (updateObjects != null && updateObjects.Count > 0 && aiExists < updateObjectsIfUnder) {
			for (int i = 0; i < updateObjects.Count; i++) {
				Dictionary<string, object> objectInfo = updateObjects[i] as Dictionary<string, object>;
				dalvevikGameType.ParseObject(objectInfo, missionGUID);
			}
		}
		
		if (objective == "destroymissionai" && aiExists <= 0)
			return true;

		return false;
	}

	public bool IsFailure(dalvevikMissionData missionData, string sender, string senderTag, string msg) {

		if (failOnTagDeath != string.Empty) {
			if (senderTag == failOnTagDeath) {
				if (msg.StartsWith("a|d"))
					return true;
			}
		}
		
		if (senderTag == "LocalPlayer") {
			if (msg.StartsWith("b|s") && missionData.missionStatus == "started")
				return true;
			if (failOnPlayerDeath) {
				if (msg.StartsWith("a|d"))
					return true;
				if (msg.StartsWith("a|a|a"))
					return true;
			}
		}
		return false;
	}
}
