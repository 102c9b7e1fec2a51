using System;
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Mirror the caldera "Lava Bubbles" particles, but pinned at a caldera
    //  plane's center so the bubbles stay FIXED in place instead of following
    //  the player.
    // =========================================================================
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class LavaBubblesOnPlane
    {
        // Source: the caldera lava-bubble particle system.
        private const string LAVA_BUBBLES_PATH =
            "Map/Biome_4/Caldera/Volcano/Caldera_Segment/Lava Bubbles";
        private const string BUBBLES_CHILD_NAME = "Bubbles";

        // Destination: the caldera "Plane" (the floating lava plane).
        private const string PLANE_PATH =
            "Map/Biome_4/Caldera/Volcano/Volcano_Segment/Mechanics/RisingLava/Lava/Plane";

        // Name used to avoid duplicating the clone across scene reloads.
        private const string CLONE_NAME = "TT_LavaBubblesOnPlane";

        [HarmonyPostfix]
        private static void Postfix()
        {
            // ---- find the source bubbles ------------------------------------
            GameObject src = GameObject.Find(LAVA_BUBBLES_PATH);
            if (src == null) src = FindByName("Lava Bubbles");
            if (src == null)
            {
                Plugin.Log.LogWarning(
                    "[LavaBubblesOnPlane] Source 'Lava Bubbles' not found");
                return;
            }

            Transform srcBubbles = src.transform.Find(BUBBLES_CHILD_NAME);
            if (srcBubbles == null)
            {
                Plugin.Log.LogWarning(
                    "[LavaBubblesOnPlane] Source 'Bubbles' child not found");
                return;
            }

            // ---- find the destination "Plane" -------------------------------
            GameObject plane = GameObject.Find(PLANE_PATH);
            if (plane == null)
                plane = FindByParentChain("Plane", new[] { "RisingLava", "Lava" });
            if (plane == null)
            {
                Plugin.Log.LogWarning(
                    "[LavaBubblesOnPlane] Destination 'Plane' not found");
                return;
            }

            // skip if we already created a clone (e.g. scene reload)
            if (plane.transform.Find(CLONE_NAME) != null)
            {
                Plugin.Log.LogInfo(
                    "[LavaBubblesOnPlane] Clone already present on Plane — skipping");
                return;
            }

            // ---- clone and attach -------------------------------------------
            GameObject clone = UnityEngine.Object.Instantiate(srcBubbles.gameObject);
            clone.name = CLONE_NAME;

            // Attach under the Plane, centered: local position zero, no rotation.
            clone.transform.SetParent(plane.transform, false);
            clone.transform.localPosition = new Vector3(0f, 0f, 0f);
            clone.transform.localRotation = Quaternion.identity;
            clone.transform.localScale = new Vector3(1f, 1f, 1f);
            clone.SetActive(true);

            // Tune the clone's particle system.
            ParticleSystem ps = clone.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.playbackSpeed = 1.6f;
                var main = ps.main;
                main.maxParticles = 60;

                var shape = ps.shape;
                shape.scale = new Vector3(66f, 0.5f, 66f);

                Plugin.Log.LogInfo(
                    $"[LavaBubblesOnPlane] Attached clone to {GetPath(plane.transform)} " +
                    $"at world pos {clone.transform.position}");
            }
            else
            {
                Plugin.Log.LogWarning(
                    "[LavaBubblesOnPlane] Clone has no ParticleSystem");
            }
        }

        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Transform t in all)
                if (t.name == name) return t.gameObject;
            return null;
        }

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
