using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // Runs before the ambient postfix, whose new-moon intensity must not be overwritten here.
    [HarmonyPatch(typeof(DayNightManager), "UpdateCycle")]
    [HarmonyPriority(Priority.High)]
    internal static class DayNightManager_UpdateCycle_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(DayNightManager __instance)
        {
            if (!Plugin.MoonLightEnable.Value) return;
            if (__instance.moon == null || __instance.sun == null) return;

            Light moon = __instance.moon;
            Light sun = __instance.sun;
            Transform moonTransform = moon.transform;
            Transform sunTransform = sun.transform;

            // Ensure moon is parented under Earth so it inherits the Earth's
            // rotation.
            if (__instance.earth != null && moonTransform.parent != __instance.earth)
            {
                moonTransform.SetParent(__instance.earth, false);
            }

            // Always reset local position so the light originates from the
            // Earth's center.
            if (moonTransform.localPosition != Vector3.zero)
            {
                moonTransform.localPosition = Vector3.zero;
            }

            // Copy the sun's local rotation onto the moon.
            if (moonTransform.localRotation != sunTransform.localRotation)
            {
                moonTransform.localRotation = sunTransform.localRotation;
            }

            // Get current biome and its moon config.
            BiomeMoonManager.UpdateCurrentBiome();
            float timeOfDay = __instance.timeOfDayNormalized;

            // Get biome-specific moon color
            Color moonColorTarget = BiomeMoonManager.GetMoonColor(timeOfDay, sun.color);
            if (moon.color != moonColorTarget)
            {
                moon.color = moonColorTarget;
            }

            // Moon intensity — only while the moon light is enabled, uses
            // biome-specific max intensity.
            if (moon.enabled)
            {
                float intensity = BiomeMoonManager.GetMoonIntensity(timeOfDay);
                if (moon.intensity != intensity)
                {
                    moon.intensity = intensity;
                }
                
                // Soft shadows at full strength.
                moon.shadowStrength = 1f;
                moon.shadows = LightShadows.Soft;
                moon.shadowCustomResolution = -1;
                moon.renderingLayerMask = 1;
                
                moon.range = 10f;
            }
        }
    }
}
