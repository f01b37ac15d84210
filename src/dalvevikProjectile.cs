/*
 * Moves a fired projectile, detects its hits and delivers damage. The expected order of calls is
 * SetLauncher, which derives damage and homing time from the launcher's stats; SetupParent, which
 * stops it from colliding with its own ship; and Fire, which stores the target, arms the
 * projectile and pushes it. Each physics step, FixedUpdate casts a ray over the distance moved,
 * snaps to the first valid hit and steers while homing, while Update counts down homing time and
 * lifetime. Contacts from OnCollisionEnter and from the child trigger both go into
 * HandleCollision, which filters them, sends damage once, spawns splash damage and destroys the
 * projectile.
 */
using System;
using UnityEngine;


public class dalvevikProjectile : MonoBehaviour
{

    /// <summary>
    /// Fetched in Fire, and used by HandleCollision to play explosionSound when hitExplosion is
    /// set.
    /// </summary>
    dalvevikAudioController dalvevikAudio = null;

    public float splashDamage = 0f;
    public float splashDistance = 0f;

    /// <summary>
    /// SetLauncher overwrites this, so the default of 5 only applies if SetLauncher is never
    /// called.
    /// </summary>
    float damage = 5;
    public float force;
    public float lifeTimeInSeconds;
    private float timeLeft;

    public bool useHoming = false;
    /// <summary>
    /// SetLauncher can double homingTime. homingTimeLeft then counts down from it in Update, and
    /// homing switches off when it reaches 0.
    /// </summary>
    float homingTime = 1.5f;
    float homingTimeLeft = 1.5f;
    /// <summary>
    /// Homing runs only while this is 0. Update lowers it each frame, clamped to the range 0 to
    /// 100.
    /// </summary>
    float homingDelay = 0.0f;
    /// <summary>
    /// Multiplied by Time.fixedDeltaTime to give the Slerp fraction. At a 0.02 s step this is 100 ×
    /// 0.02 = 2, and because Slerp clamps the fraction to 1, each step turns the projectile fully
    /// onto its target.
    /// </summary>
    float rotationSpeed = 100f;
    public GameObject hitExplosion;
    public AudioClip explosionSound;

    dalvevikWeapon launcher;

    /// <summary>
    /// Set only by Fire. HandleCollision ignores every contact until then.
    /// </summary>
    public bool armed = false;

    private GameObject targetObject = null;
    private dalvevikInterface targetObjectInterface = null;
    private bool targetHasCloak = false;

    dalvevikInterface parentInterface = null;


    /// <summary>
    /// Copied from the launching interface. The object ID is compared against hit objects' stats so
    /// the launcher is skipped, and both values travel with the damage message.
    /// </summary>
    string launcherTag = string.Empty;
    string launcherObjectID = string.Empty;

    public bool setcolor = false;

    //For raycast
    Vector3 previousPosition;
    Rigidbody myRigidbody;
    Collider myCollider;
    int layersForRaycast = 2147483647;


    public bool debug = false;

    void Awake()
    {
        myCollider = GetComponentInChildren<Collider>();

        myRigidbody = rigidbody;
        // Replaces the initial mask before the first raycast in FixedUpdate.
        layersForRaycast = -16777221;
        // Seeds the ray origin so the first FixedUpdate casts from the spawn point.
        previousPosition = transform.position;
        startPos = transform.position;
        dalvevikGlobalVariables.SloMoObject(gameObject);
    }

    public void SetLauncher(dalvevikWeapon launcher, dalvevikInterface iface)
    {
        this.launcher = launcher;

        launcherTag = iface.GetTag();

        launcherObjectID = iface.GetObjectName();

        float efficiency = launcher.Effeciency();
        // Damage is the product of all launcher factors. For example, dps 10, engBoostStrength
        // 1.5, the other strengths 1 and efficiency 0.8 give 10 × 1.5 × 0.8 = 12.
        damage = launcher.dps * launcher.engBoostStrength * launcher.exBoostStrength * launcher.configStrength * efficiency;

        // For example, engBoostRange 1.5 × efficiency 0.8 = 1.2, which is above 1, so homing lasts
        // 3 s instead of 1.5 s.
        if (launcher.engBoostRange * efficiency > 1)
        {
            homingTime *= 2;
        }

        // Resets the countdown so it starts from the possibly doubled homingTime.
        homingTimeLeft = homingTime;

        if (debug) {
            Debug.Log("Damage: " + damage);
        }

        if (setcolor)
        {
            // The tint is looked up from the lowercased name of the launching interface's object.
            string resourceName = iface.name.ToLower();
            Color setTo = dalvevikWeapon.GetColor(resourceName);
            dalvevikWeapon.SetColors(this.gameObject, setTo);
        }
    }

    public void SetupParent(dalvevikInterface parentInterface)
    {
        this.parentInterface = parentInterface;
        if (this.parentInterface == null)
        {
            return;
        }

        IgnoreColliders(parentInterface, false);
    }

    void IgnoreColliders(dalvevikInterface iface, bool debug)
    {
        if (iface == null)
        {
            return;
        }

        // The first collider on this object or its children is the one excluded from contact with
        // each enabled collider under iface.
        myCollider = GetComponentInChildren<Collider>();

        Collider[] parentColliders = iface.GetComponentsInChildren<Collider>();
        foreach (Collider c in parentColliders)
        {
            // Disabled colliders are left out of the exclusion.
            if (!c.enabled)
            {
                continue;
            }

            if (debug)
            {
                Debug.Log("Ignoring: " + c.name);
            }

            // Exceptions are swallowed so that one failing pair does not stop the remaining
            // colliders from being ignored.
            try
            {
                Physics.IgnoreCollision(myCollider, c);
            }
            catch { }
        }
    }

    void FixedUpdate()
    {
        // The ray covers exactly the path travelled since the last step. When the projectile has
        // not moved, the distance is 0 and nothing is hit.
        Vector3 myDirection = transform.position - previousPosition;
        float distance = Vector3.Distance(transform.position, previousPosition);

        RaycastHit hit;
        if (Physics.Raycast(previousPosition, myDirection, out hit, distance, layersForRaycast))
        {
            bool ignoreHit = false;
            if (hit.transform.root != null)
            {
                if (debug)
                {
                    Debug.Log(hit.transform.root.tag);
                }
                dalvevikStats stats = dalvevikStats.GetObjectStats(hit.collider.gameObject);
                // A hit on an object whose stats name matches the launcher's ID is skipped, and
                // the projectile keeps its position.
                if (stats != null && stats.objectName == launcherObjectID)
                {
                    ignoreHit = true;
                }

            }
            if (!ignoreHit)
            {
                // Only the position is snapped to the hit point here. Damage is left to the
                // collision and trigger callbacks.
                transform.position = hit.point;
            }
        }

        // Recorded after any snap, so the next ray starts from where the projectile actually is.
        previousPosition = transform.position;

        if (useHoming)
        {

            if (homingDelay <= 0)
            {
                Homing();
            }
        }
    }

    public virtual void Fire(GameObject targetObject)
    {
        this.targetObject = targetObject;
        // The target's interface and cloak ability are looked up once, at fire time. The cloak
        // check in Update and Homing relies on targetHasCloak.
        targetObjectInterface = dalvevikInterface.GetObjectInterface(this.targetObject);
        if (targetObjectInterface != null)
        {
            targetHasCloak = targetObjectInterface.HasCloak();
        }

        armed = true;
        dalvevikAudio = dalvevikAudioController.GetSceneAudioController();



        // timeLeft stays 0 until this line runs, so Fire must come before the first Update or
        // Timeout fires at once.
        timeLeft = lifeTimeInSeconds;
        
        float forceMulty = force;
        // The push is applied once, along the current facing. After that, velocity changes only
        // through Homing or physics.
        myRigidbody.AddForce(transform.forward * forceMulty);
    }



    public virtual void Update()
    {

        homingDelay = Mathf.Clamp(homingDelay - Time.deltaTime, 0, 100);
        // Clamped to homingTime, so this never goes below 0 or above the starting value.
        homingTimeLeft = Mathf.Clamp(homingTimeLeft - Time.deltaTime, 0, homingTime);
        if (useHoming && homingTimeLeft <= 0)
        {
            useHoming = false;
        }

        // The lifetime countdown stops at 0, and each Update that sees 0 calls Timeout.
        timeLeft = Mathf.Clamp(timeLeft - Time.deltaTime, 0, lifeTimeInSeconds);
        if (timeLeft == 0)
        {
            Timeout();
        }

        // Runs at most once. If the target is cloaked and its cloakText starts with "Phas", the
        // projectile stops colliding with the target's colliders.
        if (targetHasCloak && !hasIgnoredColliders)
        {
            hasIgnoredColliders = true;

            if ((targetObjectInterface != null) && (targetObjectInterface.IsCloaked()) && (targetObjectInterface.cloakText.StartsWith("Phas")))
            {
                IgnoreColliders(targetObjectInterface, true);
            }
        }

    }

    public virtual void Timeout()
    {
        // Running out of time still spawns splash damage, but sends no direct damage.
        DoSplashDamage();
        Destroy(this.gameObject);
    }

    void OutColliders(ContactPoint cp, out Collider myCollider, out Collider theirCollider){
        myCollider = cp.thisCollider;
        theirCollider = cp.otherCollider;
        
        // thisCollider may belong to either side of the contact, so the pair is swapped until
        // myCollider lies under this projectile's root.
        if (myCollider.transform.root != this.transform.root)
        {
            myCollider = cp.otherCollider;
            theirCollider = cp.thisCollider;
        }
    }


    void OnCollisionEnter(Collision collision)
    {

        // Only the first contact point is used, both for the collider pair and for the hit
        // position.
        ContactPoint cp = collision.contacts[0];
        
        Collider myCollider = cp.thisCollider;
        Collider theirCollider = cp.otherCollider;
        OutColliders(cp, out myCollider, out theirCollider);

        
        Vector3 hitPos = collision.contacts[0].point;
        HandleCollision(theirCollider, hitPos);

    }

    private bool hasIgnoredColliders = false;
    dalvevikInterface lastHitObjectInterface = null;

    public void HandleCollision(Collider theirCollider, Vector3 hitPos)
    {

        if (debug)
        {
            Debug.Log(theirCollider.tag);
            Debug.Log(theirCollider.transform.root.name);
        }

        if (!armed)
        {
            return;
        }

        // Contacts with anything tagged "Respawn" are ignored.
        if (theirCollider.tag == "Respawn")
        {
            return;
        }

        // Trigger colliders are ignored unless they carry a shield segment.
        if (theirCollider.isTrigger)
        {
            dalvevikShieldSegment no = theirCollider.GetComponent<dalvevikShieldSegment>();
            if (no == null)
            {
                return;
            }
        }



        // Colliders whose names start with "proximity" (in any case) are ignored.
        if (theirCollider.name.ToLower().StartsWith("proximity"))
        {
            return;
        }

        dalvevikInterface iface = dalvevikInterface.GetObjectInterface(theirCollider.gameObject);
        if (iface != null)
        {
            // Hits on the projectile's own parent ship are ignored.
            if (parentInterface != null && iface.ObjectID() == parentInterface.ObjectID())
            {
                return;
            }
            // A phased target gets neither damage nor splash. The projectile stops colliding with
            // it and is destroyed.
            if (iface.IsPhased())
            {
                Physics.IgnoreCollision(this.myCollider, theirCollider);

                transform.Translate(transform.forward * 100);
                rigidbody.AddForce(transform.forward * force);

                Destroy(this.gameObject);
                useHoming = false;
                return;
            }
        }

        useHoming = false;

        // Making the body kinematic stops physics from moving it during the rest of the hit
        // handling.
        myRigidbody.isKinematic = true;

        if (hitExplosion != null)
        {
            GameObject sb = (GameObject)GameObject.Instantiate(hitExplosion, hitPos, transform.rotation);
            dalvevikAudio.PlaySoundEffect(explosionSound,transform);
        }

        try
        {
            // Any exception while sending damage is swallowed, so splash damage and destruction
            // still run.
            SendDamage(theirCollider);;
        }
        catch { }

        DoSplashDamage();

        Destroy(this.gameObject);
    }


    void SendDamage(Collider theirCollider)
    {
        // Set once damage has been sent, so each projectile sends at most one damage message.
        if (lastHitObjectInterface != null)
        {
            return;
        }

        // Only the side whose launcher's parent interface returns true from IControlThis sends
        // damage.
        if (!launcher.parentInterface.IControlThis()){
            return;
        }

        string colliderName = theirCollider.name;
        dalvevikShield shieldScript = theirCollider.GetComponent<dalvevikShield>();
        if (shieldScript != null)
        {
            // Shield colliders are reported as "shield-" followed by the shield's component name.
            colliderName = "shield-" + shieldScript.componentName;
        }

        // Colliders named with the "Ram-" prefix receive no damage message.
        if (colliderName.StartsWith("Ram-"))
        {
            return;
        }

        GameObject theirObject = theirCollider.gameObject;
        if (theirObject != null)
        {
            dalvevikInterface iface = dalvevikInterface.GetObjectInterface(theirObject);
            if (iface != null)
            {
				lastHitObjectInterface = iface;
                if (debug)
                {
                    Debug.Log("Sending Damage: " + damage.ToString() + " Collider: " + colliderName);
                }
                // The message carries the launcher ID, the codes "d" and "p", the collider name,
                // the damage value and the launcher tag.
                iface.RemoteSendData(this.launcherObjectID, "d", "p", colliderName, damage, this.launcherTag);

            }
        }
    }

    void Homing()
    {
        // A lost or cloaked target turns homing off for the rest of the flight.
        if (targetObject == null)
        {
            useHoming = false;
            return;
        }
        if (targetHasCloak && (targetObjectInterface != null) && (targetObjectInterface.IsCloaked()))
        {
            useHoming = false;
            return;
        }

        Vector3 targetPosition = targetObject.transform.position;
        float distance = Vector3.Distance(transform.position, targetPosition);

        TurnTowards(targetPosition);

        if (rigidbody == null)
        {
            return;
        }

        // Zeroing the velocity before pushing makes the projectile's path follow each turn instead
        // of keeping its old momentum.
        rigidbody.velocity = Vector3.zero;
        rigidbody.AddForce(transform.forward * force);
    }

    void TurnTowards(Vector3 targetPosition)
    {
        Vector3 dir = targetPosition - transform.position;
        Quaternion newRot = Quaternion.LookRotation(dir);
        rigidbody.rotation = Quaternion.Slerp(rigidbody.rotation, newRot, Time.fixedDeltaTime * rotationSpeed);
    }
    Vector3 startPos = Vector3.zero;

    bool madeASplash = false;

    void DoSplashDamage()
    {
        // A zero splashDamage or zero splashDistance disables splash damage.
        if (this.splashDamage == 0)
        {
            return;
        }
        if (this.splashDistance == 0)
        {
            return;
        }

        // Both Timeout and HandleCollision call this method, so the flag ensures only one splash
        // is spawned.
        if (madeASplash)
        {
            return;
        }
        madeASplash = true;

        Debug.Log("Instantiating Splash Damage");
        GameObject splashDamageObject = (GameObject)GameObject.Instantiate(Resources.Load(dalvevikGlobalVariables.resourceEnvironmentSplashDamage), this.transform.position, this.transform.rotation);
        splashDamageObject.transform.position = this.transform.position;
        splashDamageObject.transform.rotation = this.transform.rotation;
        dalvevikSplashDamage splashScript = splashDamageObject.GetComponent<dalvevikSplashDamage>();
        if (splashScript == null)
        {
            Debug.Log("splashDamageObject had no SplashDamage Script");
            Destroy(splashDamageObject);
            return;
        }

        splashScript.SetSplashDamage(parentInterface,splashDistance, splashDamage);

		// Parents whose original resource name starts with "Red-" get a translucent red splash.
		if (parentInterface != null && parentInterface.originalResourceName.StartsWith ("Red-")) {
			Color toSet = new Color(1,0,0,0.1f);
			splashScript.SetSplashColor(toSet);
		}
    }
}
