using UnityEngine;

// The trigger sphere under a jammer or a mine: on the controlling client it reports every object with an interface
// whose hull or shield (not another detector's sphere) enters or stays in it.
public class dalvevikProximityDetector : MonoBehaviour
{
	public dalvevikInterface parentInterface;
	public dalvevikAIJammer jammer;
	public dalvevikAIMine mine;

	void OnTriggerEnter(Collider other)
	{
		Report(other, true);
	}

	void OnTriggerStay(Collider other)
	{
		Report(other, false);
	}

	void Report(Collider other, bool entered)
	{
		dalvevikInterface iface = dalvevikInterface.GetObjectInterface(other.gameObject);
		if (iface == null || parentInterface == null || iface == parentInterface || other.GetComponent<dalvevikProximityDetector>() != null
			|| !parentInterface.IControlThis()) return;
		dalvevikStats stats = iface.GetStats();
		if (jammer != null && entered) jammer.EnteredProximity(iface.gameObject, stats, iface);
		else if (jammer != null) jammer.StayedInProximity(iface.gameObject, stats, iface);
		if (mine != null && entered) mine.EnteredProximity(iface.gameObject, stats, iface);
		else if (mine != null) mine.StayedInProximity(iface.gameObject, stats, iface);
	}
}
