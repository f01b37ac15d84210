using UnityEngine;

// An item (a flag) that a player ship picks up by touching it and then tows behind it. A team base (dalvevikBase) that
// it reaches hands it here on the master: a base of the carrier's own team, or a neutral one, collects it and scores.
public class dalvevikCollectible : MonoBehaviour
{
	public int points = 1;
	public Vector3 towOffset = new Vector3(0f, 0f, -40f);
	public dalvevikInterface carrier;

	void Update()
	{
		if (carrier != null) transform.position = carrier.transform.TransformPoint(towOffset);
	}

	void OnTriggerEnter(Collider other)
	{
		dalvevikInterface i = dalvevikInterface.GetObjectInterface(other.gameObject);
		if (carrier == null && i != null && i.tag.Contains("Player")) carrier = i;
	}

	public void DropOff(GameObject baseObject)
	{
		int faction = baseObject.GetComponent<dalvevikInterface>().currentFaction;
		if (carrier == null || (faction >= 0 && faction != carrier.currentFaction)) return;
		Score(carrier, points);
		GetComponent<dalvevikInterface>().Remove();
	}

	// the ship's score is a room property, "score-<ship name>"
	public static void Score(dalvevikInterface ship, int points)
	{
		dalvevikNetworkProperties netProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		netProp.CheckInitialized();
		string key = "score-" + ship.GetObjectName();
		int total = netProp.GetRoomPropertyAsInt(key) + points;
		netProp.SetRoomProperty(key, total.ToString());
		dalvevikNetworkController.GetSceneNetworkController().ShowText(ship.GetObjectName() + " scores! (" + total + ")", string.Empty, 5f);
	}
}
