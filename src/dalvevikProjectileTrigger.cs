/*
 * Forwards trigger contacts from a child collider to the parent projectile's HandleCollision,
 * using the child's own position as the hit point. Afterwards, it pushes any rigidbody it touched
 * along its facing with an impulse of the projectile's force divided by 200; a force of 1000, for
 * example, gives an impulse of 5.
 */
using UnityEngine;

public class dalvevikProjectileTrigger : MonoBehaviour
{
    private dalvevikProjectile myParentProjectile = null;

    void Start()
    {
        myParentProjectile = (dalvevikProjectile)transform.parent.GetComponent<dalvevikProjectile>();
    }


    void OnTriggerEnter(Collider theirCollider)
    {
        // Contacts with objects tagged "Respawn" are dropped here, before the parent sees them.
        if (theirCollider.tag == "Respawn")
        {
            return;
        }


        Vector3 hitPos = transform.position;

        myParentProjectile = transform.parent.GetComponent<dalvevikProjectile>();
        myParentProjectile.HandleCollision(theirCollider, hitPos);

        Rigidbody rbody = theirCollider.attachedRigidbody;
        if (rbody != null)
        {
            // The impulse is applied even when the parent returned early without handling the hit.
            rbody.AddForce(transform.forward * (myParentProjectile.force / 200f), ForceMode.Impulse);
        }

    }
}
