/*
 * Runs after every Campfire.Update and keeps a child light named "TT_CampfireGlow" in step with
 * the fire. The child is created the first time the campfire is found stoked and is then enabled
 * only while the state is Stoked. It carries an orange soft-shadowed point light, URP light data
 * and an AdvancedLightFlicker.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(Campfire), "Update")]
    internal static class CampfireGlowPatch
    {
        /// <summary>
        /// Harmony treats a method named Postfix as a postfix even without an attribute.
        /// </summary>
        private static void Postfix(Campfire __instance)
        {
            bool shouldGlow = __instance.state == Campfire.FireState.Stoked;

            Transform glowTransform = __instance.transform.Find("TT_CampfireGlow");

            // Nothing is created while the fire is not stoked, so a campfire that is never stoked
            // gets no child.
            if (glowTransform == null && shouldGlow)
            {
                GameObject glowObj = new GameObject("TT_CampfireGlow");
                glowObj.transform.SetParent(__instance.transform, false);
                glowObj.transform.localPosition = new Vector3(0f, 2f, 0f);

                Light light = glowObj.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.6f, 0f, 1f);
                light.range = 15f;
                light.shadows = LightShadows.Soft;
                light.intensity = 9.0f;

                UniversalAdditionalLightData urp = glowObj.AddComponent<UniversalAdditionalLightData>();
                urp.usePipelineSettings = true;
                urp.softShadowQuality = SoftShadowQuality.Low;

                AdvancedLightFlicker flicker = glowObj.AddComponent<AdvancedLightFlicker>();
                // Passes 10 and the child's local position, which was just set to (0, 2, 0) above
                // the campfire.
                flicker.Init(10f, glowObj.transform.localPosition);
            }
            else if (glowTransform != null)
            {
                Light light = glowTransform.GetComponent<Light>();
                if (light != null) light.enabled = shouldGlow;
            }
        }
    }
}
