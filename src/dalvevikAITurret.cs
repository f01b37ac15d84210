/*
 * A turret AI that drives a Turret component by copying targetObject's transform into
 * turret.target, both in RunAI and in NonControllerAI. RunAI runs the base logic, activates
 * shields, searches for a target when it has none, then fires primary and secondary weapons with
 * sleeps of 4 and 5. Because IsTurret returns true, dalvevikAIController leaves turrets out of its
 * per-player target counts.
 */
using UnityEngine;

public class dalvevikAITurret : dalvevikAI
{
    private Turret turret;
    
    public dalvevikAITurret()
    {

    }
    
    public override void Initialize()
    {
        // The Turret component is fetched once, before the base Initialize runs.
        turret = GetComponent<Turret>();

        if(findByTag == string.Empty)
        {
            findByTag = dalvevikAI.allTheGoodGuys;
        }

        targetPreference = TargetPreference.Closest;
        changeTargetIfAttacked = true;

        base.Initialize();
    }
    
    public override bool IsTurret()
    {
        // This lets TargetingObjectCount skip turrets.
        return true;
    }

    public override void NonControllerAI()
    {
        // A cleared target also clears the turret's aim.
        if(targetObject == null)
        {
            // loose target
            turret.target = null;
        }
        else
        {
            // set target
            turret.target = targetObject.transform;
        }
    }

    public override void RunAI()
    {
        base.RunAI();

        ActivateShields();

        if(targetObject == null)
        {
            // look for a target, if nothing then rest a while
            if(useAIControllerTargeting == false)
            {
                FindNewTarget();
            }

            if(targetObject == null)
            {
                Sleep(3.0f);
                return;
            }
            // Both weapons sleep after a new target is found, so the turret does not fire on the
            // same tick it acquires the target.
            PrimaryWeaponSleep(4.0f);
            SecondaryWeaponSleep(5.0f);

            UpdateTarget();
        }

        if(targetObject == null)
        {
            // loose target
            turret.target = null;
        }
        else
        {
            // set target
            turret.target = targetObject.transform;
        }

        // Unlike the drone, the turret fires without an OkToAttackTarget check.
        if(LockPrimary() == true && CanFirePrimary() == true)
        {
            FirePrimary();
            PrimaryWeaponSleep(4.0f);
        }

        if(LockSecondary() == true && CanFireSecondary() == true)
        {
            FireSecondary();
            SecondaryWeaponSleep(5.0f);
        }
    }
}
