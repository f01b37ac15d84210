using UnityEngine;

// An effect spawned by a ship's multi-effect: on its first frame it sends its message ("w|j|5" jams weapons for 5 s)
// to every other object within range, then goes away after lifeTime.
public class dalvevikMultiEffect : MonoBehaviour
{
	public string dataToSend = string.Empty;
	public float lifeTime = 1f;
	dalvevikInterface owner;
	float range;

	public void SetMultiEffect(dalvevikInterface owner, float range)
	{
		this.owner = owner;
		this.range = range;
		transform.localScale = Vector3.one * range * 2f;
		Destroy(gameObject, lifeTime);
	}

	void Start()
	{
		if (dataToSend == string.Empty || (owner != null && !owner.IControlThis())) return;
		foreach (dalvevikInterface i in FindObjectsOfType(typeof(dalvevikInterface)))
			if (i != owner && Vector3.Distance(i.transform.position, transform.position) < range) i.SendData(dataToSend);
	}
}
