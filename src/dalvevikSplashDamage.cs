using UnityEngine;

// A blast from a round or a push force: on its first frame it damages (or, as a push force, pushes away) every object
// within its distance, less the farther away, then goes away after lifeTime.
public class dalvevikSplashDamage : MonoBehaviour
{
	public bool pushForce;
	public float lifeTime = 1f;
	dalvevikInterface owner;
	float distance, damage;

	public void SetSplashDamage(dalvevikInterface owner, float distance, float damage)
	{
		this.owner = owner;
		this.distance = distance;
		this.damage = damage;
		transform.localScale = Vector3.one * distance * 2f;
		Destroy(gameObject, lifeTime);
	}

	public void SetSplashColor(Color c)
	{
		dalvevikWeapon.SetColors(gameObject, c);
	}

	void Start()
	{
		if (distance <= 0f) return;
		// only the client that controls the owner reports damage, so each blast is sent once
		bool report = owner == null || owner.IControlThis();
		foreach (dalvevikInterface i in FindObjectsOfType(typeof(dalvevikInterface)))
		{
			Vector3 p;
			float d = dalvevikStats.GetDistanceFromStats(i.gameObject, transform.position, out p);
			if (i == owner || d >= distance) continue;
			float share = damage * (1f - d / distance);
			if (pushForce)
			{
				if (i.rigidbody != null) i.rigidbody.AddForce((i.transform.position - transform.position).normalized * share, ForceMode.Impulse);
				continue;
			}
			dalvevikShield s = i.GetTheShield();
			if (report) i.RemoteSendData(owner == null ? string.Empty : owner.GetObjectName(), "d", "p", s != null ? "shield-" + s.componentName : i.name,
				share, owner == null ? string.Empty : owner.GetTag());
		}
	}
}
