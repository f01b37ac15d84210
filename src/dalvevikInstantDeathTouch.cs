/*
 * Sends the "a|i" message to the dalvevikInterface on any rigidbody that touches this object, by
 * trigger or by collision. Triggers and colliders named Proximity… are skipped, and the message
 * goes out only when that interface reports IControlThis.
 */
using UnityEngine;

public class dalvevikInstantDeathTouch : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		KillByCollider(other);
	}
	
	void OnCollisionEnter(Collision collision) {
        ContactPoint contact = collision.contacts[0];
        // collision, but which object was collided with?
        Collider theirCollider = contact.otherCollider;
        Collider myCollider = contact.thisCollider;
        // Only the first contact is used; OutColliders sorts its two colliders so the other party
        // is the one not under this object's root.
        OutColliders(contact, out myCollider, out theirCollider);
		KillByCollider(theirCollider);
	}
	
	private void KillByCollider(Collider theirCollider){
		if(theirCollider.attachedRigidbody == null) return;
		if(theirCollider.name.StartsWith("Proximity")) return;
		if(theirCollider.isTrigger) return;
		dalvevikInterface theirControl = theirCollider.attachedRigidbody.gameObject.GetComponent<dalvevikInterface>();
		if(theirControl ==null) return;
		// The kill is logged even when this client does not control the target.
		Debug.Log (name + " killed " + theirControl.GetObjectName());
		if(theirControl.IControlThis()){
			theirControl.SendData("a|i");
		}
	}
	
	private void OutColliders(ContactPoint cp, out Collider myCollider, out Collider theirCollider){
        myCollider = cp.thisCollider;
        theirCollider = cp.otherCollider;
        if (myCollider.transform.root != transform.root)
        {
            myCollider = cp.otherCollider;
            theirCollider = cp.thisCollider;
        }

	}
}
