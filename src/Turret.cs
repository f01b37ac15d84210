using UnityEngine;

// The aiming part of a turret: turns its gun (this transform when none is set) towards the target, turnSpeed degrees a second.
public class Turret : MonoBehaviour
{
	public Transform target;
	public Transform gun;
	public float turnSpeed = 90f;

	void Update()
	{
		Transform t = gun != null ? gun : transform;
		if (target == null || target.position == t.position) return;
		t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(target.position - t.position), turnSpeed * Time.deltaTime);
	}
}
