/*
 * Shows and enables the first child's mesh and collider while the effect is on, and hides and
 * disables them when it is off. While the effect has time left, each update grows the child's
 * texture scale and spins the child by ramRotate degrees per second. Initialize must run first,
 * because it caches the child, its collider and its renderer.
 */
using UnityEngine;

public class dalvevikRam : dalvevikShipComponent
{
    MeshRenderer mr;
    Transform child;
    Collider childCollider;
    Material mat;

    public float collisionFudge = 2f;
    float texAnimate = 1f;

    public float texSpeed = 0.5f;
    public Vector3 ramRotate = Vector3.zero;

    public bool animateTexture = true;

    public override void Initialize()
    {
        LoadBasics();

        // Requires at least one child transform. Only the first child is used.
        child = transform.Children()[0];
        childCollider = child.collider;
        mr = child.GetComponent<MeshRenderer>();

        // The renderer gets its own copy of the material, so texture scaling changes only this
        // instance.
        mat = new Material(mr.material);
        mr.material = mat;

        // The ram starts hidden and with its collider off until EffectOn.
        childCollider.enabled = false;
        mr.enabled = false;

        initialized = true;
    }

    

    public override void HandleUpdate()
    {
        base.HandleUpdate();

        if (effectTimeLeft > 0)
        {
            if (animateTexture)
            {
                // For example, with texSpeed 0.5 the scale grows from 1 to 2 after 2 s of active
                // effect. EffectOn resets it to 1.
                texAnimate += texSpeed * Time.deltaTime;
                mat.mainTextureScale = new Vector2(texAnimate, texAnimate);
            }
            if ((ramRotate != Vector3.zero)&&(child != null))
            {
                // Rotation is in local space and scaled by frame time.
                child.transform.Rotate(ramRotate*Time.deltaTime);
            }
        }
    }

    public override void EffectOn()
    {
        base.EffectOn();

        texAnimate = 1f;
        mr.enabled = true;

        childCollider.enabled = true;
    }

    public override void EffectOff()
    {
        base.EffectOff();

        mr.enabled = false;
        childCollider.enabled = false;

    }

}
