/*
 * After DayNightManager.Start in scenes whose name contains "Level_", raises the "SpecialDay Peak"
 * zone's directional light to intensity 12 with soft shadows. It also sets the second global
 * shader value of the zone's SpecialDayZone to 0.2. The zone is found by its full path under the
 * volcano segment first and by name anywhere otherwise. A missing zone logs a warning, while a
 * missing light, a missing component or a too-short shader array skips that step without a
 * message.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class PeakFix
    {
        private const float LightIntensity = 12f;
        private const float RimFresnelValue = 0.2f;

        [HarmonyPostfix]
        private static void Postfix()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName)) return;

            if (!sceneName.Contains("Level_")) return;

            FixSpecialDayPeak();
        }

        private static void FixSpecialDayPeak()
        {
            GameObject go = GameObject.Find("Map/Biome_4/Caldera/Volcano/Volcano_Segment/Peak_Kiln Variant/SpecialDay Peak");
            if (go == null)
            {
                go = FindByName("SpecialDay Peak");
            }

            if (go == null)
            {
                Plugin.Log.LogWarning("[PeakFix] Could not find 'SpecialDay Peak'");
                return;
            }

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
                    dirLight.intensity = LightIntensity;
                    dirLight.shadows = LightShadows.Soft;
                }
            }

            SpecialDayZone sdz = go.GetComponent<SpecialDayZone>();
            if (sdz == null)
            {
                return;
            }

            // At least two entries are needed because index 1 is the one changed; a null or
            // shorter array leaves the zone untouched.
            if (sdz.globalShaderVals == null || sdz.globalShaderVals.Length < 2)
            {
                return;
            }

            // The entry is read, changed and stored back into the array, which keeps the change
            // whether ShaderVal is a struct or a class.
            ShaderVal rimEntry = sdz.globalShaderVals[1];

            rimEntry.value = RimFresnelValue;
            sdz.globalShaderVals[1] = rimEntry;
        }

        /// <summary>
        /// Returns the first exact name match across all Transforms, inactive ones included, or
        /// null when there is none.
        /// </summary>
        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );
            foreach (Transform t in all) if (t.name == name) return t.gameObject;
            return null;
        }
    }
}
