/*
 * After each DayNightManager.Start, when Citadel light tweaks are enabled, scans every Transform
 * in the loaded scenes, inactive ones included. Each object named "Particle System" with
 * "Crucible" anywhere in its hierarchy path gets a strong orange soft-shadowed point light.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class Crucible_Patch
    {
        private const string TargetName = "Particle System";
        private const string ParentPathSubString = "Crucible";

        [HarmonyPostfix]
        private static void Postfix()
        {
            if (Plugin.CitadelLightTweaks.Value)
            {
                Transform[] allTransforms = UnityEngine.Object.FindObjectsByType<Transform>(
                    FindObjectsInactive.Include,
                    FindObjectsSortMode.None
                );

                foreach (Transform t in allTransforms)
                {
                    // The path test is a case-sensitive substring match, so any ancestor whose
                    // name contains "Crucible" qualifies.
                    if (t.name == TargetName &&
                        GetHierarchyPath(t).Contains(ParentPathSubString))
                    {
                        SetupCrucible(t.gameObject);
                    }
                }
            }
        }

        private static void SetupCrucible(GameObject go)
        {
            // Returns early when a Light already exists, so a later Start call adds no second
            // light.
            if (go.GetComponent<Light>() != null) return;
            Light light = go.AddComponent<Light>();
            go.AddComponent<UniversalAdditionalLightData>();

            light.type = LightType.Point;
            light.intensity = 5f;
            light.range = 300f;
            light.color = new Color(1f, 0.58f, 0f, 1f); // FF9500
            light.shadows = LightShadows.Soft;
            light.enabled = true;
        }

        /// <summary>
        /// Builds the path from the root down, e.g. "Map/Crucible/Particle System" for an object
        /// two levels below the root.
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }
}
