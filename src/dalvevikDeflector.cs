using UnityEngine;

// A force field: while its effect lasts the hull takes no damage.
public class dalvevikDeflector : dalvevikShipComponent
{
	protected override float DefaultEffectTime() { return 5f; }
}
