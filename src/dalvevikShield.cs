/*
 * Each segment's charge refills by CalculatedStrength per second while raised, up to shieldMax,
 * and a hit drains the segment nearest its source. A frequency change waits in nextShieldFrequency
 * and counts down in HandleUpdate before it takes effect. Raising and lowering only sends a
 * message here; activated is not set in this file.
 */
using UnityEngine;

// Absorbs damage in its segments (the trigger colliders under it) while activated, recharges, and changes frequency
// after a delay.
public class dalvevikShield : dalvevikShipComponent
{
	public static int shieldFrequencies = 5;
	static string[] frequencyNames = { "Alpha", "Beta", "Gamma", "Delta", "Epsilon" };

	public bool activated;
	public float shieldMax = 500f;
	public bool foundShieldFreq;
	public int shieldFrequency;
	public int nextShieldFrequency = -1;
	public float frequencyChangeTime = 5f;
	public float timeToChangeFrequencyLeft;
	public dalvevikShieldSegment[] segments;
	public float[] segmentHealth;

	public static string ShieldFrequency(int frequency)
	{
		// Numbers outside the name table are shown as digits, e.g. 7 as "7".
		return frequency >= 0 && frequency < frequencyNames.Length ? frequencyNames[frequency] : frequency.ToString();
	}

	public override void Initialize()
	{
		LoadBasics();
		segments = GetComponentsInChildren<dalvevikShieldSegment>();
		// At least one entry, so index 0 exists even for a shield with no segment children.
		segmentHealth = new float[Mathf.Max(1, segments.Length)];
		for (int i = 0; i < segmentHealth.Length; i++) segmentHealth[i] = shieldMax;
		initialized = true;
	}

	public float[] GetSegmentHealth()
	{
		if (!initialized) Initialize();
		return segmentHealth;
	}

	public override void HandleUpdate()
	{
		base.HandleUpdate();
		// a lowered shield neither stops rounds nor shields its ship from a hazard
		foreach (dalvevikShieldSegment g in segments) if (g.collider != null) g.collider.enabled = activated;
		if (activated) for (int i = 0; i < segmentHealth.Length; i++) segmentHealth[i] = Mathf.Min(shieldMax, segmentHealth[i] + CalculatedStrength() * Time.deltaTime);
		// The countdown runs only while a change is pending, because the first test skips the
		// decrement otherwise.
		if (nextShieldFrequency < 0 || (timeToChangeFrequencyLeft -= Time.deltaTime) > 0f) return;
		shieldFrequency = nextShieldFrequency;
		nextShieldFrequency = -1;
		timeToChangeFrequencyLeft = 0f;
		foundShieldFreq = false;
	}

	public void SetNextFrequency(int frequency)
	{
		nextShieldFrequency = frequency;
		// Cool-down boosts shorten the delay: 5 s with a combined factor of 2 becomes 2.5 s.
		timeToChangeFrequencyLeft = frequencyChangeTime / (engBoostCoolDown * exBoostCoolDown * configCoolDown);
	}

	// a new frequency, other than the current one
	public void ModulateShield()
	{
		// Random.Range with ints gives 1 to 4, so the step never lands back on the current
		// frequency: 3 plus 2 wraps to 0. Nothing happens while a change is pending.
		if (nextShieldFrequency < 0) SetNextFrequency((shieldFrequency + Random.Range(1, shieldFrequencies)) % shieldFrequencies);
	}

	// Takes what it can from the segment nearest the attacker; returns the rest.
	public float Absorb(float amount, Vector3 from)
	{
		if (!initialized) Initialize();
		if (!activated || Effeciency() <= 0f) return amount;
		int best = 0;
		for (int i = 1; i < segments.Length; i++)
			if (Vector3.Distance(segments[i].transform.position, from) < Vector3.Distance(segments[best].transform.position, from)) best = i;
		float taken = Mathf.Min(segmentHealth[best], amount);
		segmentHealth[best] -= taken;
		return amount - taken;
	}

	public override void ConsoleActivate(dalvevikInterface iface, int instanceNo)
	{
		coolDownLeft = CalculatedCoolDown();
		// Sends 1 to raise or 0 to lower; activated itself is not changed here.
		iface.SendData("s", "a", componentName, activated ? 0f : 1f);
	}

	protected override string ButtonText()
	{
		return activated ? "Lower" : "Raise";
	}
}
