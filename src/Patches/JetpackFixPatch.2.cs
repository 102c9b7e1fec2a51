using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(global::Peak.Jetpack))]
    internal static class JetpackFixPatch
    {
        private const string LightName = "JetpackThrusterLight";
        private static readonly Color BlueColor = new Color(0.3f, 0.6f, 1f, 1f);
        private const float LightIntensity = 8f;
        private const float LightRange = 3f;
        private static readonly Vector3 ThrusterOffset = new Vector3(0f, -0.4f, 0f);

        [HarmonyPatch("ActivateJetpack")]
        [HarmonyPostfix]
        private static void ActivatePostfix(global::Peak.Jetpack __instance)
        {
            SetLightState(__instance, true);
        }

        [HarmonyPatch("ForceStopJetpack")]
        [HarmonyPostfix]
        private static void StopPostfix(global::Peak.Jetpack __instance)
        {
            SetLightState(__instance, false);
        }

        private static void SetLightState(global::Peak.Jetpack instance, bool isActive)
        {
            if (!Plugin.ItemLight.Value)
            {
                TryDisableExistingLight(instance);
                return;
            }

            Light light = GetOrCreateLight(instance);
            if (light == null) return;

            light.enabled = isActive;
            light.intensity = isActive ? LightIntensity : 0f;
        }

        private static Light GetOrCreateLight(global::Peak.Jetpack instance)
        {
            Transform anchor = instance.jetpackParticles != null
                ? instance.jetpackParticles.transform
                : instance.transform;

            Transform existing = anchor.Find(LightName);
            if (existing != null)
            {
                Light existingLight = existing.GetComponent<Light>();
                if (existingLight != null) return existingLight;
            }

            var lightObj = new GameObject(LightName);
            lightObj.transform.SetParent(anchor, false);
            lightObj.transform.localPosition = ThrusterOffset;

            Light light = lightObj.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = BlueColor;
            light.intensity = 0f;
            light.range = LightRange;
            light.shadows = LightShadows.None;
            light.shadowStrength = 0.85f;
            light.enabled = false;

            UniversalAdditionalLightData urpData = lightObj.AddComponent<UniversalAdditionalLightData>();
            urpData.usePipelineSettings = true;
            urpData.softShadowQuality = SoftShadowQuality.UsePipelineSettings;

            return light;
        }

        private static void TryDisableExistingLight(global::Peak.Jetpack instance)
        {
            Transform anchor = instance.jetpackParticles != null
                ? instance.jetpackParticles.transform
                : instance.transform;

            Transform existing = anchor.Find(LightName);
            if (existing == null) return;

            Light existingLight = existing.GetComponent<Light>();
            if (existingLight != null)
            {
                existingLight.enabled = false;
                existingLight.intensity = 0f;
            }
        }
    }
}
