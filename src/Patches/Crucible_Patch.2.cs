using System;
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Adds an orange point light to each "Particle System" under the Crucible.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class Crucible_Patch
    {
        // Particle System under Crucible. Matched by full transform path because several props share the "Particle System" name.
        private const string TargetName = "Particle System";
        private const string ParentPathSubString = "Crucible";

        [HarmonyPostfix]
        private static void Postfix()
        {
            if (!Plugin.CitadelTweak.Value)
            {
                return;
            }
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (Transform t in all)
            {
                if (t.name == TargetName && GetHierarchyPath(t).Contains(ParentPathSubString))
                {
                    SetupCrucible(t.gameObject);
                }
            }
        }

        private static void SetupCrucible(GameObject go)
        {
            // Skip objects that already carry a light so we don't double-attach.
            if (go.GetComponent<Light>() != null)
            {
                return;
            }

            Light light = go.AddComponent<Light>();
            go.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();

            light.type = LightType.Point;
            light.intensity = 5f;
            light.range = 300f;
            light.color = new Color(1f, 0.58f, 0f, 1f); // #FF9400
            light.shadows = LightShadows.Soft;
            light.enabled = true;
        }

        /// <summary>
        /// Returns the full transform path from the scene root down to
        /// <paramref name="transform"/> (e.g. <c>Root/Group/Crucible/Fire/Particle System</c>).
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
