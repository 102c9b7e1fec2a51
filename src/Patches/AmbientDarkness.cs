using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Photon.Pun;
using System.Reflection;
using System.Linq;
using UnityEngine.SceneManagement;
using Zorro.Core;

#nullable enable

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Darkness system using post-process effects (brightness and ambience multipliers).
    /// Uses shader properties _Brightness, _AmbienceStrength, _AmbienceMin.
    /// </summary>
    internal static class AmbientDarknessCore
    {
        internal const float AMBIENCE_MIN_FLOOR = 0f;
        internal const float AMBIENCE_MIN_VANILLA = 0.2f;
        internal const float BRIGHTNESS_MAX = 1f;

        internal static readonly int _brightnessID = Shader.PropertyToID("_Brightness");
        internal static readonly int _ambienceStrengthID = Shader.PropertyToID("_AmbienceStrength");
        internal static readonly int _ambienceMinID = Shader.PropertyToID("_AmbienceMin");
        internal static readonly int _brightnessAltID = Shader.PropertyToID("brightness");
        internal static readonly int _ambienceStrengthAltID = Shader.PropertyToID("ambienceStrength");
        internal static readonly int _ambienceMinAltID = Shader.PropertyToID("ambienceMin");

        public static void Apply()
        {
            if (DayNightManager.instance == null)
                return;

            if (!IsInGameScene() || !Plugin.AmbientEnable.Value)
            {
                SetShaderValues(BRIGHTNESS_MAX, 1f, AMBIENCE_MIN_VANILLA);
                return;
            }

            float normalized = DayNightManager.instance.timeOfDayNormalized;
            float visibility = BiomeMoonManager.GetMoonVisibility(normalized);

            BiomeMoonConfig? biome = BiomeMoonManager.GetCurrentConfig();
            float targetBrightness = Mathf.Clamp(biome?.BrightnessTarget ?? BRIGHTNESS_MAX, AMBIENCE_MIN_FLOOR, BRIGHTNESS_MAX);
            float targetAmbienceStrength = Mathf.Max(biome?.AmbienceStrengthTarget ?? BRIGHTNESS_MAX, AMBIENCE_MIN_FLOOR);
            float targetAmbienceMin = Mathf.Max(biome?.AmbienceMin ?? AMBIENCE_MIN_FLOOR, AMBIENCE_MIN_FLOOR);

            float brightness = Mathf.Lerp(BRIGHTNESS_MAX, targetBrightness, visibility);
            float ambienceStrength = Mathf.Lerp(BRIGHTNESS_MAX, targetAmbienceStrength, visibility);
            float ambienceMin = Mathf.Lerp(AMBIENCE_MIN_VANILLA, targetAmbienceMin, visibility);
            SetShaderValues(brightness, ambienceStrength, ambienceMin);
        }

        private static bool IsInGameScene()
        {
            MountainProgressHandler? mph = Singleton<MountainProgressHandler>.Instance;
            if (mph == null) return false;
            if (mph.progressPoints == null || mph.progressPoints.Length == 0) return false;
            if (Character.localCharacter == null) return false;
            return true;
        }

        // Primary: _Brightness, _AmbienceStrength, _AmbienceMin
        // Fallback:  brightness, ambienceStrength, ambienceMin
        private static void SetShaderValues(float brightness, float ambienceStrength, float ambienceMin)
        {
            Shader.SetGlobalFloat("_Brightness", brightness);
            Shader.SetGlobalFloat("_AmbienceStrength", ambienceStrength);
            Shader.SetGlobalFloat("_AmbienceMin", ambienceMin);

            Shader.SetGlobalFloat("brightness", brightness);
            Shader.SetGlobalFloat("ambienceStrength", ambienceStrength);
            Shader.SetGlobalFloat("ambienceMin", ambienceMin);
        }
    }

    /// <summary>
    /// Apply darkness after each time-of-day update.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "UpdateCycle")]
    internal static class DayNightManager_UpdateCycle_AmbientPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            AmbientDarknessCore.Apply();
        }
    }

    /// <summary>
    /// Re-apply darkness after a segment is completed.
    /// </summary>
    [HarmonyPatch(typeof(MountainProgressHandler), "SetSegmentComplete")]
    internal static class MountainProgressHandler_SetSegmentComplete_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            BiomeMoonManager.UpdateCurrentBiome();
            AmbientDarknessCore.Apply();
        }
    }

    /// <summary>
    /// Re-apply darkness after progress jump teleports to a different segment.
    /// </summary>
    [HarmonyPatch(typeof(MountainProgressHandler), "JumpToSegment")]
    internal static class MountainProgressHandler_JumpToSegment_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            BiomeMoonManager.UpdateCurrentBiome();
            AmbientDarknessCore.Apply();
        }
    }

    /// <summary>
    /// LightVolume integration — call core apply method after LightVolume sets its shader variables.
    /// </summary>
    [HarmonyPatch]
    internal static class LightVolume_AmbientPatch
    {
        private static MethodInfo? _targetMethod;

        private static MethodInfo? TargetMethod()
        {
            if (_targetMethod != null) return _targetMethod;

            try
            {
                // Probe with the assembly-qualified name to avoid a hard compile reference.
                Type? type = Type.GetType("LightVolume, LightVolume.Runtime");
                if (type != null)
                {
                    // Search both NonPublic and Public.
                    _targetMethod = type.GetMethod("SetShaderVars",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                }
            }
            catch
            {
            }

            return _targetMethod;
        }

        [HarmonyPostfix]
        private static void Postfix()
        {
            AmbientDarknessCore.Apply();
        }
    }
}
