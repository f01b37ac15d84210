using UnityEngine;
using System.Collections.Generic;

// The object's state: name, hull, repairs, who hit it, waypoints, distances and its HUD label.
public class dalvevikStats : MonoBehaviour
{
	public string objectName = string.Empty;
	public float healthMax = 1000f, healthCurrent = 1000f;
	// the repair under way: -1 none, 0 hull, then the first engine, the first shield and each weapon
	public int healing = -1;
	public float repairRate = 5f;
	public string lastObjectIDThatAttackedMe = string.Empty;
	public string lastObjectIDThatDamagedMe = string.Empty;
	public float splashDistance, splashDamage;
	public float distanceFromCenter;
	public bool ignoreDistanceBounds, ignoreShields;
	public List<Vector3> waypoints = new List<Vector3>();
	public int currentWaypoint;
	public string waypointAction = string.Empty;
	public bool waypointActionRan;
	public System.Guid localGUID = System.Guid.NewGuid();
	public bool labelIsVisible;
	public Rect labelRect;
	public string labelColor = "#ffffff";
	public string nameColor = string.Empty;
	private float labelTimeLeft = 1f;
	public Color tagColorOverride = Color.clear;
	dalvevikInterface iface;
	dalvevikUIBuilder uiBuilder;

	public static dalvevikStats GetObjectStats(GameObject go)
	{
		for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			dalvevikStats s = t.GetComponent<dalvevikStats>();
			if (s != null) return s;
		}
		return null;
	}

	public static float GetDistanceFromStats(GameObject go, Vector3 from, out Vector3 closestPoint)
	{
		dalvevikStats s = GetObjectStats(go);
		if (s != null) return s.GetDistance(from, out closestPoint);
		closestPoint = go.transform.position;
		return Vector3.Distance(from, closestPoint);
	}

	public string ObjectID() { return objectName; }

	// to the surface of the hull collider
	public float GetDistance(Vector3 from, out Vector3 closestPoint)
	{
		closestPoint = collider != null && !collider.isTrigger ? collider.ClosestPointOnBounds(from) : transform.position;
		return Vector3.Distance(from, closestPoint);
	}

	public Vector3 GetWaypoint() { return waypoints.Count > 0 ? waypoints[Mathf.Min(currentWaypoint, waypoints.Count - 1)] : transform.position; }

	public bool NextWaypoint()
	{
		if (currentWaypoint >= waypoints.Count - 1) return false;
		currentWaypoint++;
		return true;
	}

	public bool CanRunWaypointAction() { return waypointAction != string.Empty && !waypointActionRan; }

	void Start()
	{
		iface = GetComponent<dalvevikInterface>();
		uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		if (uiBuilder != null) uiBuilder.RegisterObjectLabel(this);
	}

	// The builder keeps labels only once it has started the HUD.
	void OnDestroy()
	{
		if (uiBuilder != null && PowerUI.UI.document != null) uiBuilder.RemoveObejctLabel(this);
	}

	void Update()
	{
		distanceFromCenter = transform.position.magnitude;
		UpdateLabel();
		if (iface == null || !iface.IControlThis()) return;
		if (healthCurrent <= 0f) { iface.Die(); return; }
		Repair();
	}

	void Repair()
	{
		if (healing < 0) return;
		float amount = repairRate * Time.deltaTime;
		if (healing == 0) healthCurrent = Mathf.Min(healthMax, healthCurrent + healthMax * amount / 100f);
		dalvevikShipComponent c = RepairTarget(healing);
		if (c != null) c.damage = Mathf.Max(0f, c.damage - amount);
	}

	public dalvevikShipComponent RepairTarget(int index)
	{
		List<dalvevikShipComponent> list = new List<dalvevikShipComponent>();
		list.Add(null);
		if (iface.GetEngines().Length > 0) list.Add(iface.GetEngines()[0]);
		if (iface.GetShields().Length > 0) list.Add(iface.GetShields()[0]);
		list.AddRange(iface.GetWeapons());
		return index < list.Count ? list[index] : null;
	}

	// The "d|p" damage message: a shield hit goes to that shield first, what passes goes to the hull (unless a
	// deflector is up) and also damages one of the repairable systems by the same share.
	public void TakeDamage(string sender, string colliderName, float amount, string senderTag)
	{
		lastObjectIDThatAttackedMe = sender;
		GameObject attacker = dalvevikInterface.FindByObjectID(sender);
		Vector3 from = attacker != null ? attacker.transform.position : transform.position;
		foreach (dalvevikShield s in iface.GetShields())
			if (colliderName == "shield-" + s.componentName) { amount = s.Absorb(amount, from); break; }
		foreach (dalvevikDeflector d in iface.GetDeflectors()) if (d.effectTimeLeft > 0f) amount = 0f;
		if (amount <= 0f) return;
		lastObjectIDThatDamagedMe = sender;
		healthCurrent -= amount;
		dalvevikShipComponent c = RepairTarget(Random.Range(1, 3 + iface.GetWeapons().Length));
		if (c != null && healthMax > 0f) c.damage = Mathf.Min(100f, c.damage + amount / healthMax * 100f);
	}

	// The HUD forgets its labels whenever it is built anew (a new ship console), so the label is registered again now
	// and then; with few labels the HUD hides its own and the game draws a plain GUI label instead.
	void OnGUI()
	{
		if (!labelIsVisible || uiBuilder == null || !uiBuilder.UseGUILabels()) return;
		GUI.Label(labelRect, "<color=" + labelColor + ">" + objectName + "</color>");
	}

	void UpdateLabel()
	{
		labelTimeLeft -= Time.deltaTime;
		if (labelTimeLeft <= 0f && uiBuilder != null)
		{
			labelTimeLeft = 1f;
			uiBuilder.RegisterObjectLabel(this);
		}
		Camera cam = Camera.main;
		Vector3 sp = cam == null ? Vector3.zero : cam.WorldToScreenPoint(transform.position);
		labelIsVisible = sp.z > 0f && tag != "LocalPlayer" && (iface == null || !iface.IsCloaked());
		labelRect = new Rect(sp.x, Screen.height - sp.y, 200f, 30f);
		labelColor = nameColor != string.Empty ? nameColor : tagColorOverride.a > 0f ? "#" + ColorUtilityHex(tagColorOverride)
			: tag == "AIEnemy" ? "#ff3333" : tag == "AIAlly" ? "#33ff33" : "#ffffff";
	}

	static string ColorUtilityHex(Color c)
	{
		return ((int)(c.r * 255)).ToString("x2") + ((int)(c.g * 255)).ToString("x2") + ((int)(c.b * 255)).ToString("x2");
	}

	// makes this object the ship console's target
	public void TouchTarget()
	{
		ShipConsole sc = ShipConsole.GetSceneShipConsole();
		if (sc != null) sc.HandleTarget(objectName);
	}

	public void OutColliders(ContactPoint cp, out Collider mine, out Collider theirs)
	{
		bool swap = GetObjectStats(cp.thisCollider.gameObject) != this;
		mine = swap ? cp.otherCollider : cp.thisCollider;
		theirs = swap ? cp.thisCollider : cp.otherCollider;
	}

	public void AllHullIgnore(Collider mine, Collider theirs)
	{
		foreach (Collider c in GetComponentsInChildren<Collider>()) if (!c.isTrigger) Physics.IgnoreCollision(c, theirs);
	}
}
