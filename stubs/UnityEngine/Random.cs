// Stand-in for UnityEngine.Random (Unity 4 API): static random source.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random(Environment.TickCount);   // like Unity: randomly seeded at startup

        // Uniform in [0, 1], both ends inclusive.
        public static float value { get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return (int)rng.NextInt64(min, max);
        }

        static float Signed() { return value * 2f - 1f; }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Signed(), Signed(), Signed());
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Signed(), Signed(), Signed());
                    float s = v.sqrMagnitude;
                    if (s <= 1f && s > 1E-06f) return v / Mathf.Sqrt(s);
                }
            }
        }
        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
