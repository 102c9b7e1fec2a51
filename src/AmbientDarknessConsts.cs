/*
 * Holds the tuning numbers that AmbientDarknessCore reads: per-biome dusk targets, fallback
 * baselines, new-moon scaling limits, and cached IDs for the three global ambient shader floats. A
 * biome is affected only if its profile name, with a trailing 1, 2 or 3 removed, matches a key in
 * BiomeConfigs.
 */
using UnityEngine;
using static TechnicalTweaks.AmbientDarknessConsts;

namespace TechnicalTweaks
{
    /// <summary>
    /// Configuration and shader property IDs for the new-moon dynamic ambient feature.
    /// </summary>
    public static class AmbientDarknessConsts
    {
        /// <summary>
        /// When <see langword="true"/>, logs the per-biome baseline and the
        /// inverse multiplier each time a new baseline is captured.
        /// </summary>
        public static bool DebugMode = false;

        /// <summary>
        /// Epsilon for floating-point write-skip comparisons.
        /// </summary>
        public const float WriteEpsilon = 1e-5f;

        /// <summary>
        /// Baselines used before any capture, and whenever a captured global is unusable:
        /// brightness or strength at or below 0.001, or a minimum below zero.
        /// </summary>
        public const float FallbackBrightness = 1.25f;
        public const float FallbackAmbienceStrength = 1.0f;
        public const float FallbackAmbienceMin = 0.2f;

        /// <summary>
        /// Lowest factor that new-moon scaling reaches. It applies to ambience strength and minimum
        /// when the sun gradient's alpha is 0, and rises linearly to 1 at the threshold below.
        /// </summary>
        public const float NewMoonDarknessMultiplier = 0.5f;
        /// <summary>
        /// At or above this sun alpha, new-moon scaling stays at 1 and the moon intensity is left
        /// alone.
        /// </summary>
        public const float NewMoonAlphaThreshold = 128f / 255f; // ≈ 0.5019608

        /// <summary>
        /// Cached once, so the per-frame GetGlobalFloat and SetGlobalFloat calls avoid string
        /// lookups.
        /// </summary>
        public static readonly int BrightnessID = Shader.PropertyToID("_Brightness");
        public static readonly int AmbienceStrengthID = Shader.PropertyToID("_AmbienceStrength");
        public static readonly int AmbienceMinID = Shader.PropertyToID("_AmbienceMin");

        // Color for AlpineGradient maximum during day
        public static readonly Color AlpineGradientGreen = new Color(0.39607844f, 0.7607843f, 0.5568628f, 1f);

        /// <summary>
        /// Per-biome ambient configuration. Keys are <c>profile.name</c> with the
        /// trailing variant digit stripped.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, AmbientConfig> BiomeConfigs =
            new System.Collections.Generic.Dictionary<string, AmbientConfig>
            {
                { "BaseProfile",    new AmbientConfig(useDynamic: true,  duskBrightness: 1.25f, duskStrength: 1.0f,  duskMin: 0.18f) },
                { "TropicsProfile", new AmbientConfig(useDynamic: true,  duskBrightness: 1.25f, duskStrength: 0.80f, duskMin: 0.14f) },
                { "ColonyProfile",  new AmbientConfig(useDynamic: true,  duskBrightness: 1.25f, duskStrength: 0.7f,  duskMin: 0.14f) },
                { "AlpineProfile",  new AmbientConfig(useDynamic: false, duskBrightness: 3.00f, duskStrength: 1.25f, duskMin: 0.15f) },
                { "MesaProfile",    new AmbientConfig(useDynamic: true,  duskBrightness: 1.00f, duskStrength: 0.20f, duskMin: 0.08f) },
                { "CalderaProfile", new AmbientConfig(useDynamic: true,  duskBrightness: 1.00f, duskStrength: 0.80f, duskMin: 0.14f) },
                { "SwampProfile",   new AmbientConfig(useDynamic: true,  duskBrightness: 1.25f, duskStrength: 1.0f,  duskMin: 0.20f) },
                { "VolcanoProfile", new AmbientConfig(useDynamic: true,  duskBrightness: 1.00f, duskStrength: 0.6f,  duskMin: 0.04f) },
                { "TempleProfile",  new AmbientConfig(useDynamic: true,  duskBrightness: 1.00f, duskStrength: 0.6f,  duskMin: 0.04f) },
                { "VoidProfile",    new AmbientConfig(useDynamic: true,  duskBrightness: 1.25f, duskStrength: 1.0f,  duskMin: 0.0f)  }
            };

        /// <summary>
        /// Dusk values are what AmbientDarknessCore blends toward when the sun gradient's alpha is
        /// 0.5; at alpha 0 or 1 the captured baseline is used instead. With UseDynamicAmbient
        /// false, that biome's shader globals are left exactly as the game sets them.
        /// </summary>
        public struct AmbientConfig
        {
            public bool UseDynamicAmbient;
            public float DuskBrightness;
            public float DuskAmbienceStrength;
            public float DuskAmbienceMin;

            public AmbientConfig(bool useDynamic,
                                 float duskBrightness,
                                 float duskStrength,
                                 float duskMin)
            {
                UseDynamicAmbient = useDynamic;
                DuskBrightness = duskBrightness;
                DuskAmbienceStrength = duskStrength;
                DuskAmbienceMin = duskMin;
            }
        }
    }
}
