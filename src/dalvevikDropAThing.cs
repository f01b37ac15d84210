/*
 * Drops a networked object behind the ship, naming it after the ship and copying the ship's name,
 * faction and no-PVP flag into its spawn data.
 */
using UnityEngine;

// Drops a thing ("<race>-Thing-<name>", e.g. a mine) behind the ship, made by and friendly to it.
public class dalvevikDropAThing : dalvevikShipComponent
{
	public string thingList = "Mine";

	public void StartDropAThing(string objectName, int index)
	{
		if (!CanActivate()) return;
		EffectOn();
		// The race is the ship's resource name up to its first hyphen: a ship from "Red-Solo"
		// dropping "Mine" loads "Red-Thing-Mine" from its resource folder.
		string resource = parentInterface.originalResourceName.Split('-')[0] + "-Thing-" + objectName;
		resource = dalvevikGlobalVariables.ResourceFolder(resource) + resource;
		if (Resources.Load(resource) == null)
		{
			Debug.Log("No thing to drop: " + resource);
			return;
		}
		// The dropped object's name is "(DAT)<ship>-<thing><100..998>", so two drops of the same
		// thing rarely share a name.
		string data = "{\"objectName\":\"(DAT)" + parentInterface.GetObjectName() + "-" + objectName + Random.Range(100, 999)
			+ "\", \"createdByTeam\":\"" + parentInterface.GetObjectName() + "\", \"faction\":" + parentInterface.currentFaction
			+ ", \"noPVP\":" + (parentInterface.iAmNoPVP ? "true" : "false") + "}";
		Transform t = parentInterface.transform;
		// It appears 100 units behind the ship, facing the ship's way.
		dalvevikNetworkController.NetworkInstantiate(resource, data, t.position - t.forward * 100f, t.rotation, dalvevikNetworkController.NetworkLevels.AI, true);
	}

	public override void ConsoleActivate(dalvevikInterface iface, int instanceNo)
	{
		// The console drops only the first entry of the pipe-separated thingList.
		StartDropAThing(thingList.Split('|')[0], instanceNo);
	}
}
