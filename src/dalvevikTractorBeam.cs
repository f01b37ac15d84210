using UnityEngine;

// Pulls its target towards the ship with its strength while the effect lasts.
public class dalvevikTractorBeam : dalvevikShipComponent
{
	GameObject held;

	protected override bool NeedsTarget() { return true; }
	protected override float DefaultEffectTime() { return 5f; }

	public override void EffectOn()
	{
		base.EffectOn();
		held = targetObject;
	}

	void FixedUpdate()
	{
		if (effectTimeLeft <= 0f || held == null || held.rigidbody == null) return;
		held.rigidbody.AddForce((transform.position - held.transform.position).normalized * CalculatedStrength());
	}

	public override void EffectOff()
	{
		base.EffectOff();
		held = null;
	}
}
