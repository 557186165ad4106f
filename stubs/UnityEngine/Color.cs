// A plain stand-in for Unity's engine, written for this project: Color, ColorUtility, Gradient,
// GradientColorKey, GradientAlphaKey, AnimationCurve and Keyframe.
// Only the members the game's scripts and the rest of the stand-in use. Left out: Color32, colour
// arithmetic operators, gamma/linear conversion, HDR; TryParseHtmlString's #RGB/#RGBA forms and
// colour names; Gradient.Evaluate and modes; AnimationCurve.Evaluate, key editing and Keyframe
// tangents and weights.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);

        // t is clamped to [0, 1].
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t);
        }

        // H, S and V in [0, 1]; alpha 1.
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S <= 0f)
            {
                return new Color(V, V, V, 1f);
            }
            float h = (H - (float)Math.Floor(H)) * 6f;
            int sector = (int)Math.Floor(h);
            float f = h - sector;
            float p = V * (1f - S);
            float q = V * (1f - S * f);
            float t = V * (1f - S * (1f - f));
            switch (sector % 6)
            {
                case 0: return new Color(V, t, p, 1f);
                case 1: return new Color(q, V, p, 1f);
                case 2: return new Color(p, V, t, 1f);
                case 3: return new Color(p, q, V, 1f);
                case 4: return new Color(t, p, V, 1f);
                default: return new Color(V, p, q, 1f);
            }
        }

        // H in [0, 1), S and V in [0, 1]. A grey gives H = S = 0.
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
            float min = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
            float delta = max - min;
            V = max;
            S = max > 0f ? delta / max : 0f;
            if (delta <= 0f)
            {
                H = 0f;
                return;
            }
            float h;
            if (max == rgbColor.r)
            {
                h = (rgbColor.g - rgbColor.b) / delta;
            }
            else if (max == rgbColor.g)
            {
                h = 2f + (rgbColor.b - rgbColor.r) / delta;
            }
            else
            {
                h = 4f + (rgbColor.r - rgbColor.g) / delta;
            }
            h /= 6f;
            if (h < 0f)
            {
                h += 1f;
            }
            H = h >= 1f ? 0f : h;
        }

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class ColorUtility
    {
        // Accepts "#RRGGBB" and "#RRGGBBAA" (hex digits in either case).
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null || htmlString.Length < 1 || htmlString[0] != '#')
            {
                return false;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length != 6 && hex.Length != 8)
            {
                return false;
            }
            float[] channels = { 1f, 1f, 1f, 1f };
            for (int i = 0; i < hex.Length / 2; i++)
            {
                int high = HexDigit(hex[2 * i]);
                int low = HexDigit(hex[2 * i + 1]);
                if (high < 0 || low < 0)
                {
                    return false;
                }
                channels[i] = (high * 16 + low) / 255f;
            }
            color = new Color(channels[0], channels[1], channels[2], channels[3]);
            return true;
        }

        static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    // Nothing reads an alpha key's values, so the stand-in's keys hold none.
    public struct GradientAlphaKey
    {
    }

    public class Gradient
    {
        // A new gradient is plain white: two white colour keys at 0 and 1, and two alpha keys.
        GradientColorKey[] storedColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        GradientAlphaKey[] storedAlphaKeys = new GradientAlphaKey[2];

        // The getters hand out copies, as Unity's do.
        public GradientColorKey[] colorKeys => (GradientColorKey[])storedColorKeys.Clone();

        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])storedAlphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            storedColorKeys = CopyOf(colorKeys);
            storedAlphaKeys = CopyOf(alphaKeys);
        }

        static T[] CopyOf<T>(T[] keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }
            return (T[])keys.Clone();
        }
    }

    public struct Keyframe
    {
        public float value;
    }

    // No curve is ever built by the game, so a curve holds no keys.
    public class AnimationCurve
    {
        public Keyframe[] keys => new Keyframe[0];
    }
}
