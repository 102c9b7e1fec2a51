/*
 * Gives each candle a purple soft-shadowed point light, added on the first Candle.Update while
 * item lights are on. From then on, every frame switches it on at intensity 6 when the candle's
 * awakeField object is active, and off at intensity 0 otherwise.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(Candle), "Update")]
    internal static class CandleFixPatch
    {
        private static readonly Color PurpleColor = new Color(0.6f, 0.1f, 1f);
        private static void Postfix(Candle __instance)
        {
            if (!Plugin.ItemLight.Value) return;

            // The light goes on the fire particle's object when there is one, else on the candle
            // itself; the same choice is made every frame, so the existing light is found again.
            Transform lightTransform = __instance.fireParticle != null ? __instance.fireParticle.transform : __instance.transform;
            Light light = lightTransform.GetComponent<Light>();

            if (light == null)
            {
                light = lightTransform.gameObject.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = PurpleColor;
                light.intensity = 6f;
                light.range = 18f;
                light.shadows = LightShadows.Soft;
                light.shadowStrength = 0.85f;

                UniversalAdditionalLightData urp = lightTransform.gameObject.AddComponent<UniversalAdditionalLightData>();
                urp.usePipelineSettings = true;
                urp.softShadowQuality = SoftShadowQuality.Low;
            }

            // A null awakeField counts as unlit.
            bool isLit = __instance.awakeField != null && __instance.awakeField.activeSelf;
            
            light.enabled = isLit;
            light.intensity = isLit ? 6f : 0f;
        }
    }
}
