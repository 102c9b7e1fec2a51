using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// In level scenes, sets the Directional Light of "SpecialDay Peak" to
    /// intensity 12 with soft shadows and writes the zone's rim fresnel
    /// shader value directly to 0.20.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class PeakFix
    {
        private const float LightIntensity = 12f;
        private const float RimFresnelValue = 0.2f;

        [HarmonyPostfix]
        private static void Postfix()
        {
            string scene = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(scene))
            {
                return;
            }

            if (!scene.Contains("Level_"))
            {
                return;
            }

            FixSpecialDayPeak();
        }

        private static void FixSpecialDayPeak()
        {
            GameObject root = GameObject.Find("Map/Biome_4/Caldera/Volcano/Volcano_Segment/Peak_Kiln Variant/SpecialDay Peak");
            if (root == null)
            {
                // Fallback: search by name in case the path differs.
                root = FindByName("SpecialDay Peak");
            }

            if (root == null)
            {
                Plugin.Log.LogWarning("[PeakFix] Could not find 'SpecialDay Peak'");
                return;
            }

            // Boost Directional Light intensity.
            Transform dirTransform = root.transform.Find("Directional Light");
            if (dirTransform == null)
            {
                // Fallback: recursive search for the child light.
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Directional Light")
                    {
                        dirTransform = t;
                        break;
                    }
                }
            }

            if (dirTransform != null)
            {
                Light directional = dirTransform.GetComponent<Light>();
                if (directional != null)
                {
                    directional.intensity = LightIntensity;
                    directional.shadows = LightShadows.Soft;
                }
            }

            // Patch zone authored rim fresnel value.
            SpecialDayZone zone = root.GetComponent<SpecialDayZone>();
            if (zone == null)
            {
                // Zone should be on the same GameObject as SpecialDay Peak.
                return;
            }

            if (zone.globalShaderVals == null || zone.globalShaderVals.Length < 2)
            {
                return;
            }

            // globalShaderVals[1] is the rim Fresnel entry.
            ShaderVal rimEntry = zone.globalShaderVals[1];
            rimEntry.value = RimFresnelValue;
            zone.globalShaderVals[1] = rimEntry;
        }

        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Transform t in all)
            {
                if (t.name == name)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }
}
