/*
 * A homing bomb AI that flies at a single target and, on touching an accepted object, sets both
 * its own health and that object's health to zero. Initialize fills in a default search tag and
 * picks the closest target without switching when attacked. RunAI finds a target when it has none,
 * sends a one-time engine message, then turns toward the target. Trigger and collision callbacks,
 * enter and stay alike, pass IControlThis before reaching DoMyThing, which checks ValidTarget
 * first. When ignoreShields is set, a hit on a shield segment only calls AllHullIgnore and stops
 * there.
 */
using UnityEngine;

public class dalvevikAIBomb : dalvevikAI
{
    private bool startedThrusters = false;
    public Vector3 targetPos = new Vector3(0.0f,0.0f,0.0f);

    public dalvevikAIBomb()
    {

    }

    public override void Initialize()
    {
        // A tag set before Initialize is kept, and "SpaceStation" is used only when none was
        // given.
        if(findByTag == string.Empty)
        {
            findByTag = "SpaceStation";
        }

        // The bomb keeps its first target even when something else shoots at it.
        targetPreference = TargetPreference.Closest;
        changeTargetIfAttacked = false;

        // The base initialization runs after these fields are set, so it sees the bomb's choices.
        base.Initialize();
    }


    public override void RunAI()
    {
        base.RunAI();

        if(targetObject == null)
        {
            FindNewTarget();
            // UpdateTarget runs only after a new search, and the search repeats on every tick that
            // has no target.
            UpdateTarget();
        }

        if(startedThrusters == false)
        {
            startedThrusters = true;
            // The flag is set before the message is sent, so the message goes out once per bomb,
            // on its first tick.
            targetInterface.SendData("e", "f", 1.0f);
        }

        TurnTowardsTarget();
    }

    private void DoMyThing(GameObject go)
    {
        // Contact with an object that fails ValidTarget does nothing, so the bomb can touch other
        // things without going off. On a valid hit, its own health and the target's health are
        // both zeroed, and the engine message from RunAI is sent again with 0 instead of 1.
        if(ValidTarget(go) == false)
        {
            return;
        }

        // get destroyed
        stats.healthCurrent = 0;
        // kill it
        dalvevikStats targetStats = dalvevikStats.GetObjectStats(go);
        targetStats.healthCurrent = 0;

        // turn of thrusters
        targetInterface.SendData("e", "f", 0.0f);
    }

    private bool ValidTarget(GameObject go)
    {
        if(go == null)
        {
            return false;
        }

        // The checks run in order: station tag, then name, then the current target, and the first
        // match accepts.
        if(go.tag == "SpaceStation")
        {
            return true;
        }

        // The name is lowercased and "(clone)" is removed before matching. For example,
        // "TransportShip(Clone)" becomes "transportship" and matches, and because StartsWith is
        // used, "TransportShip2" also matches.
        if(go.name.ToLower().Replace("(clone)", string.Empty).StartsWith("transportship"))
        {
            return true;
        }

        // Any object the bomb is already aimed at counts, even if it is neither a station nor a
        // transport.
        if(go == targetObject)
        {
            return true;
        }

        return false;
    }

    // for softbox shields
    private void OnTriggerStay(Collider theirCollider)
    {
        // Forwarding stay to enter repeats the check on every physics step while the colliders
        // overlap, so a target that was invalid on entry can still trigger later.
        OnTriggerEnter(theirCollider);
    }

    private void OnTriggerEnter(Collider theirCollider)
    {
        if(IControlThis() == false)
        {
            // not my target
            return;
        }

        // Using the root means a hit on any child collider counts as a hit on the whole object.
        GameObject go = theirCollider.transform.root.gameObject;
        DoMyThing(go);
    }

    // for no so softbox shields
    private void OnCollisionStay(Collision collision)
    {
        OnCollisionEnter(collision);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(IControlThis() == false) 
        {
            // not my target
            return;
        }

        // Only the first contact point is used; OutColliders then replaces both colliders taken
        // from it.
        ContactPoint contact = collision.contacts[0];
        Collider thatCollider = contact.otherCollider;
        Collider thisCollider = contact.thisCollider;

        // clean up dat collider stuff
        stats.OutColliders(contact, out thisCollider, out thatCollider);

        // called from collision
        if(stats.ignoreShields == true)
        {
            // Only shield segments are bypassed; any other collider falls through and detonates.
            dalvevikShieldSegment shieldSegment =
                thatCollider.GetComponent<dalvevikShieldSegment>();

            if(shieldSegment != null)
            {
                Debug.Log(
                    "Ignoring " + 
                    thatCollider.name
                    );

                // Any exception from AllHullIgnore is swallowed, so a failed ignore still ends the
                // handler here.
                try
                {
                    stats.AllHullIgnore(thisCollider, thatCollider);
                }
                catch
                {

                }
                // A shield hit never reaches DoMyThing on this step.
                return;
            }
        }

        Debug.Log("Doing my thing...");

        // As with triggers, the root object of the other collider is what gets checked and
        // damaged.
        GameObject go = thatCollider.transform.root.gameObject;
        DoMyThing(go);
    }
}
