// Stand-in for Unity Standard Assets' FractalNoise: own hybrid multifractal (after Musgrave) over Perlin noise, written from SmoothRandom's needs.
using System;

public class FractalNoise
{
    private readonly Perlin noise = new Perlin();
    private readonly float lacunarity;
    private readonly float octaves;
    private readonly double[] exponent; // spectral weight of each octave: lacunarity^(-i*H)

    public FractalNoise(float inH, float inLacunarity, float inOctaves)
    {
        lacunarity = inLacunarity;
        octaves = inOctaves;
        exponent = new double[(int)inOctaves + 2];
        for (int i = 0; i < exponent.Length; i++)
            exponent[i] = Math.Pow(inLacunarity, -i * inH);
    }

    // Hybrid multifractal: each octave's signal is weighted by the running product of the
    // previous ones, so smooth areas stay smooth and rough areas get rougher. The weight is
    // clamped to [0, 1] and every octave is always evaluated, which keeps the result continuous.
    public float HybridMultifractal(float x, float y, float offset)
    {
        double px = x, py = y;
        double result = (noise.Noise(px, py) + offset) * exponent[0];
        double weight = result;
        px *= lacunarity; py *= lacunarity;
        int whole = (int)octaves;
        int i;
        for (i = 1; i < whole; i++)
        {
            weight = Math.Max(0.0, Math.Min(1.0, weight));
            double signal = (noise.Noise(px, py) + offset) * exponent[i];
            result += weight * signal;
            weight *= signal;
            px *= lacunarity; py *= lacunarity;
        }
        double remainder = octaves - whole;
        if (remainder > 0) result += remainder * noise.Noise(px, py) * exponent[i];
        return (float)result;
    }
}
