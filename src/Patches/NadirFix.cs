/*
 * Adjusts two scene objects after every DayNightManager.Start, with no scene or setting check. The
 * "Void special day" zone gets soft shadows on its directional light and a mid-grey special sun
 * colour. The "Peak Gate Moon" gets an orange soft-shadowed point light. Each object is looked up
 * first with GameObject.Find, which sees only active objects, and then by name across all
 * Transforms including inactive ones; when it is absent, that step is skipped silently.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class NadirFix
    {
        private static readonly Color VoidSpecialSunColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static readonly Color PeakGateMoonColor = new Color(1f, 0.6016f, 0.3f, 1f);
        private const float PeakGateMoonIntensity = 12f;
        private const float PeakGateMoonRange = 20f;

        [HarmonyPostfix]
        private static void Postfix()
        {
            FixVoidSpecialDay();
            FixPeakGateMoon();
        }

        private static void FixVoidSpecialDay()
        {
            GameObject go = GameObject.Find("Void special day");
            if (go == null) go = FindByName("Void special day");

            if (go == null)
            {
                return;
            }

            // Transform.Find checks direct children only, so the search through all descendants,
            // inactive ones too, catches a "Directional Light" nested further down.
            Transform dirLightTransform = go.transform.Find("Directional Light");
            if (dirLightTransform == null)
            {
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Directional Light") { dirLightTransform = t; break; }
                }
            }

            if (dirLightTransform != null)
            {
                Light dirLight = dirLightTransform.GetComponent<Light>();
                if (dirLight != null)
                {
                    dirLight.shadows = LightShadows.Soft;
                }
            }

            SpecialDayZone sdz = go.GetComponent<SpecialDayZone>();
            if (sdz != null)
            {
                sdz.specialSunColor = VoidSpecialSunColor;
            }
        }

        private static void FixPeakGateMoon()
        {
            GameObject go = GameObject.Find("Peak Gate Moon");
            if (go == null) go = FindByName("Peak Gate Moon");

            if (go == null)
            {
                return;
            }

            // Both branches apply the same type, shadows, colour, intensity 12 and range 20, so an
            // existing Light ends up configured exactly like a newly added one.
            Light light = go.GetComponent<Light>();
            if (light == null)
            {
                light = go.AddComponent<Light>();
                light.type = LightType.Point;
                light.shadows = LightShadows.Soft;
                light.color = PeakGateMoonColor;
                light.intensity = PeakGateMoonIntensity;
                light.range = PeakGateMoonRange;
            }
            else
            {
                light.type = LightType.Point;
                light.shadows = LightShadows.Soft;
                light.color = PeakGateMoonColor;
                light.intensity = PeakGateMoonIntensity;
                light.range = PeakGateMoonRange;
            }

            // URP light data is configured only when it is added here; data already present keeps
            // its own settings.
            UniversalAdditionalLightData urp = go.GetComponent<UniversalAdditionalLightData>();
            if (urp == null)
            {
                urp = go.AddComponent<UniversalAdditionalLightData>();
                urp.usePipelineSettings = true;
                urp.softShadowQuality = SoftShadowQuality.Low;
            }
        }

        /// <summary>
        /// Returns the first Transform whose name matches exactly; among duplicates, which one wins
        /// is not defined because the search is unsorted.
        /// </summary>
        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );
            foreach (Transform t in all)
            {
                if (t.name == name) return t.gameObject;
            }
            return null;
        }
    }
}
