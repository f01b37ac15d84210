/*
 * A jammer AI that keeps a set distance from its target and, through a child proximity detector
 * sized to jamRadius, sends a jam message to nearby non-allied objects whose first weapon is not
 * already jammed. RunAI finds its own target, holds position once within 0.6 of jamRadius, and
 * otherwise turns and closes to between 0.6 and 0.9 of it. The detector calls EnteredProximity and
 * StayedInProximity, which share HandleProximity. That method filters by ignore prefix, faction or
 * no-PVP status, and creator, then checks distance.
 */
using UnityEngine;

public class dalvevikAIJammer : dalvevikAI
{
    private dalvevikInterface parentInterface = null;
    private dalvevikGameType currentGameType = null;
    private dalvevikGlobalVariables dalvevikGlobal = null;
    private string thisRace = string.Empty;
    private float timeToBlip = 1.0f;
    private float timeToBlipLeft = 0.0f;

    // gets set later
    public float jamRadius = 5000.0f;
    public Vector3 rotateSpeed = Vector3.zero;

    public dalvevikAIJammer()
    {

    }

    public override void Initialize()
    {
        dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();

        parentInterface = gameObject.GetComponent<dalvevikInterface>();
        currentGameType = dalvevikGlobal.GetGameType();

        targetPreference = TargetPreference.Closest;
        changeTargetIfAttacked = false;
        rotateShieldIfFound = false;
        // The jammer always searches for targets itself and ignores dalvevikAIController.
        useAIControllerTargeting = false;

        dalvevikStats s = gameObject.GetComponent<dalvevikStats>();
        // The jammer's own stats are told to ignore distance bounds.
        s.ignoreDistanceBounds = true;

        dalvevikProximityDetector detector = gameObject.GetComponentInChildren<dalvevikProximityDetector>();

        if(detector != null)
        {
            detector.parentInterface = parentInterface;
            detector.jammer = this;

            // The detector's sphere collider takes jamRadius as its radius, so proximity events
            // match the jam range.
            SphereCollider pdcollider = detector.gameObject.GetComponent<SphereCollider>();

            if(pdcollider !=null)
            {
                pdcollider.radius = jamRadius;
            }
        }

        thisRace = GetRace(gameObject);

        base.Initialize();
    }

    public override void RunAI()
    {
        base.RunAI();

        if(targetObject == null)
        {
            // look for a target, if nothing then rest a while
            if(useAIControllerTargeting == false)
            {
                FindNewTarget();
            }

            // With no target found, the jammer stops its engine and sleeps 3 before searching
            // again.
            if(targetObject == null)
            {
                SendEngineFactor(0.0f);
                
                Sleep(3.0f);
                return;
            }

            UpdateTarget();
        }

        // An Ignore override, or the Ignore state without an override, makes the jammer hold still
        // without moving or stopping its engine.
        if(stateOverride == State.Ignore)
        {
            return;
        }

        if(stateOverride == State.Default && state == State.Ignore)
        {
            return;
        }

        // The distance stays 0 if the interface or target is missing, which falls into the stop
        // branch below.
        float targetDistance = 0.0f;

        if (targetInterface != null && targetObject != null)
        {
            targetDistance = Vector3.Distance(targetInterface.transform.position, targetObject.transform.position);
        }

        // For example, with jamRadius 5000 the jammer stops once within 3000 of the target.
        if(targetDistance <= jamRadius * 0.6f)
        {
            SendEngineFactor(0.0f);
            return;
        }

        if(TurnTowardsTarget() == true)
        {
            // With the default radius this moves between 3000 and 4500 from the target.
            MoveTowardsTarget(jamRadius * 0.6f, jamRadius * 0.9f);
        }
    }

    public void EnteredProximity(GameObject go, dalvevikStats stats, dalvevikInterface iface)
    {
        HandleProximity(go, stats, iface);
    }

    public void StayedInProximity(GameObject go, dalvevikStats stats, dalvevikInterface iface)
    {
        HandleProximity(go, stats, iface);
    }

    private void HandleProximity(GameObject go, dalvevikStats stats, dalvevikInterface iface)
    {
        // Objects whose name starts with the ignore prefix are never jammed.
        if (ignorePrefix != string.Empty)
        {
            if (go.name.StartsWith(ignorePrefix) == true)
            {
                // ignore this target
                return;
            }
        }

        // In team games, only a shared non-negative faction counts as allied, so faction -1
        // objects are still jammed. With one team, no-PVP objects are skipped instead.
        if(currentGameType.numberOfTeams > 1)
        {
            if(parentInterface.currentFaction == iface.currentFaction && parentInterface.currentFaction >= 0)
            {
                return;
            }
        }
        else if (iface.iAmNoPVP == true)
        {
            return;
        }

        // Objects whose name matches the jammer's createdByTeam are skipped.
        if(stats.objectName == parentInterface.createdByTeam)
        {
            // same person fired, bad timing
            return;
        }

        float distance = Vector3.Distance(transform.position, go.transform.position);

        // The distance is rechecked against jamRadius rather than relying only on the trigger
        // contact.
        if(distance <= jamRadius)
        {
            // jam all weapons!
            dalvevikWeapon[] weapons = iface.GetWeapons();

            if(weapons == null)
            {
                return;
            }

            if(weapons.Length <= 0)
            {
                return;
            }

            // Only the first weapon's timer is checked, so staying in range does not resend the
            // message while that weapon is still jammed.
            if(weapons[0].jamTimeLeft <= 0.0f)
            {
                iface.SendData("w|j|3");
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (IControlThis() == false)
        {
            // not my target
            return;
        }
    }
}
