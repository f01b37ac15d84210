/*
 * A mine AI that reacts to objects reported by a child proximity detector sized to its
 * splashDistance. Objects that pass the faction, creator, prefix, cloak and ignore-state filters
 * cause a fixed message on the parent interface when within a quarter of splashDistance. After
 * every event that passes the filters, the mine also tries to cloak itself. RunAI adds nothing
 * beyond the base behavior.
 */
using UnityEngine;

public class dalvevikAIMine : dalvevikAI
{
    private dalvevikInterface parentInterface = null;
    private dalvevikGameType currentGameType = null;
    private dalvevikGlobalVariables dalvevikGlobal = null;

    public dalvevikAIMine()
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
        // The mine never takes targets from dalvevikAIController.
        useAIControllerTargeting = false;

        dalvevikStats s = gameObject.GetComponent<dalvevikStats>();
        s.ignoreDistanceBounds = true;

        dalvevikProximityDetector detector = gameObject.GetComponentInChildren<dalvevikProximityDetector>();

        if(detector != null)
        {
            detector.parentInterface = parentInterface;
            detector.mine = this;

            SphereCollider pdcollider = detector.gameObject.GetComponent<SphereCollider>();

            if(pdcollider !=null)
            {
                // The detector radius equals splashDistance, so events start at the edge of the
                // splash sphere.
                pdcollider.radius = s.splashDistance;
            }
        }

        base.Initialize();
    }

    public override void RunAI()
    {
        base.RunAI();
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
        // In team games, a shared non-negative faction is left alone; with one team, no-PVP
        // objects are skipped.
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

        // Objects whose name matches the mine's creator are skipped, so a fresh mine does not
        // react to whoever placed it.
        if(stats != null)
        {
            if(stats.objectName == parentInterface.createdByTeam)
            {
                // same person fired, bad timing
                return;
            }
        }

        // This compares originalResourceName, not the object name the jammer uses.
        if(iface != null && ignorePrefix != string.Empty)
        {
            if(iface.originalResourceName.StartsWith(ignorePrefix) == true)
            {
                return;
            }
        }

        if(iface != null)
        {
            // Cloaked objects are ignored.
            if(iface.IsCloaked() == true)
            {
                return;
            }
        }

        if(stateOverride == State.Ignore)
        {
            return;
        }

        if (stateOverride == State.Default && state == State.Ignore)
        {
            return;
        }

        // A zero splash damage or zero splash distance disables the mine entirely, including the
        // cloak attempt.
        if(this.stats.splashDamage == 0.0f)
        {
            return;
        }

        if(this.stats.splashDistance == 0.0f)
        {
            return;
        }

        // go boom!
        float distance = Vector3.Distance(transform.position, go.transform.position);

        // For example, with splashDistance 400 the message is sent within 100; between 100 and 400
        // the mine only tries to cloak.
        if(distance < this.stats.splashDistance / 4)
        {
            // close enough to the center of the sphere to be in range
            parentInterface.SendData("a|a|a");
        }
        // Any event that passes the filters attempts a cloak, whether or not the message was sent.
        Cloak();
    }

    private void Cloak()
    {
        // if it can cloak, cloak it

        if(cloaks == null)
        {
            return;
        }

        if(cloaks.Length <= 0)
        {
            return;
        }

        // Only the first cloak is used, and it is activated through targetInterface.
        dalvevikCloak cloak = cloaks[0];

        if(cloak.CanActivate() == false)
        {
            return;
        }

        // activate
        targetInterface.SendData("k|a|0");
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
