using UnityEngine;

// Moves up to its strength of shield charge from its own shield to the target's.
public class dalvevikShieldTransfer : dalvevikShipComponent
{
	protected override bool NeedsTarget() { return true; }

	public override void EffectOn()
	{
		base.EffectOn();
		dalvevikInterface ti = targetObject.GetComponent<dalvevikInterface>();
		dalvevikShield to = ti == null ? null : ti.GetTheShield();
		dalvevikShield from = parentInterface.GetTheShield();
		if (to == null || from == null) return;
		float[] a = from.GetSegmentHealth(), b = to.GetSegmentHealth();
		float amount = Mathf.Min(CalculatedStrength(), a[0], to.shieldMax - b[0]);
		a[0] -= amount;
		b[0] += amount;
	}
}
