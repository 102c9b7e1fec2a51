/*
 * Shared constants and helpers for the moon code: default phase boundaries as fractions of a day,
 * a smoothstep used for every phase blend, default moon colors, and a parser for comma-separated
 * color strings. Dusk, night and peak start sit late in the day, and peak end, night end and dawn
 * sit just after 0. The night therefore spans the wrap from 1 back to 0.
 */
using System.Globalization;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    internal static class TechnicalTweaksHelper
    {
        // ---------------------------------------------------------------------
        //  Default time-of-day phase boundaries (normalized 0–1).
        //  Overridden per-biome by BiomeMoonConfig.
        // ---------------------------------------------------------------------
        internal const float DuskStart = 0.708f;
        internal const float NightStart = 0.875f;
        internal const float PeakStart = 0.923f;
        /// <summary>
        /// PeakEnd is below PeakStart, which is what makes the peak window cross midnight in
        /// GetMoonVisibility and GetMoonColor.
        /// </summary>
        internal const float PeakEnd = 0.083f;
        internal const float NightEnd = 0.166f;
        internal const float DawnStart = 0.208f;

        // ---------------------------------------------------------------------
        //  Smoothstep: clamp, compute, apply Hermite polynomial
        //  t = clamp01((x - edge0) / (edge1 - edge0))
        //  result = t * t * (3 - 2 * t)
        // ---------------------------------------------------------------------
        public static float SmoothStep(float edge0, float edge1, float x)
        {
            // Equal edges would divide by zero, so this becomes a hard step: 0 below the edge, 1
            // at or above it.
            if (edge0 == edge1)
                return x < edge0 ? 0f : 1f;

            // For example, SmoothStep(0, 1, 0.25) gives t = 0.25 and 0.0625 × 2.5 = 0.15625.
            // Inputs outside the edges clamp to 0 or 1.
            float t = (x - edge0) / (edge1 - edge0);
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        // ---------------------------------------------------------------------
        //  Default moon colors (fallback when no per-biome override exists).
        //  5-phase blend: Dusk → Night → Peak → NightEnd → Dawn → Sun.
        // ---------------------------------------------------------------------
        public static readonly Color DEFAULT_MOON_START = new Color(0.15f, 0.09f, 0.2f, 0.15f);
        public static readonly Color DEFAULT_MOON_MID   = new Color(0.15f, 0.76f, 1f, 1f);
        /// <summary>
        /// END matches START, so the moon enters and leaves the night through the same color.
        /// </summary>
        public static readonly Color DEFAULT_MOON_END   = new Color(0.15f, 0.09f, 0.2f, 0.15f);

        // ---------------------------------------------------------------------
        //  Parse color string: "R,G,B,A" or "R,G,B"
        // ---------------------------------------------------------------------
        public static Color ParseColor(string colorString)
        {
            // Parts beyond four are ignored, fewer than three give white, and a non-numeric part
            // makes float.Parse throw. The invariant culture keeps "." as the decimal mark in
            // every locale. For example, "1, 0.5, 0" gives (1, 0.5, 0, 1).
            var parts = colorString.Split(',');
            
            if (parts.Length >= 4)
            {
                float r = float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                float g = float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                float b = float.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                float a = float.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                return new Color(r, g, b, a);
            }
            else if (parts.Length >= 3)
            {
                float r = float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                float g = float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                float b = float.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                return new Color(r, g, b, 1f);
            }
            
            return Color.white;
        }
    }
}
