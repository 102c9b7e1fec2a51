/*
 * Drives the night sky each day-night update from a per-level seed and the day count. A seed is
 * rolled once per level, broadcast by the host as a buffered RPC, and overwritten on other clients
 * when it arrives; Reset clears it and the tracked materials. The postfix reads time of day and
 * profile, derives a moon phase, and writes sun size, moon color and intensity, terminator, star
 * brightness and, on Alpine profiles, aurora and halo into one shared skybox material.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks
{
    public static class SkyboxControllerConsts
    {
        public static bool DebugMode = false;

        public const float MoonPhaseStep = 0.1f;
        public const float MoonPhaseMax = 0.9f;
        public const float SunSizeDay = 0.99f;
        public const float SunSizeNight = 0.999f;
        public const float MoonIntensityMin = 0.015f;
        public const float HaloAmplitude = 0.3f;

        public static readonly int SunSizeID = Shader.PropertyToID("_SunSize");
        public static readonly int MoonColorID = Shader.PropertyToID("_MoonColor");
        public static readonly int MoonIntensityID = Shader.PropertyToID("_MoonIntensity");
        public static readonly int MoonPhaseID = Shader.PropertyToID("_MoonPhase");
        public static readonly int MoonTerminatorID = Shader.PropertyToID("_MoonTerminator");
        public static readonly int StarBrightnessID = Shader.PropertyToID("_StarBrightness");
        public static readonly int Star2BrightnessID = Shader.PropertyToID("_Star2Brightness");
        public static readonly int AuroraStrengthID = Shader.PropertyToID("_AuroraStrength");
        public static readonly int HaloStrengthID = Shader.PropertyToID("_HaloStrength");

        /// <summary>
        /// Rows are scanned in order and the first whose Step exceeds the folded phase wins, so
        /// Step must stay ascending and the last row must exceed 0.5 to catch every phase.
        /// </summary>
        public static readonly (float Step, float Terminator, float Star1, float Star2)[] PhaseSteps = new (float, float, float, float)[]
        {
            (0.05f, 0.001f, 15f,  8f),
            (0.15f, 0.2f,   10f,  0.05f),
            (0.25f, 0.4f,   7f,   0.04f),
            (0.35f, 0.6f,   5f,   0.03f),
            (0.45f, 0.8f,   3.5f, 0.02f),
            (1f,    1f,     2f,   0.01f),
        };

        /// <summary>
        /// Uses the same scan rule as PhaseSteps: only a folded phase below 0.05 gets the strong
        /// value 4, and every other phase gets 0.05 or less.
        /// </summary>
        public static readonly (float Step, float Strength)[] AuroraSteps = new (float, float)[]
        {
            (0.05f, 4f),
            (0.15f, 0.05f),
            (0.25f, 0.04f),
            (0.35f, 0.03f),
            (0.45f, 0.02f),
            (1f,    0.01f),
        };
    }

    // Patches DayNightManager.UpdateCycle to drive sky visuals from the level seed
    // plus DayNightManager.dayCount. No LevelManager dependency.
    [HarmonyPatch(typeof(DayNightManager), "UpdateCycle")]
    internal static class SkyboxController
    {
        /// <summary>
        /// Valid seeds run from 0.0 to 0.9, so any negative value marks "no seed yet" for
        /// RollLevelSeed, Postfix and IsNewMoon.
        /// </summary>
        private static float _levelSeed = -1f;

        public static Material _persistentSkyboxMat;
        public static Material _skyboxMat;

        public static void ClearTrackedMaterial()
        {
            _persistentSkyboxMat = null;
            _skyboxMat = null;
        }

        public static void Reset()
        {
            _levelSeed = -1f;
            ClearTrackedMaterial();
        }

        public static void RollLevelSeed(DayNightManager dnm)
        {
            // If a host seed already arrived by RPC, the client keeps it instead of rolling its
            // own.
            if (_levelSeed >= 0f)
                return;

            // One of 0.0 .. 0.9.
            _levelSeed = Random.Range(0, 10) * 0.1f;
            if (SkyboxControllerConsts.DebugMode)
                Plugin.Log.LogInfo($"[SkyboxController] New level seed {_levelSeed:F3}");

            // Every client rolls locally, but only the master client broadcasts; OthersBuffered
            // keeps the RPC so players who join later still receive it and replace their local
            // roll.
            if (!PhotonNetwork.IsMasterClient) return;
            if (dnm == null) return;
            var pv = PhotonView.Get(dnm);
            if (pv == null) return;
            pv.RPC(nameof(SkyboxSeedRpcReceiver.RPCA_SyncSkyboxSeed), RpcTarget.OthersBuffered, _levelSeed);
            if (SkyboxControllerConsts.DebugMode)
                Plugin.Log.LogInfo("[SkyboxController] Broadcast seed (buffered)");
        }

        public static void SetLevelSeedFromHost(float seed)
        {
            _levelSeed = seed;
        }

        [HarmonyPostfix]
        static void Postfix(DayNightManager __instance)
        {
            if (Plugin.IsShuttingDown) return;

            if (!AssetBundleRegistry.IsLoaded) return;
            if (Plugin.SkyVariant.Value != "Expanded") return;

            var scene = SceneManager.GetActiveScene();
            if (string.IsNullOrEmpty(scene.name) || !scene.name.StartsWith(ProfileLoaderConsts.ScenePrefix)) return;

            if (_skyboxMat == null)
            {
                _skyboxMat = RenderSettings.skybox;
                if (_skyboxMat == null) return;
            }

            // Until a seed exists the sky is left untouched rather than drawn with an arbitrary
            // phase.
            if (_levelSeed < 0f) return;

            var profile = __instance.newProfile;
            float dayFraction = __instance.timeOfDayNormalized;
            float alpha = profile.sunGradient.Evaluate(dayFraction).a;

            float moonPhase = ComputeMoonPhase(__instance.dayCount);

            ApplySunSize(alpha);
            ApplyMoonColorAndIntensity(__instance);
            _skyboxMat.SetFloat(SkyboxControllerConsts.MoonPhaseID, moonPhase);
            ApplyPhaseParams(_skyboxMat, moonPhase);

            // Elsewhere both values are set to zero so aurora or halo from an Alpine day does not
            // linger on the shared material.
            bool isAlpine = profile.name.Contains("AlpineProfile");
            if (isAlpine)
            {
                ApplyAurora(_skyboxMat, moonPhase);
                ApplyHalo(alpha);
            }
            else
            {
                _skyboxMat.SetFloat(SkyboxControllerConsts.AuroraStrengthID, 0f);
                _skyboxMat.SetFloat(SkyboxControllerConsts.HaloStrengthID, 0f);
            }
        }

        // Phase = (levelSeed + (dayCount - 1) * 0.1) mod 1, clamped into [0, 0.9].
        static float ComputeMoonPhase(int dayCount)
        {
            // Example: seed 0.3 on day 3 gives 0.3 + 0.2 = 0.5. On day 0 with seed 0 the sum is
            // -0.1; C# % keeps the sign, so 1 is added to reach 0.9. The clamp turns any sum that
            // lands just under 1.0 into 0.9.
            float p = (_levelSeed + (dayCount - 1) * SkyboxControllerConsts.MoonPhaseStep) % 1f;
            if (p < 0f) p += 1f;
            if (p > SkyboxControllerConsts.MoonPhaseMax) p = SkyboxControllerConsts.MoonPhaseMax;
            return p;
        }

        // alpha 128/255 is the sunrise/sunset threshold.
        static void ApplySunSize(float alpha)
        {
            float sz = (alpha < 0.5019608f)
                ? SkyboxControllerConsts.SunSizeNight
                : SkyboxControllerConsts.SunSizeDay;
            _skyboxMat.SetFloat(SkyboxControllerConsts.SunSizeID, sz);
        }

        static void ApplyMoonColorAndIntensity(DayNightManager dnm)
        {
            if (dnm.sun == null || dnm.moon == null) return;

            Color moonColor = dnm.sun.color;
            _skyboxMat.SetColor(SkyboxControllerConsts.MoonColorID, moonColor);

            // Storm wind factors are weighted 1.75 for snow and 1.25 for rain, then subtracted.
            // Lerp with t = 1 returns the new profile's sun intensity. Example: sun alpha 0.2,
            // intensity 1, no wind gives (1 - 0.4) * 0.5 = 0.3; a sun alpha of 0.5 or more drives
            // the term to zero or below, so the 0.015 floor applies.
            float wind = -(dnm.snowstormWindFactor * 1.75f + dnm.rainstormWindFactor * 1.25f);
            float sunIntensity = Mathf.Lerp(dnm.currentProfile.sunIntensity, dnm.newProfile.sunIntensity, 1f);
            float mag = Mathf.Max(
                SkyboxControllerConsts.MoonIntensityMin,
                (1f - moonColor.a * 2f) * 0.5f * sunIntensity + wind);
            _skyboxMat.SetFloat(SkyboxControllerConsts.MoonIntensityID, mag);
        }

        static void ApplyHalo(float alpha)
        {
            float h;
            // The halo rises from 0 at the 128/255 threshold to 0.3 at 0.7490196, then eases to
            // 0.1 at full alpha. Example: alpha 0.6 gives an InverseLerp of about 0.40 and a halo
            // of about 0.12.
            if (alpha <= 0.5019608f) h = 0f;
            else if (alpha <= 0.7490196f) h = Mathf.Lerp(0f, SkyboxControllerConsts.HaloAmplitude, Mathf.InverseLerp(0.5019608f, 0.7490196f, alpha));
            else h = Mathf.Lerp(SkyboxControllerConsts.HaloAmplitude, 0.1f, Mathf.InverseLerp(0.7490196f, 1f, alpha));
            _skyboxMat.SetFloat(SkyboxControllerConsts.HaloStrengthID, h);
        }

        // Pick a step from PhaseSteps based on symmetric phase = min(p, 1-p).
        static void ApplyPhaseParams(Material mat, float phase)
        {
            // Phases p and 1 - p are treated alike, so 0.7 folds to 0.3 and selects the 0.35 row:
            // terminator 0.6, stars 5 and 0.03. Phase 0 picks the first row, which has the
            // brightest stars.
            float x = phase > 0.5f ? 1f - phase : phase;
            foreach (var t in SkyboxControllerConsts.PhaseSteps)
            {
                if (x >= t.Step) continue;
                mat.SetFloat(SkyboxControllerConsts.MoonTerminatorID, t.Terminator);
                mat.SetFloat(SkyboxControllerConsts.StarBrightnessID, t.Star1);
                mat.SetFloat(SkyboxControllerConsts.Star2BrightnessID, t.Star2);
                break;
            }
        }

        // Aurora is Alpine-only; weaker during (nearly) full moons.
        static void ApplyAurora(Material mat, float phase)
        {
            // Example: phase 0.9 folds to about 0.1 and falls in the 0.15 row, giving strength
            // 0.05.
            float x = phase > 0.5f ? 1f - phase : phase;
            foreach (var t in SkyboxControllerConsts.AuroraSteps)
            {
                if (x >= t.Step) continue;
                mat.SetFloat(SkyboxControllerConsts.AuroraStrengthID, t.Strength);
                break;
            }
        }

        // True when the local level's rolled moon phase is the new moon (phase = 0).
        public static bool IsNewMoon(DayNightManager dnm)
        {
            if (dnm == null || _levelSeed < 0f) return false;
            float phase = ComputeMoonPhase(dnm.dayCount);
            // The tolerance absorbs float rounding from the seed and step arithmetic.
            return phase <= 0.001f;
        }
    }
}
