using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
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
            var scene = SceneManager.GetActiveScene();
            var name = scene.name;

            if (string.IsNullOrEmpty(name))
                return;

            if (!name.Contains("Level_"))
                return;

            FixFinalCutscenePeak();
        }

        private static void FixFinalCutscenePeak()
        {
            var obj = GameObject.Find("SpecialDay Peak FinalCutscene");
            if (obj == null)
                obj = FindByName("SpecialDay Peak FinalCutscene");

            if (obj == null)
            {
                Plugin.Log.LogWarning("[FinalSceneFix] Could not find 'SpecialDay Peak FinalCutscene'");
                return;
            }

            Transform dirLightTransform = obj.transform.Find("Directional Light");
            if (dirLightTransform == null)
            {
                foreach (var t in obj.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Directional Light")
                    {
                        dirLightTransform = t;
                        break;
                    }
                }
            }

            if (dirLightTransform != null)
            {
                var light = dirLightTransform.GetComponent<Light>();
                if (light != null)
                {
                    light.shadows = LightShadows.Soft;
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

            var specialDayZone = obj.GetComponent<SpecialDayZone>();
            if (specialDayZone == null)
            {
                Plugin.Log.LogWarning("[FinalSceneFix] 'SpecialDay Peak FinalCutscene' has no SpecialDayZone component");
                return;
            }

            specialDayZone.specialSunColor = FinalSunColor;
            specialDayZone.nightLightIntensity = NightIntensity;
            specialDayZone.daylLightIntensity = DayIntensity;
        }

        private static GameObject FindByName(string name)
        {
            var allTransforms = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var t in allTransforms)
            {
                if (t.name == name)
                    return t.gameObject;
            }
            return null;
        }
    }
}
