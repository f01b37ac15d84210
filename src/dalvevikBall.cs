using UnityEngine;

// A ball the ships push about. When it rolls into a team base other than that of the ship that touched it last, the
// master scores a goal for that ship and puts the ball back where it started.
public class dalvevikBall : MonoBehaviour
{
	public int points = 1;
	public dalvevikInterface lastTouch;
	Vector3 home;

	void Start()
	{
		home = transform.position;
	}

	void OnCollisionEnter(Collision collision)
	{
		dalvevikInterface i = dalvevikInterface.GetObjectInterface(collision.collider.gameObject);
		if (i != null && i.tag.Contains("Player")) lastTouch = i;
	}

	public void DropOff(GameObject baseObject)
	{
		int faction = baseObject.GetComponent<dalvevikInterface>().currentFaction;
		if (lastTouch == null || (faction >= 0 && faction == lastTouch.currentFaction)) return;
		dalvevikCollectible.Score(lastTouch, points);
		lastTouch = null;
		rigidbody.position = home;
		rigidbody.velocity = Vector3.zero;
	}
}
