/*
 * Jams the target's weapons for this component's effect time once its effect starts.
 */
using UnityEngine;

// Jams the target's weapons for effectTime seconds.
public class dalvevikHack : dalvevikShipComponent
{
	protected override bool NeedsTarget() { return true; }
	protected override float DefaultEffectTime() { return 5f; }

	public override void EffectOn()
	{
		base.EffectOn();
		dalvevikInterface ti = targetObject.GetComponent<dalvevikInterface>();
		// The jam travels as "w|j|<seconds>" and is applied on whichever client controls the
		// target.
		if (ti != null) ti.RemoteSendData("w|j|" + effectTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
}
