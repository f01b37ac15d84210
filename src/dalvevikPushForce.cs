/*
 * Switching the effect on spawns the environment push-force prefab at the current mount, flags its
 * splash-damage script as a push and starts it. The script receives the parent interface, a range
 * made from range × engBoostRange × exBoostRange × configRange and a strength made the same way
 * from dps. For example, range 10 with boosts of 1.2, 1 and 1 gives 12.
 */
using UnityEngine;

public class dalvevikPushForce : dalvevikShipComponent
{
    MeshRenderer mr;
    Transform child;
    Collider childCollider;
    Material mat;

    public float collisionFudge = 2f;
    float texAnimate = 1f;

    public override void Initialize()
    {
        LoadBasics();

        // Sets the strength label this component uses.
        termStrength = "force";

        initialized = true;
    }

    public override void HandleUpdate()
    {
        base.HandleUpdate();

        if (effectTimeLeft > 0)
        {

        }
    }

    public override void EffectOn()
    {
        base.EffectOn();

        GameObject pushForceObject = (GameObject)GameObject.Instantiate(Resources.Load(dalvevikGlobalVariables.resourceEnvironmentPushForce), currentMountTransform.position, currentMountTransform.rotation);
        dalvevikSplashDamage pushForceScript = pushForceObject.GetComponent<dalvevikSplashDamage>();
        // Setting pushForce before SetSplashDamage puts the script in push mode.
        pushForceScript.pushForce = true;

        pushForceScript.SetSplashDamage(parentInterface, range*engBoostRange*exBoostRange*configRange, dps*engBoostStrength*exBoostStrength*configStrength);

    }

    public override void EffectOff()
    {
        base.EffectOff();

    }

}
