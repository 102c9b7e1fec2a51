/*
 * Finds the furthest mountain progress point reached, maps it to a biome key and type, and caches
 * the matching moon config from Plugin.BiomeConfigs. Time of day is then turned into moon
 * visibility, color and intensity, using that config or the TechnicalTweaksHelper defaults. All
 * state is static and shared: UpdateCurrentBiome refreshes it, and the three getters call it
 * lazily before first use. GetMoonVisibility, GetMoonColor, GetMoonIntensity and
 * GetAmbientDarkness read the cached config without refreshing it, so an update must run first or
 * they fall back to defaults. Night phases wrap through midnight, from dusk late in the day to
 * dawn just after 0.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Biome-specific moon control
    //  Gets current biome from mountain progress
    //  Moon visibility: rises from duskStart, full through peak, fades by dawnStart
    // =========================================================================
    internal static class BiomeMoonManager
    {
        // ---------------------------------------------------------------------
        //  Current biome key, taken from the progress point reached
        // ---------------------------------------------------------------------
        private static string _currentBiomeKey = "SHORE";
        private static Biome.BiomeType _currentBiome = Biome.BiomeType.Shore;
        private static BiomeMoonConfig _currentConfig = null;
        private static bool _isInitialized = false;
        /// <summary>
        /// Index of the last progress point read, or -1 before any read. UpdateCurrentBiome returns
        /// early when this still equals maxProgressPointReached after initialization.
        /// </summary>
        private static int _currentSegment = -1;

        /// <summary>
        /// Gets the current biome type.
        /// </summary>
        public static Biome.BiomeType GetCurrentBiome()
        {
            if (!_isInitialized)
                UpdateCurrentBiome();
            return _currentBiome;
        }

        /// <summary>
        /// Gets the current biome key (e.g., "SHORE", "PEAK").
        /// </summary>
        public static string GetCurrentBiomeKey()
        {
            if (!_isInitialized)
                UpdateCurrentBiome();
            return _currentBiomeKey;
        }

        /// <summary>
        /// Gets the config for the current biome.
        /// </summary>
        public static BiomeMoonConfig GetCurrentConfig()
        {
            // A null config also forces an update, so a biome with no matching config retries on
            // every call. The unchanged-segment check in UpdateCurrentBiome makes that retry
            // return early.
            if (_currentConfig == null || !_isInitialized)
                UpdateCurrentBiome();
            return _currentConfig;
        }

        /// <summary>
        /// Updates the current biome based on MountainProgressHandler.
        /// Uses progress points to determine biome.
        /// </summary>
        public static void UpdateCurrentBiome()
        {
            try
            {
                var progressHandler = Zorro.Core.Singleton<MountainProgressHandler>.Instance;
                // Without a handler or its points array, the biome falls back to Shore, and
                // _currentSegment is left as it was.
                if (progressHandler == null || progressHandler.progressPoints == null)
                {
                    SetCurrentBiome("SHORE", Biome.BiomeType.Shore);
                    return;
                }

                int segment = progressHandler.maxProgressPointReached;
                if (segment == _currentSegment && _isInitialized)
                    return;
                _currentSegment = segment;

                Biome.BiomeType biome = Biome.BiomeType.Shore;
                string biomeKey = "SHORE";

                // When the index is in range, the point's biome and title are used, and SHORE
                // stays the key if the title is empty. An index past the last point maps to Peak
                // and PEAK. A negative index keeps the Shore defaults.
                if (segment >= 0 && segment < progressHandler.progressPoints.Length)
                {
                    var point = progressHandler.progressPoints[segment];
                    biome = point.biome;
                    if (!string.IsNullOrEmpty(point.title))
                        biomeKey = point.title;
                }
                else if (segment >= progressHandler.progressPoints.Length)
                {
                    biome = Biome.BiomeType.Peak;
                    biomeKey = "PEAK";
                }

                SetCurrentBiome(biomeKey, biome);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[BiomeMoon] Failed to update biome: {ex.Message}");
                SetCurrentBiome("SHORE", Biome.BiomeType.Shore);
            }
        }

        private static void SetCurrentBiome(string key, Biome.BiomeType biome)
        {
            // Skipping an unchanged key and biome avoids searching the configs again. The
            // initialized flag makes the first call always assign, even for the SHORE/Shore
            // starting values.
            if (key == _currentBiomeKey && biome == _currentBiome && _isInitialized)
                return;

            _currentBiomeKey = key;
            _currentBiome = biome;
            _currentConfig = GetConfigForKey(key, biome);
            _isInitialized = true;
        }

        private static BiomeMoonConfig GetConfigForKey(string key, Biome.BiomeType biome)
        {
            // An exact, case-sensitive key match wins. Otherwise the first config with the same
            // biome type is used. Null means every value falls back to the helper defaults.
            var config = Plugin.BiomeConfigs.FirstOrDefault(c => c.Key == key);
            if (config != null)
                return config;

            var byBiome = Plugin.BiomeConfigs.FirstOrDefault(c => c.Biome == biome);
            if (byBiome != null)
                return byBiome;

            return null;
        }

        // ---------------------------------------------------------------------
        //  Phase config for visibility and color calculation
        // ---------------------------------------------------------------------
        private struct Phases
        {
            public float DuskStart;
            public float NightStart;
            public float PeakStart;
            public float PeakEnd;
            public float NightEnd;
            public float DawnStart;
        }
        
        /// <summary>
        /// Each boundary falls back to the helper default when cfg is null or yields no value for
        /// it.
        /// </summary>
        private static Phases GetPhases(BiomeMoonConfig cfg)
        {
            return new Phases
            {
                DuskStart  = cfg?.DuskStart  ?? TechnicalTweaksHelper.DuskStart,
                NightStart = cfg?.NightStart ?? TechnicalTweaksHelper.NightStart,
                PeakStart  = cfg?.PeakStart  ?? TechnicalTweaksHelper.PeakStart,
                PeakEnd    = cfg?.PeakEnd    ?? TechnicalTweaksHelper.PeakEnd,
                NightEnd   = cfg?.NightEnd   ?? TechnicalTweaksHelper.NightEnd,
                DawnStart  = cfg?.DawnStart  ?? TechnicalTweaksHelper.DawnStart
            };
        }
        
        // ---------------------------------------------------------------------
        //  Biome-specific moon visibility
        //  Rises duskStart → peakStart, full through peak, fades peakEnd → dawnStart
        // ---------------------------------------------------------------------
        public static float GetMoonVisibility(float timeOfDayNormalized)
        {
            float t = timeOfDayNormalized;
            var p = GetPhases(_currentConfig);

            // Moon rises as sun sets (dusk → peak)
            if (t >= p.DuskStart && t < p.PeakStart)
            {
                // Dusk is tested first, so the rise is handled before the wrap test. With
                // defaults, t = 0.8 gives (0.8 - 0.708) / 0.215 ≈ 0.43, which smoothsteps to ≈
                // 0.39.
                return TechnicalTweaksHelper.SmoothStep(p.DuskStart, p.PeakStart, t);
            }
            // Full moon through peak
            else if (t >= p.PeakStart || t < p.PeakEnd)
            {
                // The OR covers a peak window that crosses midnight, such as the defaults 0.923 to
                // 0.083, so t = 0.95 and t = 0.05 both give full visibility.
                return 1f;
            }
            // Moon fades as sun rises (peak end → dawn start)
            else if (t >= p.PeakEnd && t < p.DawnStart)
            {
                // The fade mirrors the rise. At the default midpoint t = 0.1455, SmoothStep gives
                // 0.5, so visibility is 0.5.
                return 1f - TechnicalTweaksHelper.SmoothStep(p.PeakEnd, p.DawnStart, t);
            }

            // Daytime, from DawnStart to DuskStart.
            return 0f;
        }

        // ---------------------------------------------------------------------
        //  Biome-specific moon color
        // ---------------------------------------------------------------------
        public static Color GetMoonColor(float timeOfDayNormalized, Color sunColor)
        {
            float t = timeOfDayNormalized;
            // Uses the same phases as visibility, split into five blends: sun color to Start over
            // dusk, Start to Mid before the peak, Mid held through it, Mid to End after it, then
            // End back to sun color by dawn.
            var p = GetPhases(_currentConfig);

            Color moonColorStart = _currentConfig?.MoonColorStart ?? TechnicalTweaksHelper.DEFAULT_MOON_START;
            Color moonColorMid   = _currentConfig?.MoonColorMid   ?? TechnicalTweaksHelper.DEFAULT_MOON_MID;
            Color moonColorEnd   = _currentConfig?.MoonColorEnd   ?? TechnicalTweaksHelper.DEFAULT_MOON_END;

            if (t >= p.DuskStart && t < p.NightStart)
            {
                float blendT = TechnicalTweaksHelper.SmoothStep(p.DuskStart, p.NightStart, t);
                return Color.Lerp(sunColor, moonColorStart, blendT);
            }
            else if (t >= p.NightStart && t < p.PeakStart)
            {
                // At t = 0.899, midway between the default NightStart 0.875 and PeakStart 0.923,
                // the blend is 0.5, an even mix of Start and Mid.
                float blendT = TechnicalTweaksHelper.SmoothStep(p.NightStart, p.PeakStart, t);
                return Color.Lerp(moonColorStart, moonColorMid, blendT);
            }
            else if (t >= p.PeakStart || t < p.PeakEnd)
            {
                return moonColorMid;
            }
            else if (t >= p.PeakEnd && t < p.NightEnd)
            {
                float blendT = TechnicalTweaksHelper.SmoothStep(p.PeakEnd, p.NightEnd, t);
                return Color.Lerp(moonColorMid, moonColorEnd, blendT);
            }
            else if (t >= p.NightEnd && t < p.DawnStart)
            {
                float blendT = TechnicalTweaksHelper.SmoothStep(p.NightEnd, p.DawnStart, t);
                return Color.Lerp(moonColorEnd, sunColor, blendT);
            }

            // Outside all phases, the sun's own color passes through unchanged.
            return sunColor;
        }

        // ---------------------------------------------------------------------
        //  Biome-specific moon intensity
        // ---------------------------------------------------------------------
        public static float GetMoonIntensity(float timeOfDayNormalized)
        {
            // Visibility 0 gives the minimum and 1 gives the maximum. For example, visibility 0.39
            // between a minimum of 0 and a maximum of 2 gives 0.78. Only the maximum has a
            // per-biome override.
            float maxIntensity = _currentConfig?.MoonIntensity ?? Plugin.MoonIntensityMax;
            float minIntensity = Plugin.MoonIntensityMin;
            float visibility = GetMoonVisibility(timeOfDayNormalized);
            return Mathf.Lerp(minIntensity, maxIntensity, visibility);
        }

        // ---------------------------------------------------------------------
        //  Biome-specific ambient darkness (for desaturation)
        // ---------------------------------------------------------------------
        public static float GetAmbientDarkness()
        {
            // Only a config reporting HasCustomAmbient supplies a value, read from its nullable
            // AmbientDarkness.
            if (_currentConfig != null && _currentConfig.HasCustomAmbient)
                return _currentConfig.AmbientDarkness!.Value;
            return 1.0f; // Default: no extra darkness
        }
    }
}
