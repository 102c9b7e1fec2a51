using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(Campfire), "Update")]
    internal static class CampfireGlowPatch
    {
        private static void Postfix(Campfire __instance)
        {
            bool isActive = __instance.state == Campfire.FireState.Lit;
            bool shouldLight = isActive;

            var existing = __instance.transform.Find("TT_CampfireGlow");

            if (existing == null && shouldLight)
            {
                // One-time setup — create the light
                var lightObj = new GameObject("TT_CampfireGlow");
                lightObj.transform.SetParent(__instance.transform, false);
                lightObj.transform.localPosition = new Vector3(0f, 2f, 0f);

                var light = lightObj.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.6f, 0f, 1f);
                light.range = 15f;
                light.shadows = LightShadows.Soft;
                light.intensity = 9f;

                var urpData = lightObj.AddComponent<UniversalAdditionalLightData>();
                urpData.usePipelineSettings = true;
                urpData.softShadowQuality = SoftShadowQuality.UsePipelineSettings;

                var flicker = lightObj.AddComponent<AdvancedLightFlicker>();
                flicker.Init(10f, lightObj.transform.localPosition);
            }
            else if (existing != null)
            {
                // Enforce light state every frame even on an existing light
                var light = existing.GetComponent<Light>();
                if (light != null) light.enabled = shouldLight;
            }
        }
    }
}
