using UnityEngine;

namespace Assets.Scripts.Utilities.Colors
{
    /// <summary>
    /// Colour as hue, saturation, lightness and alpha, each 0..1. ToRGBA wraps the hue and clamps
    /// the others, so they may be shifted freely.
    /// </summary>
    public struct HSLColor
    {
        public float h, s, l, a;

        public HSLColor(float h, float s, float l, float a = 1)
        {
            this.h = h;
            this.s = s;
            this.l = l;
            this.a = a;
        }

        public static HSLColor FromRGBA(Color c)
        {
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b)), d = max - min;
            float l = (max + min) / 2, h = 0, s = 0;
            if (d > 0)
            {
                s = d / (1 - Mathf.Abs(2 * l - 1));
                if (max == c.r) h = (c.g - c.b) / d + (c.g < c.b ? 6 : 0);
                else if (max == c.g) h = (c.b - c.r) / d + 2;
                else h = (c.r - c.g) / d + 4;
                h /= 6;
            }
            return new HSLColor(h, s, l, c.a);
        }

        public Color ToRGBA()
        {
            float hue = Mathf.Repeat(h, 1), sat = Mathf.Clamp01(s), light = Mathf.Clamp01(l);
            float c = (1 - Mathf.Abs(2 * light - 1)) * sat, m = light - c / 2;
            return new Color(Channel(hue, c) + m, Channel(hue - 1 / 3f, c) + m, Channel(hue + 1 / 3f, c) + m, a);
        }

        // One RGB channel of a fully saturated hue, scaled by chroma c.
        private static float Channel(float hue, float c)
        {
            float x = Mathf.Repeat(hue, 1) * 6;
            return c * Mathf.Clamp01(Mathf.Abs(x - 3) - 1);
        }
    }
}
