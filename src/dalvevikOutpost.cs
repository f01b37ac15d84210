/*
 * Rotates the object each frame by rotateSpeed degrees per second per axis, only while
 * dalvevikNetworkController reports this client as master; a zero speed skips all work.
 */
#pragma warning disable 0219     // Local variable "v" declared but never used
#pragma warning disable 0618     // 'glLocation' is obsolete

using UnityEngine;

public class dalvevikOutpost : MonoBehaviour {
	
	public Vector3 rotateSpeed;
	bool initialized = false;
	
	void Initialize() {
		initialized = true;
	}

	void Update() {
		if (! initialized)
			Initialize();
		if (rotateSpeed == Vector3.zero)
			return;
		if (! dalvevikNetworkController.IsMaster())
			return;
		float num = Time.deltaTime;
		transform.Rotate(num * rotateSpeed.x, num * rotateSpeed.y, num * rotateSpeed.z);
	}
}
