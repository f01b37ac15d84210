/*
 * Captures one scene object's stats, interface and AI components, its display name, its distance
 * from a given position and whether it counts as cloaked. The distance comes from the stats
 * component's GetDistance, and a cloaked object is also pushed to float.MaxValue.
 */
using UnityEngine;

public class ObjectListItem
{
	// Data Members
	public GameObject gameObject;
	public float distance;
	public string objectName;
	public dalvevikStats stats;
	public dalvevikInterface iface;
	public dalvevikAI ai;
	public bool objectCloaked;

	public ObjectListItem(string currentShipName, Vector3 currentPos, GameObject go)
	{
		gameObject = go;
		// A missing dalvevikStats component leaves the distance at float.MaxValue, which sorts the
		// object last.
		distance = float.MaxValue;
		objectName = string.Empty;

		stats = go.GetComponent<dalvevikStats>();
		iface = go.GetComponent<dalvevikInterface>();
		ai = go.GetComponent<dalvevikAI>();
				
		if (stats != null)
		{
			objectName = stats.objectName;
			
			// Calculate Distance
			Vector3 bestpoint = Vector3.zero;
			distance = stats.GetDistance(currentPos, out bestpoint);
		}

		objectCloaked = false;
		if (iface != null)
		{
			// The interface's own cloak flag goes to ShipConsole.DoubleCheckCloak with the viewing
			// ship's name, and that result decides cloaking.
			objectCloaked = ShipConsole.DoubleCheckCloak(currentShipName, iface.IsCloaked(), iface);
		}
		if (objectCloaked == true)
		{
			distance = float.MaxValue;
		}
		
	}
	// <--- ObjectListItem
}
