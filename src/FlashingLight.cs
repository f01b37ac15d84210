using UnityEngine;

// Blinks the light on its object: on for onTime seconds, then off for offTime.
public class FlashingLight : MonoBehaviour
{
	public float onTime = 0.5f;
	public float offTime = 0.5f;
	private float timeLeft;

	void Update()
	{
		if (light == null) return;
		timeLeft -= Time.deltaTime;
		if (timeLeft > 0) return;
		light.enabled = !light.enabled;
		timeLeft = light.enabled ? onTime : offTime;
	}
}
