/*
 * Two postfixes run when the day-night manager starts. The first turns off shadow casting on the
 * Plane mesh under every object named SleepyFog. In level scenes, the second clones a cloud ring
 * particle object from the volcano kiln, parents the clone under the volcano model, and then
 * resets its transform, particle settings and material. Lookups try an exact hierarchy path first,
 * then fall back to scanning every transform, inactive ones included, and take the first name
 * match. Each patch checks existing state before changing it, so running Start again adds nothing
 * twice.
 */
using BepInEx;
using HarmonyLib;
using TechnicalTweaks;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Photon.Pun;
using System.Linq;
using UnityEngine.SceneManagement;

#nullable enable

#region Sleepy Shadow

namespace TechnicalTweaks.Patches
{
/// <summary>
/// Sleepy Fog Shadow
/// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class SleepyFog_Plane_ShadowPatch
    {
        private const string TargetParentName = "SleepyFog";
        private const string TargetChildName    = "Plane";

        [HarmonyPostfix]
        private static void Postfix()
        {
            // Inactive objects are included, so fog that is disabled at this point is also
            // affected.
            Transform[] allTransforms = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (Transform t in allTransforms)
            {
                if (t.name != TargetParentName)
                {
                    continue;
                }

                // A plain name passed to Transform.Find only matches a direct child, so a Plane
                // nested deeper is not touched.
                Transform child = t.Find(TargetChildName);
                if (child == null)
                {
                    continue;
                }

                MeshRenderer renderer = child.GetComponent<MeshRenderer>();
                if (renderer == null)
                {
                    continue;
                }

                if (renderer.shadowCastingMode != ShadowCastingMode.Off)
                {
                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                }
            }
        }
    }

#endregion

#region Volcano Vapor

    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class CloudRingOnVolcanoModel
    {
        private const string PEAK_KILN_PARENT_PATH = "Map/Biome_4/Caldera/Volcano/Volcano_Segment/Peak_Kiln Variant";
        private const string SOURCE_RING_NAME = "Cloud Ring (1)";
        private const string NEW_RING_NAME = "Cloud Ring (3)";
        private const string VOLCANO_MODEL_PATH = "Map/Biome_4/Caldera/VolcanoModel";

        [HarmonyPostfix]
        private static void Postfix()
        {
            // The postfix only continues in scenes whose name contains "Level_"; empty names and
            // other scenes return early.
            string? sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName)) return;
            if (!sceneName.Contains("Level_")) return;

            RestoreCloudRingOnVolcanoModel();
        }

        public static void RestoreCloudRingOnVolcanoModel()
        {
            GameObject? source = FindCloudRing();
            if (source == null)
            {
                Plugin.Log.LogWarning("[CloudRing3] Source 'Cloud Ring (1)' not found");
                return;
            }

            // GameObject.Find with a path only returns active objects, so the name scan, which
            // includes inactive ones, serves as the fallback.
            GameObject? dest = GameObject.Find(VOLCANO_MODEL_PATH);
            if (dest == null)
                dest = FindByName("VolcanoModel");

            if (dest == null)
            {
                Plugin.Log.LogWarning("[CloudRing3] 'VolcanoModel' destination not found");
                return;
            }

            // An existing child with the new name means the ring was already placed, which
            // prevents duplicates.
            if (dest.transform.Find(NEW_RING_NAME) != null)
            {
                Plugin.Log.LogInfo("[CloudRing3] 'Cloud Ring (3)' already present — skipping");
                return;
            }

            // The clone is created without a parent, so it is renamed and then parented with
            // worldPositionStays false. That way the local values set below are relative to the
            // volcano model.
            GameObject copy = UnityEngine.Object.Instantiate(source);
            copy.name = NEW_RING_NAME;
            copy.transform.SetParent(dest.transform, false);

            // In the model's space this places the ring 7 units up and 1 back, rotates it 90°
            // about X, and scales it by 2.2 on every axis.
            copy.transform.localPosition = new Vector3(0f, 7f, -1f);
            copy.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            copy.transform.localScale = new Vector3(2.2f, 2.2f, 2.2f);

            // Tune particle system to a visible "donut cloud" appearance
            ParticleSystem? ps = copy.GetComponent<ParticleSystem>();
            ParticleSystemRenderer? psr = copy.GetComponent<ParticleSystemRenderer>();

            if (ps != null)
            {
                // These module structs refer back to the live particle system, so setting their
                // properties changes it directly.
                ParticleSystem.MainModule main = ps.main;
                ParticleSystem.ShapeModule shape = ps.shape;

                main.startSize = 45f;
                main.maxParticles = 100;
                shape.donutRadius = 12f;
                // Each particle lives a random 8 to 12 seconds. Prewarm starts the system as if
                // one full loop had already run, so the ring appears populated at once.
                main.startLifetime = new ParticleSystem.MinMaxCurve(8f, 12f);
                main.prewarm = true;
                main.loop = true;

                // Swap material to VolumeParticles if it can be found
                if (psr != null)
                {
                    Material? thick = FindMaterial("VolumeParticles");
                    if (thick != null)
                    {
                        psr.sharedMaterial = thick;
                        Plugin.Log.LogInfo($"[CloudRing3] Renderer material → {thick.name}");
                    }
                    else
                    {
                        Plugin.Log.LogWarning("[CloudRing3] 'VolumeParticlesThick' not found — keeping original");
                    }

                    // This raises the screen-relative size cap to at least 1 so the 45-unit
                    // particles are not shrunk when they fill the view.
                    if (psr.maxParticleSize < 1f)
                        psr.maxParticleSize = 1f;
                }
            }



            // The source may have been found inactive, and the clone copies that state, so it is
            // activated explicitly.
            copy.SetActive(true);

            if (ps != null)
            {
                // Clearing children as well and then playing restarts emission under the new
                // settings.
                ps.Clear(true);
                if (!ps.isPlaying) ps.Play();

                ParticleSystem.MainModule mainDbg = ps.main;
                Plugin.Log.LogInfo($"[CloudRing3] Spawned 'Cloud Ring (3)' | " +
                    $"localPos={copy.transform.localPosition} " +
                    $"worldPos={copy.transform.position} " +
                    $"startSize={mainDbg.startSize.constant} " +
                    $"donutRadius={ps.shape.donutRadius} " +
                    $"lifetime={mainDbg.startLifetime.constantMin}..{mainDbg.startLifetime.constantMax} " +
                    $"prewarm={mainDbg.prewarm}");
            }
        }

        /// <summary>
        /// The fallback returns the first name match in the unsorted scan order, which may be any
        /// ring with that name.
        /// </summary>
        private static GameObject? FindCloudRing()
        {
            GameObject? kilnParent = GameObject.Find(PEAK_KILN_PARENT_PATH);
            if (kilnParent != null)
            {
                Transform? found = kilnParent.transform.Find(SOURCE_RING_NAME);
                if (found != null) return found.gameObject;
            }

            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Transform t in all)
            {
                if (t.name == SOURCE_RING_NAME) return t.gameObject;
            }
            return null;
        }

        private static GameObject? FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Transform t in all)
            {
                if (t.name == name) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also covers loaded assets that are not in the scene, and
        /// the first exact name match wins.
        /// </summary>
        private static Material? FindMaterial(string name)
        {
            Material[] all = Resources.FindObjectsOfTypeAll<Material>();
            foreach (Material m in all)
            {
                if (m != null && m.name == name) return m;
            }
            return null;
        }
    }
#endregion
}
