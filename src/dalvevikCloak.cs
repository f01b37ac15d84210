using UnityEngine;

// Hides its ship for effectTime seconds; a name starting "Phas" makes it a phase cloak that rounds pass through.
public class dalvevikCloak : dalvevikShipComponent
{
	protected override float DefaultEffectTime() { return 10f; }

	public override void EffectOn()
	{
		base.EffectOn();
		parentInterface.cloakText = componentName;
	}

	public override void EffectOff()
	{
		base.EffectOff();
		parentInterface.cloakText = string.Empty;
	}
}
