using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Fix the FaerieLantern item (and any other Lantern copies):
    //  - The native Awake/Start can get lightIntensity=0. This patch ensures
    //    intensity is never 0.
    //  - Gives the lantern light soft shadows with URP pipeline settings.
    // =========================================================================
    [HarmonyPatch(typeof(Lantern))]
    internal static class LanternFixPatch
    {
        private const float DefaultLanternIntensity = 10f;

        // ---- Ensure lightIntensity is never 0 on Awake -----------------------
        [HarmonyPatch("Awake")]
        [HarmonyPrefix]
        private static void FixFaerieLanternOnAwake(Lantern __instance)
        {
            if (__instance.lightIntensity <= 0f)
            {
                __instance.lightIntensity = DefaultLanternIntensity;
            }
        }

        // ---- Fix existing lanterns and update on every frame -----------------
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void FixFaerieLanternAndUpdateLight(Lantern __instance)
        {
            if (!Plugin.ItemLight.Value) return;
            if (__instance.lanternLight == null) return;
            Light light = __instance.lanternLight;

            // Ensure light intensity is never 0 while the light is active.
            if (light.gameObject.activeSelf && light.intensity <= 0.01f)
            {
                __instance.lightIntensity = DefaultLanternIntensity;
                light.intensity = DefaultLanternIntensity;
            }

            // Force soft shadows whenever the light has none.
            if (light.shadows == LightShadows.None)
            {
                light.shadows = LightShadows.Soft;
                light.shadowStrength = 0.85f;
                light.shadowBias = 0.05f;
                light.shadowNormalBias = 0.4f;
                light.range = 16f;
            }

            // Ensure AdditionalLightData uses pipeline settings (URP LOW).
            var urpData = light.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();
            if (urpData == null)
            {
                urpData = light.gameObject.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();
            }
            if (urpData != null && !urpData.usePipelineSettings)
            {
                urpData.usePipelineSettings = true;
                urpData.softShadowQuality = UnityEngine.Rendering.Universal.SoftShadowQuality.Low;
            }
        }
    }
}
