// A plain stand-in for Unity's engine, written for this project: Mathf and UnityEngine.Random.
// Only the members the game's scripts and the rest of the stand-in use. Left out: the rest of Mathf
// (rounding, Sign, MoveTowards, Repeat, ...) and of Random (value, insideUnitCircle, state, ...).
// PerlinNoise is our own gradient noise: smooth and in [0, 1] like Unity's, but not Unity's values.
// Random draws from System.Random, so its sequences are not Unity's either.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        // t is clamped to [0, 1].
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        // Hermite interpolation: eases in at `from` and out at `to`; t is clamped to [0, 1].
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }

        // 2D gradient noise on a unit lattice. Each lattice point gets one of eight gradients of
        // length sqrt(2) through a fixed permutation table, so the raw value stays within [-1, 1];
        // it is mapped to [0, 1]. Lattice points themselves give 0.5.
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor((double)x);
            double fy = Math.Floor((double)y);
            int xi = (int)(long)fx & 255;
            int yi = (int)(long)fy & 255;
            double dx = x - fx;
            double dy = y - fy;

            double n00 = Gradient(Permutation[Permutation[xi] + yi], dx, dy);
            double n10 = Gradient(Permutation[Permutation[xi + 1] + yi], dx - 1.0, dy);
            double n01 = Gradient(Permutation[Permutation[xi] + yi + 1], dx, dy - 1.0);
            double n11 = Gradient(Permutation[Permutation[xi + 1] + yi + 1], dx - 1.0, dy - 1.0);

            double u = Fade(dx);
            double v = Fade(dy);
            double bottom = n00 + (n10 - n00) * u;
            double top = n01 + (n11 - n01) * u;
            double noise = bottom + (top - bottom) * v;
            return Clamp01((float)((noise + 1.0) * 0.5));
        }

        static double Fade(double t) => t * t * t * (t * (t * 6.0 - 15.0) + 10.0);

        static double Gradient(int hash, double dx, double dy)
        {
            const double r = 1.4142135623730951;
            switch (hash & 7)
            {
                case 0: return dx + dy;
                case 1: return -dx + dy;
                case 2: return dx - dy;
                case 3: return -dx - dy;
                case 4: return r * dx;
                case 5: return -r * dx;
                case 6: return r * dy;
                default: return -r * dy;
            }
        }

        // 0..255 shuffled by a small fixed-seed generator (xorshift32), then repeated once so that
        // Permutation[i + 1] and Permutation[p + yi + 1] need no wrapping.
        static readonly int[] Permutation = BuildPermutation(0x5EED1234u);

        static int[] BuildPermutation(uint seed)
        {
            int[] table = new int[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = i;
            }
            uint state = seed;
            for (int i = 255; i > 0; i--)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                int j = (int)(state % (uint)(i + 1));
                (table[i], table[j]) = (table[j], table[i]);
            }
            int[] doubled = new int[512];
            for (int i = 0; i < 512; i++)
            {
                doubled[i] = table[i & 255];
            }
            return doubled;
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // Both ends can be returned.
        public static float Range(float minInclusive, float maxInclusive)
        {
            double t = generator.Next() / (double)(int.MaxValue - 1);
            return (float)(minInclusive + (maxInclusive - minInclusive) * t);
        }

        // max is excluded; gives min when max <= min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return generator.Next(minInclusive, maxExclusive);
        }
    }
}
