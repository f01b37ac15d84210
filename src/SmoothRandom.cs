/*
 * Gives smooth, time-driven noise from one shared FractalNoise instance that is created on first
 * use: GetVector3 samples three fixed offsets for x, y and z, and Get(speed) returns one value.
 */
using UnityEngine;

public class SmoothRandom
{
    private static FractalNoise s_Noise;

    public static Vector3 GetVector3(float speed)
    {
        float t = Time.time * 0.01f * speed;
        return new Vector3(SmoothRandom.Get().HybridMultifractal(t, 15.73f, 0.58f), SmoothRandom.Get().HybridMultifractal(t, 63.94f, 0.58f), SmoothRandom.Get().HybridMultifractal(t, 0.2f, 0.58f));
    }

    public static float Get(float speed)
    {
        float num = Time.time * 0.01f * speed;
        // The time is scaled by 0.01 twice here, so speed 1 at Time.time 100 samples the noise at
        // 0.01.
        return SmoothRandom.Get().HybridMultifractal(num * 0.01f, 15.7f, 0.65f);
    }

    private static FractalNoise Get()
    {
        if (s_Noise == null)
        {
            s_Noise = new FractalNoise(1.27f, 2.04f, 8.36f);
        }
        return s_Noise;
    }
}
