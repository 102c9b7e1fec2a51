/*
 * Two postfixes run after DayNightManager.Start and do not depend on each other. The first pins
 * both ends of the sun's Z-angle offset curve to 20, at times 0 and 1, and leaves the inner keys
 * as they were. The second runs only in a scene whose name contains "Airport". It turns two
 * existing airport lights and gives each one a new child spot light with a warm color and soft
 * shadows.
 */
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class DayNightManager_Start_AngleOffsetZ_Patch
    {
        /// <summary>
        /// Written to both the first and last keys, so the curve has the same value at time 0 and
        /// at time 1.
        /// </summary>
        private const float EndpointValue = 20f;

        [HarmonyPostfix]
        private static void Postfix(DayNightManager __instance)
        {
            if (Plugin.IsShuttingDown) return;
            if (__instance == null) return;

            if (__instance.angleOffsetZ == null) return;

            AnimationCurve curve = __instance.angleOffsetZ;
            // AnimationCurve.keys returns a copy of the key array, so edits to it take effect only
            // when the array is assigned back to the curve.
            Keyframe[] keys = curve.keys;
            // Curves with fewer than five keys are left untouched. With five or more keys, only
            // the first and last change, so a seven-key curve keeps its five inner keys.
            if (keys.Length < 5)
            {
                if (DayNightManager_Start_AngleOffsetZ_Consts.DebugMode)
                    Plugin.Log.LogWarning($"[AngleOffsetZ] Expected 5 keys, found {keys.Length}. Skipping.");
                return;
            }

            keys[0].time = 0f;
            keys[0].value = EndpointValue;

            keys[keys.Length - 1].time = 1f;
            keys[keys.Length - 1].value = EndpointValue;

            curve.keys = keys;

            if (DayNightManager_Start_AngleOffsetZ_Consts.DebugMode)
                Plugin.Log.LogInfo($"[AngleOffsetZ] Rewrote endpoints: key[0]=(0,{EndpointValue}), " +
                                   $"key[{keys.Length - 1}]=(1,{EndpointValue}). Total keys: {keys.Length}.");
        }
    }

    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class Airport_Start
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName)) return;
            // The match is a case-sensitive substring test, so any scene with "Airport" anywhere
            // in its name is affected.
            if (!sceneName.Contains("Airport")) return;
            AirportFix();
        }

        private static void AirportFix()
        {
            GameObject light24 = GameObject.Find("Map/BL_Airport/Lights/Light (24)");
            GameObject light25 = GameObject.Find("Map/BL_Airport/Lights/Light (25)");
            // If either path is missing, nothing is changed, so a spot light is never added to
            // just one of the two.
            if (light24 == null || light25 == null) return;

            light24.transform.rotation = Quaternion.Euler(300f, 90f, 0f);
            light24.transform.localRotation = Quaternion.Euler(300f, 90f, 0f);

            light25.transform.rotation = Quaternion.Euler(300f, 90f, 270f);
            light25.transform.localRotation = Quaternion.Euler(300f, 90f, 0f);

            // Each new object is parented to one of the found lights, sits at its origin and is
            // turned 180 degrees about its Y axis, so it follows that light.
            GameObject point1 = new GameObject("Light");
            point1.transform.SetParent(light24.transform, true);
            point1.transform.localPosition = new Vector3(0f, 0f, 0f);
            point1.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            GameObject point2 = new GameObject("Light");
            point2.transform.SetParent(light25.transform, true);
            point2.transform.localPosition = new Vector3(0f, 0f, 0f);
            point2.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            Light light = point1.gameObject.AddComponent<Light>();
            UnityEngine.Rendering.Universal.UniversalAdditionalLightData lightdata =
                point1.gameObject.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();

            // The cone is at full strength inside 25 degrees, fades out by 45 degrees and reaches
            // 15 units.
            light.color = new Color(1f, 0.7f, 0.3f, 1f);
            light.type = LightType.Spot;
            light.innerSpotAngle = 25f;
            light.spotAngle = 45f;
            light.range = 15f;
            light.intensity = 6f;
            light.enabled = true;
            light.shadows = LightShadows.Soft;

            // Shadow settings, including soft shadow quality, come from the pipeline asset instead
            // of per-light overrides.
            lightdata.usePipelineSettings = true;
            lightdata.enabled = true;
            lightdata.softShadowQuality = UnityEngine.Rendering.Universal.SoftShadowQuality.UsePipelineSettings;

            Light light2 = point2.gameObject.AddComponent<Light>();
            UnityEngine.Rendering.Universal.UniversalAdditionalLightData lightdata2 =
                point2.gameObject.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();

            light2.color = new Color(1f, 0.7f, 0.3f, 1f);
            light2.type = LightType.Spot;
            light2.innerSpotAngle = 25f;
            light2.spotAngle = 45f;
            light2.range = 15f;
            light2.intensity = 6f;
            light2.enabled = true;
            light2.shadows = LightShadows.Soft;

            lightdata2.usePipelineSettings = true;
            lightdata2.enabled = true;
            lightdata2.softShadowQuality = UnityEngine.Rendering.Universal.SoftShadowQuality.UsePipelineSettings;
        }
    }
}
