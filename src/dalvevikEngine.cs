using UnityEngine;

// Pushes its ship's rigidbody forward by thrust factor and turns it, each physics step.
public class dalvevikEngine : dalvevikShipComponent
{
	public enum EngineState { Off, On }

	public EngineState engineState = EngineState.Off;
	public float thrustForce = 100f, turnSpeed = 60f;
	public float thrustFactor;
	public Vector3 turnDesired = Vector3.zero;

	public float GetThrustFactor() { return thrustFactor; }

	public void SetThrustFactor(float f)
	{
		thrustFactor = Mathf.Clamp(f, -1f, 1f);
		engineState = thrustFactor != 0f ? EngineState.On : EngineState.Off;
	}

	// the helm's turn vector, each -1..1: x yaws right, y pitches the nose up, z rolls left; turnSpeed degrees a second
	public void SetTurn(Vector3 turn)
	{
		turnDesired = new Vector3(Mathf.Clamp(turn.x, -1f, 1f), Mathf.Clamp(turn.y, -1f, 1f), Mathf.Clamp(turn.z, -1f, 1f));
	}

	public float CalculatedThrustForce()
	{
		return thrustForce * engBoostStrength * exBoostStrength * configStrength * Effeciency();
	}

	public void TurnTowards(Vector3 point, float speed)
	{
		Rigidbody rb = Body();
		Vector3 dir = point - rb.position;
		if (dir == Vector3.zero || Effeciency() <= 0f) return;
		rb.rotation = Quaternion.Slerp(rb.rotation, Quaternion.LookRotation(dir), speed * Effeciency());
	}

	Rigidbody Body()
	{
		if (!initialized) Initialize();
		return parentInterface != null ? parentInterface.rigidbody : rigidbody;
	}

	void FixedUpdate()
	{
		Rigidbody rb = Body();
		// Only the client that controls the ship moves it; the others follow its network updates.
		if (rb == null || Effeciency() <= 0f || (parentInterface != null && !parentInterface.IControlThis())) return;
		if (thrustFactor != 0f) rb.AddForce(rb.transform.forward * CalculatedThrustForce() * thrustFactor);
		if (turnDesired != Vector3.zero) rb.rotation = rb.rotation * Quaternion.Euler(new Vector3(-turnDesired.y, turnDesired.x, turnDesired.z) * turnSpeed * Effeciency() * Time.fixedDeltaTime);
	}
}
