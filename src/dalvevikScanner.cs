/*
 * EffectOn fixes the object and name to scan, HandleUpdate copies the base countdown into
 * timeForScanLeft, and EffectOff reads the results from the fixed object when the time runs out.
 */
using UnityEngine;

// Scans its target for effectTime seconds, then records its shields ("index:Name:Freq|…") and hull (%).
public class dalvevikScanner : dalvevikShipComponent
{
	public string scannedObjectName = string.Empty;
	public float timeForScanLeft;
	public int lastScannedShieldFreq = -1;
	public string scannedObjectShields = string.Empty;
	public float scannedObjectHull;
	GameObject scanning;

	protected override bool NeedsTarget() { return true; }
	protected override float DefaultEffectTime() { return 3f; }

	public override void EffectOn()
	{
		base.EffectOn();
		// Kept apart from targetObject, so picking a new target during the scan does not change
		// what is read.
		scanning = targetObject;
		dalvevikStats ts = dalvevikStats.GetObjectStats(targetObject);
		scannedObjectName = ts == null ? targetObject.name : ts.objectName;
		timeForScanLeft = effectTime;
	}

	public override void HandleUpdate()
	{
		base.HandleUpdate();
		timeForScanLeft = effectTimeLeft;
	}

	public override void EffectOff()
	{
		base.EffectOff();
		timeForScanLeft = 0f;
		dalvevikInterface ti = scanning == null ? null : scanning.GetComponent<dalvevikInterface>();
		if (ti == null) return;
		scannedObjectShields = string.Empty;
		dalvevikShield[] shields = ti.GetShields();
		for (int i = 0; i < shields.Length; i++)
		{
			scannedObjectShields += i + ":" + shields[i].componentName + ":" + shields[i].shieldFrequency + "|";
			// Marks each shield's frequency as found; the shield clears the mark when its next
			// frequency takes effect.
			shields[i].foundShieldFreq = true;
		}
		lastScannedShieldFreq = shields.Length > 0 ? shields[0].shieldFrequency : -1;
		float current, max;
		int section;
		ti.GetHealth(out current, out max, out section);
		// Rounded percent: 450 of 600 gives 75; a zero maximum gives 0.
		scannedObjectHull = max > 0f ? Mathf.Round(current / max * 100f) : 0f;
	}
}
