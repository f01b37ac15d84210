/*
 * A transport AI that flies outward and then drops its mass and drag. On its first tick it sends
 * an engine message and fixes an aim point 2 × distanceForWarp ahead in its local space. It turns
 * toward that point until distanceFromCenter reaches distanceForWarp, then calls WarpMode. Beyond
 * distanceDisappear with zero drag it sends a message on every tick. FakeWarp forces the Forward
 * state and override and starts warp mode at once.
 */
using UnityEngine;

public class dalvevikAITransport : dalvevikAI
{
    private bool startedThrusters = false;
    private bool fakeWarpStarted = false;
    /// <summary>
    /// This is both the trigger distance and half the aim distance: 30000 trigger, 60000 ahead.
    /// </summary>
    private float distanceForWarp = 30000.0f;
    private float distanceDisappear = 250000;
    private Vector3 targetPos = new Vector3(0.0f, 0.0f, 0.0f);

    public dalvevikAITransport()
    {

    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public float DistanceUntilWarp()
    {
        // A mass below 1 shows that WarpMode has already run, so no distance remains.
        if(rigidbody.mass < 1.0f)
        {
            return 0.0f;
        }

        // For example, with distanceFromCenter 12000 the result is 18000; at 35000 it clamps to 0.
        float val = distanceForWarp - stats.distanceFromCenter;


        if(val < 0.0f)
        {
            return 0.0f;
        }
        return val;
    }

    public override void RunAI()
    {
        base.RunAI();

        // Zero drag is what WarpMode sets, so only warped transports send this message.
        if (stats.distanceFromCenter >= distanceDisappear)
        {
            if (rigidbody.drag == 0)
            {
                targetInterface.SendData("a|v");
            }
        }

        // After FakeWarp, the transport only thrusts forward from here on.
        if(IsForwardBehavior() == true || fakeWarpStarted == true)
        {
            SendEngineFactor(1.0f);
            return;
        }

        if(IsWaypointBehavior() == true && fakeWarpStarted == false)
        {
            MoveTowardsTarget(1.0f, 500.0f);
            return;
        }

        if(fakeWarpStarted == true)
        {
            // do nothing
            return;
        }

        if(startedThrusters == false)
        {
            startedThrusters = true;
            targetInterface.SendData("e", "f", 1.0f);

            // The aim point is fixed once here, while the transport still faces its starting
            // direction.
            if (fakeWarpStarted == false)
            {
                // warp towards another place
                targetPos = transform.TransformPoint(0, 0, distanceForWarp * 2);
            }
        }

        // WarpMode is reapplied on every tick past the threshold.
        if(stats.distanceFromCenter >= distanceForWarp)
        {
            WarpMode();
        }
        else
        {
            // keep turning
            engines[0].TurnTowards(targetPos, turnTowardsSpeed);
        }
    }

    public void WarpMode()
    {
        // Setting mass to 0.01 also makes DistanceUntilWarp return 0.
        rigidbody.mass = 0.01f;
        rigidbody.drag = 0;
    }

    public void FakeWarp()
    {
        // The override keeps the state Forward so that RunAI takes the early-return branch.
        SetNewState(State.Forward);
        SetStateOverride(State.Forward);
        fakeWarpStarted = true;

        // warp away
        WarpMode();
        targetInterface.SendData("e", "f", 1.0f);
    }
}
