// Stand-in for Unity Standard Assets' Perlin (gradient noise): own 2D gradient noise, written from SmoothRandom's needs.
using System;

public class Perlin
{
    // Doubled permutation table, shuffled once from a fixed seed so every instance is identical.
    private readonly int[] p = new int[512];

    private static readonly double[] gx = { 1, -1, 1, -1, 1, -1, 0, 0 };
    private static readonly double[] gy = { 1, 1, -1, -1, 0, 0, 1, -1 };

    public Perlin()
    {
        int[] perm = new int[256];
        for (int i = 0; i < 256; i++) perm[i] = i;
        uint state = 0x2545F491u; // fixed seed, xorshift32
        for (int i = 255; i > 0; i--)
        {
            state ^= state << 13; state ^= state >> 17; state ^= state << 5;
            int j = (int)(state % (uint)(i + 1));
            int t = perm[i]; perm[i] = perm[j]; perm[j] = t;
        }
        for (int i = 0; i < 512; i++) p[i] = perm[i & 255];
    }

    // Smooth gradient noise, roughly in [-1, 1], zero at integer lattice points.
    internal double Noise(double x, double y)
    {
        double fx = Math.Floor(x), fy = Math.Floor(y);
        int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
        double dx = x - fx, dy = y - fy;
        double u = Fade(dx), v = Fade(dy);
        double n00 = Grad(p[p[xi] + yi], dx, dy);
        double n10 = Grad(p[p[xi + 1] + yi], dx - 1, dy);
        double n01 = Grad(p[p[xi] + yi + 1], dx, dy - 1);
        double n11 = Grad(p[p[xi + 1] + yi + 1], dx - 1, dy - 1);
        double a = n00 + u * (n10 - n00);
        double b = n01 + u * (n11 - n01);
        return a + v * (b - a);
    }

    private static double Fade(double t) { return t * t * t * (t * (t * 6 - 15) + 10); }

    private static double Grad(int hash, double x, double y)
    {
        int h = hash & 7;
        return gx[h] * x + gy[h] * y;
    }
}
