using UnityEngine;

// A ship's turret whose aim (its local rotation as Euler angles) the ship's network object sends to the other clients.
public class dalvevikTurretController : MonoBehaviour
{
	public Vector3 GetInfo()
	{
		return transform.localEulerAngles;
	}

	public void SetInfo(Vector3 aim)
	{
		transform.localEulerAngles = aim;
	}
}
