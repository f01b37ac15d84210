using UnityEngine;

// Runs the scenario's missions on the master client during the game, with dalvevikGlobalVariables.currentMissionInfo
// ("key,guid,name,x:y,status"; empty until one starts and again once the game is left): the first mission (by
// sortOrder) that can start here starts and spawns its startup objects; every few seconds its objects are counted and
// topped up; the objects' messages, and their deaths ("a|d"), complete or fail it.
public class dalvevikMissionControl : MonoBehaviour
{
	public float updateTime = 5f;
	float updateTimeLeft;

	void Update()
	{
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		if (!dalvevikNetworkController.GetSceneNetworkController().InRoom())
		{
			if (!global.warpSequenceActivated) global.currentMissionInfo = string.Empty;
			updateTimeLeft = 0f;
			return;
		}
		if (!dalvevikNetworkController.IsMaster() || GameObject.FindWithTag("LocalPlayer") == null || (updateTimeLeft -= Time.deltaTime) > 0f) return;
		updateTimeLeft = updateTime;
		dalvevikMissionData data;
		dalvevikMission mission = Running(out data);
		if (global.currentMissionInfo == string.Empty) Begin(global);
		else if (mission != null && mission.PeriodicUpdate(System.Array.ConvertAll(FindObjectsOfType(typeof(dalvevikInterface)), o => ((Component)o).gameObject), data.missionGUID)) End(data, mission, true);
	}

	void Begin(dalvevikGlobalVariables global)
	{
		dalvevikGameType gameType = global.GetGameType();
		dalvevikMission first = null;
		foreach (dalvevikMission m in gameType == null ? new dalvevikMission[0] : gameType.missions.ToArray())
			if ((first == null || m.sortOrder < first.sortOrder) && (m.location == string.Empty || m.location == global.currentCoords) && (!m.requiresUpgrade || global.IsUpgraded()) && m.CanStart()) first = m;
		if (first == null) return;
		global.currentMissionInfo = first.key + "," + System.Guid.NewGuid() + "," + first.name + "," + global.currentCoords.Replace(",", ":") + ",started";
		first.CreateStartupObjects(global.currentMissionInfo);
		dalvevikNetworkController.GetSceneNetworkController().ShowText(first.description, first.name, 10f);
	}

	static dalvevikMission Running(out dalvevikMissionData data)
	{
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		data = new dalvevikMissionData(global.currentMissionInfo);
		dalvevikGameType gameType = global.GetGameType();
		string key = data.missionKey;
		return gameType == null || data.missionStatus != "started" ? null : gameType.missions.Find(m => m.key == key);
	}

	// A message an object carries out (on the client that controls it), or "a|d" when it dies.
	public static void Message(dalvevikInterface sender, string msg)
	{
		dalvevikMissionData data;
		dalvevikMission mission = Running(out data);
		if (mission == null) return;
		if (mission.IsComplete(data, sender.ObjectID(), sender.tag, msg)) End(data, mission, true);
		else if (mission.IsFailure(data, sender.ObjectID(), sender.tag, msg)) End(data, mission, false);
	}

	static void End(dalvevikMissionData data, dalvevikMission mission, bool success)
	{
		data.missionStatus = success ? "complete" : "failed";
		dalvevikGlobalVariables.GetSceneGlobalVariables().currentMissionInfo = data.ToString();
		dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
		if (!success)
		{
			net.ShowFailure(mission.name + " failed!");
			return;
		}
		net.ShowSuccess(mission.name + " complete!");
		dalvevikGameService.GetSceneGameService().RequestSuccess(mission.name);
	}
}
