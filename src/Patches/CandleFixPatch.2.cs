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

            var anchor = __instance.fireParticle != null
                ? __instance.fireParticle.transform
                : __instance.transform;

            Light fireLight = anchor.GetComponent<Light>();

            if (fireLight == null)
            {
                fireLight = anchor.gameObject.AddComponent<Light>();
                fireLight.type = LightType.Point;
                fireLight.color = PurpleColor;
                fireLight.intensity = 6f;
                fireLight.range = 18f;
                fireLight.shadows = LightShadows.Soft;
                fireLight.shadowStrength = 0.85f;

                var urpData = anchor.gameObject.AddComponent<UniversalAdditionalLightData>();
                urpData.usePipelineSettings = true;
                urpData.softShadowQuality = SoftShadowQuality.UsePipelineSettings;
            }

            bool isLit = __instance.awakeField != null && __instance.awakeField.activeSelf;
            fireLight.enabled = isLit;
            fireLight.intensity = isLit ? 6f : 0f;
        }
    }
}
