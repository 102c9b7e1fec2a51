/*
 * On each call, blends the three global ambient shader floats between a per-biome dusk target and
 * a baseline read from the shader globals the first time a profile name is seen. On new-moon
 * nights, ambience strength and minimum are scaled down while the sun gradient's alpha is low. The
 * baseline is divided by that same factor at capture, so the scaling never stacks. A last-written
 * cache skips writes that would change nothing, and Reset clears both caches so the next Apply
 * recaptures.
 */
using UnityEngine;
using static TechnicalTweaks.AmbientDarknessConsts;

namespace TechnicalTweaks
{
    /// <summary>
    /// Static helper that drives the per-biome ambient darkness adjustment. Hooked from
    /// the <c>UpdateCycle</c> postfix in <see cref="DayNightManager_UpdateCycle_AmbientPatch"/>.
    /// </summary>
    internal static class AmbientDarknessCore
    {
        /// <summary>
        /// Shared baseline, replaced only when the profile name changes or after Reset.
        /// </summary>
        private static float _vanillaBrightness = FallbackBrightness;
        private static float _vanillaAmbienceStrength = FallbackAmbienceStrength;
        private static float _vanillaAmbienceMin = FallbackAmbienceMin;
        private static string _baselineBiome = null;

        /// <summary>
        /// Last values sent to the shader. Valid false forces the next Apply to write even if the
        /// numbers match.
        /// </summary>
        private struct WrittenState
        {
            public float Brightness;
            public float AmbienceStrength;
            public float AmbienceMin;
            public bool Valid;
        }
        private static WrittenState _lastWritten;

        /// <summary>
        /// Captures the pre-fix vanilla ambient values, divided by the inverse alpha
        /// multiplier so new-moon Apply calls re-scale the same unscaled baseline by
        /// the alpha-modulated inverse instead of compounding it frame to frame.
        /// </summary>
        /// <param name="biomeKey">Profile name.</param>
        /// <param name="inverseMultiplier">Alpha-modulated inverse multiplier in effect at capture time.</param>
        public static void CaptureBaselineForBiome(string biomeKey, float inverseMultiplier)
        {
            // Keyed by the full profile name, variant digit included, so a change of biome or sky
            // variant triggers a fresh capture.
            if (_baselineBiome == biomeKey) return;

            _vanillaBrightness = Shader.GetGlobalFloat(BrightnessID);
            // Example: the global reads 0.3 while the factor is 0.5, so the stored baseline is
            // 0.6. A later Apply at alpha 0 (baselineWeight = 1, factor 0.5) writes 0.6 × 0.5 =
            // 0.3 again instead of 0.15. Brightness is not divided because Apply never scales it.
            _vanillaAmbienceStrength = Shader.GetGlobalFloat(AmbienceStrengthID) / inverseMultiplier;
            _vanillaAmbienceMin = Shader.GetGlobalFloat(AmbienceMinID) / inverseMultiplier;
            if (_vanillaBrightness <= 0.001f) _vanillaBrightness = FallbackBrightness;
            if (_vanillaAmbienceStrength <= 0.001f) _vanillaAmbienceStrength = FallbackAmbienceStrength;
            if (_vanillaAmbienceMin < 0f) _vanillaAmbienceMin = FallbackAmbienceMin;
            _baselineBiome = biomeKey;
            _lastWritten.Valid = false;
            if (AmbientDarknessConsts.DebugMode)
                Plugin.Log.LogInfo("[AmbientDarkness] Baseline captured for " +
                                   $"'{biomeKey}' (inv={inverseMultiplier:F2}): " +
                                   $"B={_vanillaBrightness:F3}, " +
                                   $"S={_vanillaAmbienceStrength:F3}, " +
                                   $"M={_vanillaAmbienceMin:F3}");
        }

        /// <summary>
        /// Writes the per-biome dusk/night blend to the global shader properties.
        /// </summary>
        public static void Apply(DayNightManager dnm, bool isNewMoon)
        {
            if (dnm == null || dnm.newProfile == null) return;

            string profileName = dnm.newProfile.name;
            string configKey = profileName;
            // Strips one trailing variant digit, so "SwampProfile2" looks up "SwampProfile". Names
            // without such a digit are looked up unchanged, and names missing from BiomeConfigs
            // are left alone.
            if (configKey.EndsWith("1") || configKey.EndsWith("2") || configKey.EndsWith("3"))
            {
                configKey = configKey.Substring(0, configKey.Length - 1);
            }

            if (!AmbientDarknessConsts.BiomeConfigs.TryGetValue(configKey, out AmbientConfig config))
                return;

            if (!config.UseDynamicAmbient) return;

            bool isAlpine = profileName.Contains("AlpineProfile");

            float alpha = dnm.newProfile.sunGradient.Evaluate(dnm.timeOfDayNormalized).a;
            float inverseMultiplier = 1.0f;
            if (isNewMoon && !isAlpine)
            {
                // Example: alpha 0 gives factor 0.5; alpha 0.25 gives t ≈ 0.50 and factor ≈ 0.75;
                // any alpha at or above the threshold gives 1.
                float t = Mathf.Clamp01(alpha / NewMoonAlphaThreshold);
                inverseMultiplier = Mathf.Lerp(
                    NewMoonDarknessMultiplier,
                    1.0f,
                    t);
            }

            CaptureBaselineForBiome(profileName, inverseMultiplier);

            // Distance of alpha from 0.5, scaled to 0..1. Alpha 0.5 gives 0 (pure dusk config),
            // alpha 0 or 1 gives 1 (pure baseline), and alpha 0.75 gives 0.5 (halfway).
            float baselineWeight = Mathf.Abs(alpha * 2f - 1f);

            float Brightness = Mathf.Lerp(config.DuskBrightness, _vanillaBrightness, baselineWeight);
            float AmbienceStrength = Mathf.Lerp(config.DuskAmbienceStrength, _vanillaAmbienceStrength, baselineWeight);
            float AmbienceMin = Mathf.Lerp(config.DuskAmbienceMin, _vanillaAmbienceMin, baselineWeight);

            if (inverseMultiplier != 1.0f)
            {
                AmbienceStrength *= inverseMultiplier;
                AmbienceMin *= inverseMultiplier;
            }

            // Skip the write when all three values are within WriteEpsilon of what was last sent.
            if (_lastWritten.Valid
                && Mathf.Abs(Brightness - _lastWritten.Brightness) < WriteEpsilon
                && Mathf.Abs(AmbienceStrength - _lastWritten.AmbienceStrength) < WriteEpsilon
                && Mathf.Abs(AmbienceMin - _lastWritten.AmbienceMin) < WriteEpsilon)
            {
                return;
            }

            _lastWritten = new WrittenState
            {
                Brightness = Brightness,
                AmbienceStrength = AmbienceStrength,
                AmbienceMin = AmbienceMin,
                Valid = true
            };

            Shader.SetGlobalFloat(BrightnessID, Brightness);
            Shader.SetGlobalFloat(AmbienceStrengthID, AmbienceStrength);
            Shader.SetGlobalFloat(AmbienceMinID, AmbienceMin);
        }

        /// <summary>
        /// Mutates <c>DayNightManager.moon.intensity</c> on new-moon night.
        /// </summary>
        public static void ApplyNewMoonExtras(DayNightManager dnm, bool isNewMoon, float alpha)
        {
            if (dnm == null) return;

            // Applies only while sun alpha is below the threshold, the same range in which the
            // ambient factor is below 1. A fixed intensity is set on every such call.
            if (isNewMoon && alpha < NewMoonAlphaThreshold && dnm.moon != null)
                dnm.moon.intensity = Plugin.MoonIntensityMin;
        }

        /// <summary>
        /// Clears per-level dedup caches.
        /// </summary>
        public static void Reset()
        {
            _baselineBiome = null;
            _lastWritten.Valid = false;
        }
    }
}
