/*
 * A postfix on DayNightManager.Start finds the caldera Lava Bubbles object, activates it and
 * enables its PlayerTrackParticles. It then activates the Bubbles child and sets that
 * ParticleSystem's simulation speed and particle cap. A missing object or component ends the
 * method silently, leaving earlier changes in place.
 */
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Caldera "Lava Bubbles" particles (PlayerTrackParticles, path:
    //  .../Caldera_Segment/Lava Bubbles, child: Bubbles).
    //
    //  Runs on DayNightManager.Start and re-activates the parent object,
    //  re-enables its PlayerTrackParticles, re-activates the "Bubbles" child
    //  and tunes its ParticleSystem.
    // =========================================================================
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class LavaBubblesSceneSetup
    {
        private const string BUBBLES_CHILD_NAME = "Bubbles";
        private const float BUBBLES_PLAYBACK_SPEED = 1.5f;
        private const int   BUBBLES_MAX_PARTICLES  = 60;

        [HarmonyPostfix]
        private static void Postfix()
        {
            var src = GameObject.Find(
                "Map/Biome_4/Caldera/Volcano/Caldera_Segment/Lava Bubbles");
            // The path lookup misses inactive objects, so the fallback scans every Transform,
            // inactive ones included, and takes the first exact name match.
            if (src == null) src = FindByName("Lava Bubbles");
            if (src == null)
            {
                return;
            }

            if (!src.activeSelf) src.SetActive(true);

            var srcTrack = src.GetComponent<PlayerTrackParticles>();
            if (srcTrack != null && !srcTrack.enabled)
            {
                srcTrack.enabled = true;
            }

            // Transform.Find looks only at direct children with this name.
            var srcBubbles = src.transform.Find(BUBBLES_CHILD_NAME);
            if (srcBubbles == null)
            {
                return;
            }

            if (!srcBubbles.gameObject.activeSelf)
            {
                srcBubbles.gameObject.SetActive(true);
            }

            var ps = srcBubbles.GetComponent<ParticleSystem>();
            if (ps == null)
            {
                return;
            }
            // ps.main is a struct, but its setters write straight through to the particle system,
            // so it needs no reassignment.
            var mainModule = ps.main;
            mainModule.simulationSpeed = BUBBLES_PLAYBACK_SPEED;
            mainModule.maxParticles    = BUBBLES_MAX_PARTICLES;
        }

        private static GameObject FindByName(string name)
        {
            Transform[] all =
                GameObject.FindObjectsByType<Transform>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var t in all)
                if (t.name == name) return t.gameObject;
            return null;
        }
    }
}
