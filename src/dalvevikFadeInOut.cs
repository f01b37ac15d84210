using UnityEngine;

// A blink: alpha runs from 1 down to the minimum and back up over each period, stepped by UpdateFade once a frame.
public class dalvevikFadeInOut
{
	public float period, minimum, alpha = 1f;
	float time;

	public dalvevikFadeInOut(float period, float minimum)
	{
		this.period = period;
		this.minimum = minimum;
	}

	public void UpdateFade()
	{
		time = (time + Time.deltaTime) % period;
		alpha = Mathf.Lerp(minimum, 1f, Mathf.Abs(1f - 2f * time / period));
	}
}
