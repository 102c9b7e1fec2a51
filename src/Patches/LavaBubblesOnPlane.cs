/*
 * Copies the caldera's "Bubbles" particle effect onto the rising lava plane after
 * DayNightManager.Start, only in scenes whose name starts with "Level_". Source and destination
 * are each found first by full path and then by a search of all Transforms, inactive ones
 * included. Any missing piece logs a warning and stops the method. The clone is named CLONE_NAME
 * so a later Start finds it and adds no second copy; its particle system then gets a wider
 * emission shape and faster simulation to cover the plane.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class LavaBubblesOnPlane
    {
        private const string LAVA_BUBBLES_PATH =
            "Map/Biome_4/Caldera/Volcano/Caldera_Segment/Lava Bubbles";
        private const string BUBBLES_CHILD_NAME = "Bubbles";

        private const string PLANE_PATH =
            "Map/Biome_4/Caldera/Volcano/Volcano_Segment/Mechanics/RisingLava/Lava/Plane";

        private const string CLONE_NAME = "TT_LavaBubblesOnPlane";

        [HarmonyPostfix]
        private static void Postfix()
        {
            Scene scene = SceneManager.GetActiveScene();
            if (string.IsNullOrEmpty(scene.name) || !scene.name.StartsWith("Level_"))
                return;

            // GameObject.Find by path returns only active objects, so the name search is the
            // fallback for an inactive or moved source.
            GameObject lavaBubbles = GameObject.Find(LAVA_BUBBLES_PATH);
            if (lavaBubbles == null)
            {
                lavaBubbles = FindByName("Lava Bubbles");
            }
            if (lavaBubbles == null)
            {
                Plugin.Log.LogWarning("[LavaBubblesOnPlane] Source 'Lava Bubbles' not found");
                return;
            }

            Transform bubblesChild = lavaBubbles.transform.Find(BUBBLES_CHILD_NAME);
            if (bubblesChild == null)
            {
                Plugin.Log.LogWarning("[LavaBubblesOnPlane] Source 'Bubbles' child not found");
                return;
            }

            GameObject plane = GameObject.Find(PLANE_PATH);
            if (plane == null)
            {
                // The fallback accepts any "Plane" that has both "RisingLava" and "Lava" among its
                // ancestors.
                plane = FindByParentChain("Plane", new[] { "RisingLava", "Lava" });
            }
            if (plane == null)
            {
                Plugin.Log.LogWarning("[LavaBubblesOnPlane] Destination 'Plane' not found");
                return;
            }

            if (plane.transform.Find(CLONE_NAME) != null)
            {
                Plugin.Log.LogInfo("[LavaBubblesOnPlane] Clone already present on Plane — skipping");
                return;
            }

            // Instantiate creates the copy at the root. SetParent with worldPositionStays false
            // then lets the local values set next take effect, so the clone sits at the plane's
            // origin with identity rotation and unit scale.
            GameObject clone = UnityEngine.Object.Instantiate(bubblesChild.gameObject);
            clone.name = CLONE_NAME;

            clone.transform.SetParent(plane.transform, false);
            clone.transform.localPosition = new Vector3(0f, 0f, 0f);
            clone.transform.localRotation = Quaternion.identity;
            clone.transform.localScale = new Vector3(1f, 1f, 1f);

            // Activated explicitly because the copy inherits the active state of the source child.
            clone.SetActive(true);

            ParticleSystem ps = clone.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                var main = ps.main;
                // Caps live particles at 60 and runs the simulation at 1.6 times normal speed; the
                // emission shape is spread to 66 × 0.5 × 66.
                main.maxParticles = 60;
                main.simulationSpeed = 1.6f;

                var shape = ps.shape;
                shape.scale = new Vector3(66, 0.5f, 66f);
                Plugin.Log.LogInfo(
                    $"[LavaBubblesOnPlane] Attached clone to {GetPath(plane.transform)} " +
                    $"at world pos {clone.transform.position}");
            }
            else
            {
                Plugin.Log.LogWarning("[LavaBubblesOnPlane] Clone has no ParticleSystem");
            }
        }

        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );
            foreach (Transform t in all) if (t.name == name) return t.gameObject;
            return null;
        }

        /// <summary>
        /// Each required name must appear somewhere above the match, in any order and not
        /// necessarily adjacent. The first Transform that passes is returned, and with
        /// FindObjectsSortMode.None the search order is not defined.
        /// </summary>
        private static GameObject FindByParentChain(string name, string[] requiredAncestorNames)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );

            foreach (Transform t in all)
            {
                if (t.name != name) continue;

                // verify parents contain the required ancestor names
                bool chainOk = true;
                foreach (string ancestorName in requiredAncestorNames)
                {
                    bool found = false;
                    for (Transform p = t.parent; p != null; p = p.parent)
                    {
                        if (p.name == ancestorName) { found = true; break; }
                    }
                    if (!found) { chainOk = false; break; }
                }

                if (chainOk) return t.gameObject;
            }
            return null;
        }

        private static string GetPath(Transform t)
        {
            string path = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }
    }
}
