/*
 * In scenes whose name contains "Level_", and when the KilnLightTweaks setting is on, a postfix on
 * DayNightManager.Start adds a point light with URP light data to the rising lava plane. It then
 * reparents the volcano smoke object under Volcano_Segment. Each object is looked up by full path
 * first, then by a scene-wide scan that includes inactive objects. The two steps fail
 * independently: a missing object logs a warning and ends only its own step. The light is added
 * only while the plane has no Light, so a repeated Start does not stack lights.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Light the caldera lava — and move the volcano smoke next to that light.
    //
    //  Path: Mechanics/RisingLava/Lava/Plane
    //
    //  Runs on DayNightManager.Start.
    // =========================================================================
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class KilnFix
    {
        private static readonly Color LightColor =
            new Color(1.0f, 0.4906f, 0.0800f, 1.0f);
        /// <summary>
        /// These values apply only when the light is created. A Light already on the plane keeps
        /// its own settings.
        /// </summary>
        private const float LightIntensity = 12f;
        private const float LightRange = 60f;

        [HarmonyPostfix]
        private static void Postfix()
        {
            // Only run in actual level scenes, not the main menu / loading etc.
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName)) return;
            // The scene name is checked before the setting. An empty name, or one without
            // "Level_", ends the postfix.
            if (!sceneName.Contains("Level_")) return;
            if (!Plugin.KilnLightTweaks.Value) return;
            AttachLavaLight();     // light first
            MoveVolcanoSmoke();    // then move the smoke next to it
        }

        private static void AttachLavaLight()
        {
            // GameObject.Find only returns active objects, so two path variants are tried before
            // the scan over every Transform.
            GameObject plane = GameObject.Find(
                "Mechanics/RisingLava/Lava/Plane");

            if (plane == null)
                plane = GameObject.Find("Map/Mechanics/RisingLava/Lava/Plane");

            if (plane == null)
                // path doesn't match — search by name + parent chain
                plane = FindByParentChain("Plane", new[] { "RisingLava", "Lava" });

            if (plane == null)
            {
                Plugin.Log.LogWarning("[KilnLavaLight] Could not find Mechanics/RisingLava/Lava/Plane");
                return;
            }

            // This check stops a repeated Start from adding a second light. The URP data is added
            // only in this same branch.
            if (plane.GetComponent<Light>() == null)
            {
                Light l = plane.AddComponent<Light>();
                l.type = LightType.Point;
                l.intensity = LightIntensity;
                l.range = LightRange;
                l.shadows = LightShadows.Soft;
                l.color = LightColor;

                // ---- URP per-light data -------------------------------------
                UniversalAdditionalLightData urpLight =
                    plane.AddComponent<UniversalAdditionalLightData>();
                urpLight.usePipelineSettings = true;   // pipeline drives shadow quality
                urpLight.softShadowQuality = SoftShadowQuality.Low;     // 0 = Low

                Plugin.Log.LogInfo(
                    $"[KilnLavaLight] Attached lava light to {GetPath(plane.transform)}");
            }
        }

        // ---------------------------------------------------------------------
        //  Move the volcano smoke under the Volcano_Segment, next to the lava
        //  light.
        // ---------------------------------------------------------------------
        private static void MoveVolcanoSmoke()
        {
            // Find the smoke object.
            GameObject smoke = GameObject.Find(
                "Map/Biome_4/Caldera/Volcano/Caldera_Segment/volcano Smoke");

            if (smoke == null)
            {
                // The fallback scan takes the first Transform named exactly "volcano smoke",
                // inactive ones included. With FindObjectsSortMode.None, which of several matches
                // wins is not defined.
                Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (Transform t in all)
                    if (t.name == "volcano smoke") { smoke = t.gameObject; break; }
            }

            if (smoke == null)
            {
                Plugin.Log.LogWarning("[KilnLavaLight] Could not find 'volcano smoke'");
                return;
            }

            // ---- find the destination segment -------------------------------
            GameObject dest = GameObject.Find(
                "Map/Biome_4/Caldera/Volcano/Volcano_Segment");

            if (dest == null)
            {
                // Same fallback for the destination: the first Transform named exactly
                // "Volcano_Segment", inactive ones included.
                Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (Transform t in all)
                    if (t.name == "Volcano_Segment") { dest = t.gameObject; break; }
            }

            if (dest == null)
            {
                Plugin.Log.LogWarning("[KilnLavaLight] Could not find 'Volcano_Segment' destination");
                return;
            }

            // Reparent, preserving its world position so the visual doesn't jump.
            smoke.transform.SetParent(dest.transform, true);
            Plugin.Log.LogInfo(
                $"[KilnLavaLight] Moved 'volcano smoke' to {GetPath(dest.transform)}");
        }

        /// <summary>
        /// Returns the first Transform with this name whose ancestors include every listed name, at
        /// any depth and in any order. For example, Plane under Lava under RisingLava passes, while
        /// a Plane with only a Lava parent fails. An empty list accepts the first name match.
        /// </summary>
        private static GameObject FindByParentChain(
            string name, string[] requiredAncestorNames)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (Transform t in all)
            {
                if (t.name != name) continue;

                bool ok = true;
                foreach (string ancestorName in requiredAncestorNames)
                {
                    bool found = false;
                    Transform p = t.parent;
                    while (p != null)
                    {
                        if (p.name == ancestorName) { found = true; break; }
                        p = p.parent;
                    }
                    if (!found) { ok = false; break; }
                }

                if (ok) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Builds a slash-separated path from the root down, such as
        /// "Map/Mechanics/RisingLava/Lava/Plane". It is used only in log messages.
        /// </summary>
        private static string GetPath(Transform t)
        {
            string p = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                p = t.name + "/" + p;
            }
            return p;
        }
    }
}
