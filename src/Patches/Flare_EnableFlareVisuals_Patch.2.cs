using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(Flare), "EnableFlareVisuals")]
    internal static class Flare_EnableFlareVisuals_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Flare __instance)
        {
            if (!Plugin.ItemLight.Value) return;

            ParticleSystem[] particleSystems = Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None);

            foreach (ParticleSystem ps in particleSystems)
            {
                if (ps.gameObject.name.Contains("Particle System") &&
                    ps.transform.parent != null &&
                    ps.transform.parent.name.Contains("VFX_FlareSmoke"))
                {
                    GameObject psObj = ps.gameObject;
                    if (psObj.GetComponent<FlareLightFlicker>() != null)
                    {
                        continue;
                    }

                    GameObject lightSource = new GameObject("FlareLightSource");
                    lightSource.transform.SetParent(psObj.transform, false);

                    Light light = lightSource.AddComponent<Light>();

                    lightSource.AddComponent<UniversalAdditionalLightData>();
                    light.type = LightType.Point;
                    light.intensity = 8f;
                    light.range = 16f;
                    light.shadows = LightShadows.Soft;

                    Color flareColor = __instance.flareColor;
                    if (flareColor != Color.clear)
                    {
                        light.color = flareColor;
                    }

                    light.enabled = ps.isEmitting;

                    FlareLightFlicker flicker = psObj.AddComponent<FlareLightFlicker>();
                    flicker.Init(light, ps, 12f);
                }
            }
        }
    }
}
