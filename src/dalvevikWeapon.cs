using UnityEngine;

// Locks on its target and fires: a beam weapon's instant hit sends the damage message ("d|p") to the target, a weapon
// with a projectile launches that round, which sends the message when it hits.
public class dalvevikWeapon : dalvevikShipComponent
{
	public enum LockStatus { Unlocked, Locking, Locked }

	public LockStatus lockStatus = LockStatus.Unlocked;
	public float jamTimeLeft;
	public float lockTime = 1f;
	public float lockTimeLeft;
	public int frequency = -1;
	public dalvevikBeamControl beam;
	public GameObject projectile;
	public float beamTime = 0.5f;
	float beamTimeLeft;

	public LockStatus GetLockStatus() { return lockStatus; }

	public void StartLock()
	{
		if (targetObject == null || jamTimeLeft > 0f) return;
		lockStatus = LockStatus.Locking;
		lockTimeLeft = lockTime;
	}

	public bool CanFire()
	{
		return CanActivate() && lockStatus == LockStatus.Locked && jamTimeLeft <= 0f && targetObject != null;
	}

	public override void HandleUpdate()
	{
		base.HandleUpdate();
		jamTimeLeft = Mathf.Max(0f, jamTimeLeft - Time.deltaTime);
		if (beam != null && beamTimeLeft > 0f && (beamTimeLeft -= Time.deltaTime) <= 0f) beam.Stop();
		if (lockStatus == LockStatus.Unlocked) return;
		dalvevikInterface ti = targetObject == null ? null : targetObject.GetComponent<dalvevikInterface>();
		if (targetObject == null || jamTimeLeft > 0f || (ti != null && ti.IsCloaked())
			|| Vector3.Distance(transform.position, targetObject.transform.position) > CalculatedRange()) lockStatus = LockStatus.Unlocked;
		else if (lockStatus == LockStatus.Locking && (lockTimeLeft -= Time.deltaTime) <= 0f) lockStatus = LockStatus.Locked;
	}

	public void SetTargetID(string id)
	{
		GameObject was = targetObject;
		SetTarget(id);
		if (targetObject != was) lockStatus = LockStatus.Unlocked;
	}

	// "w|f|i": fires when locked, otherwise starts the lock.
	public override void Activate()
	{
		if (CanFire()) Fire();
		else if (lockStatus == LockStatus.Unlocked && CanSeeTarget()) StartLock();
	}

	void Fire()
	{
		coolDownLeft = CalculatedCoolDown();
		RaycastHit hit;
		if (!CanSeeTarget(out hit)) return;
		if (projectile != null) { Launch(); return; }
		if (beam != null)
		{
			beam.UpdateStartPos(currentMountTransform.position);
			beam.UpdateEndPos(hit.point);
			beam.Fire();
			beamTimeLeft = beamTime;
		}
		dalvevikInterface ti = dalvevikInterface.GetObjectInterface(hit.collider.gameObject);
		if (ti == null) return;
		string colliderName = hit.collider.name;
		dalvevikShield shield = hit.collider.GetComponent<dalvevikShield>();
		// a weapon tuned to the shield's frequency passes through it
		if (shield != null) colliderName = shield.shieldFrequency == frequency ? ti.name : "shield-" + shield.componentName;
		ti.RemoteSendData(parentInterface.GetObjectName(), "d", "p", colliderName, CalculatedStrength(), parentInterface.GetTag());
	}

	// the round starts at the mount, turned toward the target, and carries this weapon's damage
	void Launch()
	{
		Vector3 at = currentMountTransform.position;
		GameObject go = (GameObject)Instantiate(projectile, at, Quaternion.LookRotation(targetObject.transform.position - at));
		dalvevikProjectile round = go.GetComponent<dalvevikProjectile>();
		round.SetLauncher(this, parentInterface);
		round.SetupParent(parentInterface);
		round.Fire(targetObject);
	}

	protected override string ButtonText()
	{
		if (coolDownLeft > 0f) return coolDownLeft.ToString("0.0") + "s";
		return lockStatus == LockStatus.Locked ? "Fire" : "Lock";
	}

	protected override string StatusText()
	{
		if (jamTimeLeft > 0f) return "Jammed";
		return lockStatus == LockStatus.Unlocked ? base.StatusText() : lockStatus.ToString();
	}

	public static Color GetColor(string resourceNameLower)
	{
		if (resourceNameLower.StartsWith("alien")) return new Color(0.6f, 0f, 1f);
		if (resourceNameLower.StartsWith("red")) return Color.red;
		if (resourceNameLower.StartsWith("yellow")) return Color.yellow;
		if (resourceNameLower.StartsWith("green")) return Color.green;
		if (resourceNameLower.StartsWith("blue")) return Color.blue;
		return Color.cyan;
	}

	public static void SetColors(GameObject go, Color c)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>()) r.material.SetColor("_TintColor", c);
		foreach (Light l in go.GetComponentsInChildren<Light>()) l.color = c;
	}
}
