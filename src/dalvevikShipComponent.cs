/*
 * Update initializes each system lazily and then calls HandleUpdate, which subclasses extend by
 * calling the base first. A button press in Draw goes to ConsoleActivate, which sends a message.
 * Activate then checks readiness and sight and calls EffectOn, which starts the effect and
 * cool-down timers that HandleUpdate counts down until EffectOff. Range and strength are
 * multiplied by the engineering, extra and config factors, while cool-down is divided by them.
 */
using UnityEngine;

// The base of every ship system: cool-down, timed effect, boosts, damage, its console button and its target.
public class dalvevikShipComponent : MonoBehaviour
{
	public enum ConsoleType { Captain, Helm, Tactical, Engineering, Science }

	public ConsoleType consoleType = ConsoleType.Captain;
	public string componentName = string.Empty;
	public float range = 1000f;
	public float firingArc = 360f;
	public float dps = 10f;
	public float coolDown = 1f;
	public float effectTime;
	public string termRange = string.Empty;
	public string termStrength = string.Empty;
	public string termCoolDown = string.Empty;
	public float engBoostRange = 1f, engBoostStrength = 1f, engBoostCoolDown = 1f;
	public float exBoostRange = 1f, exBoostStrength = 1f, exBoostCoolDown = 1f;
	public float configRange = 1f, configStrength = 1f, configCoolDown = 1f;
	public bool permaBoost;
	public float damage;
	public float coolDownLeft;
	public float effectTimeLeft;
	public GameObject targetObject;
	public dalvevikInterface parentInterface;
	public dalvevikStats parentStats;
	public Transform currentMountTransform;
	protected bool initialized;

	public virtual void Initialize()
	{
		LoadBasics();
		// With no time given and a zero default, effectTimeLeft stays 0, so the countdown never
		// reaches EffectOff.
		if (effectTime <= 0f) effectTime = DefaultEffectTime();
		initialized = true;
	}

	// how long the effect lasts when the prefab gives no time (0: an instant effect)
	protected virtual float DefaultEffectTime()
	{
		return 0f;
	}

	protected void LoadBasics()
	{
		// Stats are found by walking up the parents, so a component can sit at any depth under its
		// ship.
		parentInterface = dalvevikInterface.GetObjectInterface(gameObject);
		parentStats = dalvevikStats.GetObjectStats(gameObject);
		if (currentMountTransform == null) currentMountTransform = transform;
		dalvevikGlobalVariables global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikConfig conf;
		// Without an interface, the globals or a config entry for the resource name, the config
		// factors stay at 1.
		if (parentInterface == null || global == null || global.configList == null) return;
		parentInterface.PreInitialize();
		if (!global.configList.TryGetValue(parentInterface.originalResourceName, out conf)) return;
		configRange = conf.range;
		configStrength = conf.strength;
		configCoolDown = conf.coolDown;
	}

	void Update()
	{
		if (!initialized) Initialize();
		HandleUpdate();
	}

	public virtual void HandleUpdate()
	{
		coolDownLeft = Mathf.Max(0f, coolDownLeft - Time.deltaTime);
		if (effectTimeLeft <= 0f) return;
		effectTimeLeft -= Time.deltaTime;
		// EffectOff runs once, in the frame the timer crosses zero.
		if (effectTimeLeft <= 0f) EffectOff();
	}

	public virtual void EffectOn()
	{
		effectTimeLeft = effectTime;
		coolDownLeft = CalculatedCoolDown();
	}

	public virtual void EffectOff()
	{
		effectTimeLeft = 0f;
	}

	public virtual bool CanActivate()
	{
		if (!initialized) Initialize();
		// Damage of 100 or more makes efficiency 0, so the system counts as disabled until it is
		// repaired.
		return Effeciency() > 0f && coolDownLeft <= 0f && effectTimeLeft <= 0f;
	}

	// Runs on the client that controls the ship ("x|a|i" messages); systems aimed at a target need it in sight.
	public virtual void Activate()
	{
		if (CanActivate() && (!NeedsTarget() || CanSeeTarget())) EffectOn();
	}

	protected virtual bool NeedsTarget()
	{
		return false;
	}

	public void SetTarget(string id)
	{
		// An empty id clears the target.
		targetObject = id == string.Empty ? null : dalvevikInterface.FindByObjectID(id);
	}

	public bool CanSeeTarget()
	{
		RaycastHit hit;
		return CanSeeTarget(out hit);
	}

	protected bool CanSeeTarget(out RaycastHit hit)
	{
		hit = new RaycastHit();
		if (!initialized) Initialize();
		if (targetObject == null || parentInterface == null) return false;
		dalvevikInterface ti = targetObject.GetComponent<dalvevikInterface>();
		// A cloaked target is never in sight.
		if (ti != null && ti.IsCloaked()) return false;
		return dalvevikGlobalVariables.RayCastToTargetAdvanced(parentInterface.transform, parentStats, targetObject, targetObject.GetComponent<dalvevikStats>(), this, this is dalvevikWeapon, out hit);
	}

	// The console button: the message goes to the controlling client, aimed at the console's target.
	public virtual void ConsoleActivate(dalvevikInterface iface, int instanceNo)
	{
		ShipConsole sc = ShipConsole.GetSceneShipConsole();
		dalvevikStats target = sc == null ? null : dalvevikStats.GetObjectStats(sc.GetCurrentTarget());
		// An empty string is sent when there is no console or no target.
		iface.SendData(dalvevikInterface.CodeOf(this), "a", instanceNo, target == null ? string.Empty : target.ObjectID());
	}

	public void Draw(dalvevikInterface iface, int instanceNo, float xScale, float yScale, int buttonID)
	{
		dalvevikUIBuilder ui = dalvevikUIBuilder.GetSceneUIBuilder();
		if (ui == null) return;
		bool ok = CanActivate();
		ui.DisplayFunction(0, this is dalvevikWeapon ? dalvevikUIBuilder.FunctionType.Weapon : dalvevikUIBuilder.FunctionType.Default, ok,
			"componentButtonID_" + buttonID, componentName, ButtonText(), StatusText(), string.Empty, null, string.Empty, null);
		// The press counts only if the system was ready in this same pass.
		if (ui.InputDown("buttonid_" + buttonID, true) && ok) ConsoleActivate(iface, instanceNo);
	}

	protected virtual string ButtonText()
	{
		// One decimal, e.g. 1.24 seconds left shows 1.2s.
		if (coolDownLeft > 0f) return coolDownLeft.ToString("0.0") + "s";
		return "Activate";
	}

	protected virtual string StatusText()
	{
		if (Effeciency() <= 0f) return "Disabled";
		if (effectTimeLeft > 0f) return "Active";
		return coolDownLeft > 0f ? "Recharging" : "Ready";
	}

	public bool GetPermaBoost()
	{
		return permaBoost;
	}

	public float GetDamagedFactor()
	{
		return damage;
	}

	public float CalculatedRange()
	{
		return range * engBoostRange * exBoostRange * configRange;
	}

	public float CalculatedStrength()
	{
		// dps 10 with all boosts at 1 and damage 25 gives 10 × 0.75 = 7.5.
		return dps * engBoostStrength * exBoostStrength * configStrength * Effeciency();
	}

	public float CalculatedCoolDown()
	{
		// coolDown 1 with engBoostCoolDown 2 gives 0.5 s.
		return coolDown / (engBoostCoolDown * exBoostCoolDown * configCoolDown);
	}

	public float Effeciency()
	{
		// Damage 25 gives 0.75; values below 0 clamp to 1 and values above 100 clamp to 0.
		return Mathf.Clamp01((100f - damage) / 100f);
	}

	public static GameObject GetRoot(RaycastHit hit)
	{
		dalvevikInterface iface = dalvevikInterface.GetObjectInterface(hit.collider.gameObject);
		// Falls back to the hit transform's root when no interface is found.
		return iface != null ? iface.gameObject : hit.transform.root.gameObject;
	}
}
