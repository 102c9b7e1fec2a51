/*
 * Retunes the final cutscene's special day zone after DayNightManager.Start in any scene whose
 * name contains "Level_". It finds "SpecialDay Peak FinalCutscene", turns on soft shadows for its
 * "Directional Light", then sets the zone's special sun colour and both its night and day light
 * intensities to 3. Each missing object or component is logged as a warning. A missing directional
 * light only skips the shadow step, while a missing SpecialDayZone ends the method.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class FinalSceneFix
    {
        private static readonly Color FinalSunColor = new Color(0.6695f, 0.4248f, 0.7717f, 1f);
        private const float NightIntensity = 3f;
        private const float DayIntensity = 3f;

        [HarmonyPostfix]
        private static void Postfix()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName)) return;

            // This is a substring test, so "Level_" may appear anywhere in the name, unlike the
            // lava bubble patch, which requires it at the start.
            if (!sceneName.Contains("Level_")) return;

            FixFinalCutscenePeak();
        }

        private static void FixFinalCutscenePeak()
        {
            // GameObject.Find sees only active objects; the name search also covers inactive ones.
            GameObject go = GameObject.Find("SpecialDay Peak FinalCutscene");
            if (go == null) go = FindByName("SpecialDay Peak FinalCutscene");

            if (go == null)
            {
                Plugin.Log.LogWarning("[FinalSceneFix] Could not find 'SpecialDay Peak FinalCutscene'");
                return;
            }

            // Enable soft shadows on child "Directional Light".
            Transform dirLightTransform = go.transform.Find("Directional Light");

            // Transform.Find looks at direct children only; the fallback walks every descendant,
            // inactive ones included.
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
                else
                {
                    Plugin.Log.LogWarning("[FinalSceneFix] 'Directional Light' has no Light component");
                }
            }
            else
            {
                Plugin.Log.LogWarning("[FinalSceneFix] Could not find 'Directional Light' child");
            }

            // Set SDZ color and intensities directly.
            SpecialDayZone sdz = go.GetComponent<SpecialDayZone>();
            if (sdz == null)
            {
                Plugin.Log.LogWarning("[FinalSceneFix] 'SpecialDay Peak FinalCutscene' has no SpecialDayZone component");
                return;
            }

            sdz.specialSunColor = FinalSunColor;
            sdz.nightLightIntensity = NightIntensity;
            sdz.daylLightIntensity = DayIntensity;
        }

        /// <summary>
        /// Returns the first exact name match among all Transforms, or null when there is none.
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
