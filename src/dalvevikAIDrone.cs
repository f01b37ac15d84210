/*
 * A drone AI that, on each tick after the base RunAI, runs one behavior: forward thrust, waypoint
 * movement, wandering, or combat. In combat it finds or drops targets, turns and closes to its
 * shortest weapon range, and fires up to three weapons on their sleep timers. It also launches
 * drop items and, at set distances, uses tractor, scanner, cloak, shield transfer, push force and
 * force field through its interface's SendData. Scanner results are sent on as shield data and,
 * when the drone backs up a team, as a chat message to that team. The inherited timers
 * wanderTimeLeft, stateSwitchTimeLeft and datSleepLeft gate most state changes.
 */
using UnityEngine;

public class dalvevikAIDrone : dalvevikAI
{
    public dalvevikAIDrone()
    {

    }
    
    public override void Initialize()
    {
        // A preset tag wins; otherwise the drone searches the allTheGoodGuys tag.
        if(findByTag == string.Empty)
        {
            findByTag = dalvevikAI.allTheGoodGuys;
        }

        targetPreference = TargetPreference.Closest;
        // Unlike the bomb, the drone may switch to whoever attacks it.
        changeTargetIfAttacked = true;

        base.Initialize();
    }

    public override void RunAI()
    {
        base.RunAI();

        // Forward behavior returns before shields, weapons or targeting are touched.
        if(IsForwardBehavior() == true)
        {
            SendEngineFactor(1.0f);
            return;
        }

        if(IsWaypointBehavior() == true)
        {
            MoveTowardsTarget(1.0f, 500.0f);
            return;
        }

        if(IsWandering() == true)
        {
            // While wandering, the drone makes a new decision only after the wander timer has run
            // out; otherwise it keeps heading for the current wander point.
            if(wanderTimeLeft <= 0.0f)
            {
                if(targetObject == null)
                {
                    // look for a target, if nothing then wander some more
                    if(useAIControllerTargeting == false)
                    {
                        // With controller targeting on, the drone does not search and waits for
                        // dalvevikAIController to set targetObject.
                        FindNewTarget();
                    }

                    // When a target is found, this tick ends without changing state.
                    if(targetObject != null)
                    {
                        // got one
                        UpdateTarget();
                        return;
                    }
                    else
                    {
                        if(stateSwitchTimeLeft <= 0.0f)
                        {
                            // The integer Range excludes the upper bound, so the result is 0, 1 or
                            // 2, giving a one-in-three chance to go idle.
                            int randomValueForStateSwitch = Random.Range(0, 3);

                            if(randomValueForStateSwitch == 0)
                            {
                                // The switch to idle happens only without a state override, and it
                                // sets state directly rather than through SetNewState.
                                if(stateOverride == State.Default)
                                {
                                    // idle
                                    state = State.Default;
                                    stateSwitchTimeLeft = stateSwitchTime;
                                    return;
                                }
                            }
                        }
                        // For example, wanderTime 20 gives a new leg lasting between 10 and 20.
                        wanderTimeLeft = Random.Range((wanderTime * 0.5f), wanderTime);
                        PickWanderTarget();
                    }
                }
                else
                {
                    // Holding a target while wandering does not start combat here; the drone only
                    // picks a new wander leg.
                    wanderTimeLeft = Random.Range((wanderTime * 0.5f), wanderTime);
                    PickWanderTarget();
                }
            }

            // The drone moves only once TurnTowardsTarget reports it is facing the wander point.
            if(TurnTowardsTarget() == true)
            {
                MoveTowardsTarget(1.0f, 1900.0f);
            }

            return;
        }

        ActivateShields();

        if(targetObject == null)
        {
            SendEngineFactor(0.0f);

            // find a new target
            if(useAIControllerTargeting == false)
            {
                FindNewTarget();
            }

            // check for a target now
            if(targetObject == null)
            {
                if(stateSwitchTimeLeft <= 0.0f)
                {
                    // no target found, wander or idle
                    int randomValueForRetaliateNot = Random.Range(0, 2);

                    // Range(0, 2) yields 0 or 1, so the drone wanders half the time.
                    // stateSwitchTimeLeft is reset on either outcome.
                    if(randomValueForRetaliateNot == 0)
                    {
                        if(stateOverride == State.Default)
                        {
                            SetNewState(State.Wander);
                            // The first leg after leaving combat is shorter, 0.25 to 0.5 of
                            // wanderTime.
                            wanderTimeLeft = Random.Range((wanderTime * 0.25f), (wanderTime * 0.5f));
                            PickWanderTarget();
                        }
                    }

                    stateSwitchTimeLeft = stateSwitchTime;
                    return;
                }
                else
                {
                    // While the switch timer is still running, the drone idles and sleeps 5 before
                    // searching again.
                    SetNewState(State.Default);
                    Sleep(5.0f);
                }
                return;
            }

            // set a good time between each turn attempt
            SecondaryWeaponSleep(20.0f);

            // This runs only when the search found a target; the secondary weapon was put to sleep
            // just before it.
            UpdateTarget();
        }
        else
        {
            // Without an override and outside the Attack state, the target is dropped once the
            // switch timer expires, and the next tick searches again.
            if(stateOverride == State.Default)
            {
                if(state != State.Attack)
                {
                    if(stateSwitchTimeLeft <= 0.0f)
                    {
                        // lose target
                        targetObject = null;
                        return;
                    }
                }
            }
        }

        // Because && binds tighter than ||, this reads as (Ignore state with no override) or an
        // Ignore override.
        if(state == State.Ignore && stateOverride == State.Default || stateOverride == State.Ignore)
        {
            // goto sleep
            SendEngineFactor(0.0f);
            return;
        }

        // Movement toward weapon range happens only once the drone faces the target, but weapon
        // checks below run either way.
        if(TurnTowardsTarget() == true)
        {
            // this stays the same per cycle
            MoveToLowestWeaponRange();
        }

        if(LockPrimary() == true && CanFirePrimary() == true)
        {
            if(OkToAttackTarget() == true)
            {
                FirePrimary();
            }

            // The extra random 4 to 8 pause applies after any lock and fire-ready check, even when
            // OkToAttackTarget blocked the shot.
            if(primaryWeaponSleep == true)
            {
                PrimaryWeaponSleep(Random.Range(4.0f, 8.0f));
            }
        }

        if (HasSecondWeapon() == true)
        {
            if (LockSecondary() == true && CanFireSecondary() == true)
            {
                if (OkToAttackTarget() == true)
                {
                    FireSecondary();
                }
                // The secondary sleep of 15 to 20 is applied whether or not the shot was allowed.
                SecondaryWeaponSleep(Random.Range(15.0f, 20.0f));
            }
        }

        if (HasThirdWeapon() == true)
        {
            if (LockTertiary() == true && CanFireTirtiary() == true)
            {
                if (OkToAttackTarget() == true)
                {
                    FireTirtiary();
                }
                TirtiaryWeaponSleep(Random.Range(15.0f, 20.0f));
            }
        }

        // Drop items are considered only when the interface has them, the drop timer has expired
        // and the target may be attacked.
        if(targetInterface.HasDAT() == true && datSleepLeft <= 0.0f && OkToAttackTarget() == true)
        {
            // limit max drops to 20
            GameObject[] alreadyDroppedObjects = GameObject.FindGameObjectsWithTag("AIEnemy");

            // This counts every AIEnemy in the scene, not only this drone's drops. Above 20 it
            // retries at half of datSleep, and the return also skips scanner and special-power
            // handling this tick.
            if(alreadyDroppedObjects.Length > 20)
            {
                // re-check in half the time
                datSleepLeft = datSleep * 0.5f;
                return;
            }
            else
            {
                // check all dats
                for (int i = 0; i < dropAThings.Length; i++)
                {
                    // Each drop item is checked and may launch on the same tick.
                    dalvevikDropAThing CurrentDropAThing = dropAThings[i];

                    if (CurrentDropAThing.CanActivate() == true)
                    {
                        // Only the first '|' separated entry of thingList is launched.
                        string[] objectList = CurrentDropAThing.thingList.Split('|');

                        string objectName = objectList[0];

                        // Mines and turrets launch only within 3000 of the target. If farther, the
                        // drop timer is reset and that item is skipped; other items launch at any
                        // distance.
                        if (objectName == "Mine" || objectName == "Turret")
                        {
                            // lets use 3000 as the range requirement
                            if(targetObject != null)
                            {
                                // With no target there is no range check, and mines and turrets
                                // launch anyway.
                                float distanceFromMe =
                                Vector3.Distance(
                                    transform.position,
                                    targetObject.transform.position
                                    );

                                if(distanceFromMe > 3000.0f)
                                {
                                    // unlucky, check again later
                                    datSleepLeft = datSleep;
                                    continue;
                                }
                            }
                        }

                        // The item's index in dropAThings is passed along with the name.
                        CurrentDropAThing.StartDropAThing(objectName, i);
                    }
                }
            }
        }

        if(targetObject != null)
        {
            float targetDistance = Vector3.Distance(transform.position, targetObject.transform.position);

            // Tractor and scanner are used only beyond 2000, and never by drones that hunt the
            // "SpaceStation" tag.
            if(targetDistance > 2000.0f)
            {
                if(findByTag != "SpaceStation")
                {
                    UseTractor();
                    UseScanner();
                }
            }

            // Scan results are read on every tick with a target, whatever the distance.
            CheckScannerResults();

            // The distance bands stack. For example, at 3000 the drone tries cloak and shield
            // transfer, and at 1000 it also tries push force.
            if(UseSpecialPowers() == true)
            {
                if(targetDistance < 5000.0f)
                {
                    UseCloak();
                }

                if(targetDistance < 4000.0f)
                {
                    if(OkToAttackTarget() == true)
                    {
                        UseShieldTransfer();
                    }
                }

                if(targetDistance < 1200.0f)
                {
                    if(OkToAttackTarget() == true)
                    {
                        UsePushForce();
                    }
                }

                // The force field is tried only when the drone is below full health.
                if(stats.healthCurrent < stats.healthMax)
                {
                    UseForceField();
                }
            }
        }
    }

    /// <summary>
    /// This picks five candidates, each allowed up to three raycast tries. Candidates lie on a
    /// sphere of radius 15000 to 19999 around the world origin, not around the drone.
    /// </summary>
    private void PickWanderTarget()
    {
        // pick x targets and keep the shortest clear one
        // range from 15KM to 20KM

        int totalTargets = 5;

        Vector3 shortestWanderTarget = Vector3.zero;
        bool shortestIsClear = false;
        Vector3 myPosition = transform.position;
        // The ray starts at least 25 units out along its direction, or myRadius if that is larger.
        float myMinimum = myRadius;

        if(myMinimum < 25.0f)
        {
            myMinimum = 25.0f;
        }

        for(int i = 0; i < totalTargets; i++)
        {
            // look for clean path
            bool foundCleanPath = false;
            // Each of the five slots stops at its first clear ray or after three blocked ones.
            int iterations = 3;

            while (!foundCleanPath && iterations > 0)
            {
                // pick a random target
                float range = 15000 + Random.Range(0, 5000);
                // Range(0, 5000) with integers gives 0 to 4999, so range runs from 15000 to 19999.
                Vector3 potentialTarget = Random.onUnitSphere * range;

                // The first candidate seeds the result even if blocked. When all fifteen rays hit
                // something, that first candidate becomes the wander target.
                if(shortestWanderTarget == Vector3.zero)
                {
                    shortestWanderTarget = potentialTarget;
                }

                float oldWanderTargetDistance = Vector3.Distance(myPosition, shortestWanderTarget);
                float wanderTargetDistance = Vector3.Distance(myPosition, potentialTarget);
                Vector3 wanderDirection = potentialTarget - transform.position;
                wanderDirection.Normalize();

                RaycastHit hit;
                Vector3 startPos = myPosition + (wanderDirection * myMinimum);
                // The ray length is the full distance to the candidate, even though it starts
                // myMinimum ahead.
                bool hitSomething = Physics.Raycast(startPos, wanderDirection, out hit, wanderTargetDistance, dalvevikGlobalVariables.layersForRayCasting);

                // A blocked ray uses up one try; the saved point stays unchanged.
                if(hitSomething == true)
                {
                    // something in the way
                    iterations -= 1;
                }
                else
                {
                    // good
                    foundCleanPath = true;

                    // save this one if its not longer, or if the one saved so far is blocked
                    if(!shortestIsClear || wanderTargetDistance <= oldWanderTargetDistance)
                    {
                        // Once a clear point is saved, a later clear point replaces it only if it
                        // is no farther from the drone.
                        shortestWanderTarget = potentialTarget;
                        shortestIsClear = true;
                    }
                }
            }
        }

        // set it
        wanderTarget = shortestWanderTarget;
    }

    /// <summary>
    /// Special powers need both a target and its stats, and are refused for targets whose name
    /// begins "Torpedo-" or "Target-".
    /// </summary>
    private bool UseSpecialPowers()
    {
        // get information about my target
        if(targetObject == null)
        {
            return false;
        }

        if(targetObjectStats == null)
        {
            return false;
        }

        // cloaking mines is a bad idea
        if(targetObjectStats.objectName.StartsWith("Torpedo-") == true)
        {
            return false;
        }

        if(targetObjectStats.objectName.StartsWith("Target-") == true)
        {
            return false;
        }

        return true;
    }

    private void UseForceField()
    {
        if(targetInterface.HasForceField() == false)
        {
            return;
        }

        // Only the first deflector is checked and used.
        dalvevikDeflector forceThing = targetInterface.GetDeflectors()[0];

        if(forceThing.CanActivate() == true)
        {
            targetInterface.SendData("f", "a", 0.0f);
        }
    }

    private void UsePushForce()
    {
        if(targetInterface.HasPushForce() == false)
        {
            return;
        }

        dalvevikPushForce pushForce = targetInterface.GetPushForces()[0];

        if(pushForce.CanActivate() == true)
        {
            targetInterface.SendData("o", "a", 0.0f);
        }
    }

    private void UseShieldTransfer()
    {
        if(targetInterface.HasShieldTransfer() == false)
        {
            return;
        }

        dalvevikShieldTransfer transfer = targetInterface.GetShieldTransfers()[0];

        if(transfer.CanSeeTarget() == false)
        {
            return;
        }

        if(transfer.CanActivate() == true)
        {
            // The target's ObjectID tells the shield transfer where to go.
            targetInterface.SendData("m", "i", 0, targetObjectStats.ObjectID());
        }
    }

    private void UseCloak()
    {
        if(cloaks == null)
        {
            return;
        }

        if(cloaks.Length <= 0)
        {
            return;
        }

        dalvevikCloak cloak = cloaks[0];

        if(cloak.CanActivate() == false)
        {
            return;
        }

        // activate
        targetInterface.SendData("k|a|0");
    }

    private void UseTractor()
    {
        if(tractors == null)
        {
            return;
        }

        if(tractors.Length <= 0)
        {
            return;
        }

        if (OkToAttackTarget() == false)
        {
            return;
        }

        dalvevikTractorBeam tractor = tractors[0];

        if(tractor.CanSeeTarget() == false)
        {
            return;
        }

        if(tractor.CanActivate() == false)
        {
            return;
        }

        // The same element string is used in both messages below.
        string tractorElement = "i";

        // The tractor message goes to the drone's own interface, and a second message goes to the
        // target's interface with the drone's own ObjectID.
        targetInterface.SendData("r", tractorElement, 0, targetObjectStats.ObjectID());
        
        targetObjectInterface.SendData("l|Science|u" + tractorElement + "|" + stats.ObjectID());
    }

    private void UseScanner()
    {
        if(scanners == null)
        {
            return;
        }

        if(scanners.Length <= 0)
        {
            return;
        }

        // The cooldown is reset only when a scan is actually sent, at the end of this method.
        if(timeLeftForScannerSleep > 0.0f)
        {
            return;
        }

        dalvevikScanner scanner = scanners[0];

        if(scanner.CanSeeTarget() == false)
        {
            return;
        }

        if(scanner.CanActivate() == false)
        {
            return;
        }

        // Without a target interface, the target is treated as not phased.
        bool target_is_phased = false;

        if (targetObjectInterface != null)
        {
            target_is_phased = targetObjectInterface.IsPhased();
        }

        // Phased targets are never scanned, so the cooldown stays expired for them.
        if(targetObjectStats != null && target_is_phased == false)
        {
            targetInterface.SendData("c", "a", 0, targetObjectStats.ObjectID());

            // tell owner about scanning
            targetInterface.SendData("l|Science|c|" + targetObjectStats.ObjectID());

            if(targetObjectInterface != null)
            {
                targetObjectInterface.SendData("l|Science|v|" + stats.ObjectID());
            }

            timeLeftForScannerSleep = timeLeftForScannerSleepMax;
        }
    }

    private void CheckScannerResults()
    {
        if(scanners == null)
        {
            return;
        }

        if(scanners.Length <= 0)
        {
            return;
        }

        dalvevikScanner scanner = scanners[0];

        // Results are read once a scanned name is set and the scan timer has run out.
        if(scanner.scannedObjectName != string.Empty)
        {
            if(scanner.timeForScanLeft <= 0)
            {
                // Setting the frequency back to -1 afterward ensures each result is sent only
                // once.
                if(scanner.lastScannedShieldFreq >= 0)
                {
                    // send shield info
                    targetInterface.SendData("w", "q", "0", (float)scanner.lastScannedShieldFreq);

                    // The result is consumed even if no backup team is set below.
                    scanner.lastScannedShieldFreq = -1;

                    // report back to base
                    if(targetInterface.isBackupFor != string.Empty)
                    {
                        if(dalvevikGlobalVariables.IsUnityEditor() == true)
                        {
                            Debug.Log("Sending info to " + targetInterface.isBackupFor);
                        }
                        // The message is built from the target's name, each shield entry, and the
                        // scanned hull value.
                        string playerMessage = targetObjectStats.objectName + " Shield: ";

                        // Empty entries are dropped and fields 1 and 2 of each ':' entry are
                        // appended with no separator. For example, "x:Front:3|x:Rear:5|" adds
                        // "Front Freq: 3Rear Freq: 5".
                        string[] scanShields = scanner.scannedObjectShields.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);

                        foreach (string scanShield in scanShields)
                        {
                            string[] shieldData = scanShield.Split(':');
                            playerMessage += shieldData[1] + " Freq: " + shieldData[2];
                        }
                        playerMessage += " - Hull: " + scanner.scannedObjectHull.ToString();

                        // The ID combines the drone's name with a new GUID, so each report is
                        // distinct.
                        string uid = stats.objectName + "-" + System.Guid.NewGuid().ToString();

                        dalvevikChatMessage sendChatMessage = new dalvevikChatMessage(
                                "%1: %2",
                                Color.white,
                                stats.objectName,
                                Color.green,
                                playerMessage,
                                Color.white);

                        // need uid set here cause the other side uses this originally :/
                        sendChatMessage.chatMsgID = uid;

                        dalvevikNetworkController networkController = dalvevikNetworkController.GetSceneNetworkController();

                        // The chat message goes to the team named in isBackupFor.
                        networkController.SendMsgToTeam(targetInterface.isBackupFor, ".", sendChatMessage);
                    }
                }
            }
        }
    }
}
