using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    // =========================================================================
    //  Keep the caldera "Lava Bubbles" just above the River's surface.
    //
    //  A Y-only tracker reads the River's Y position and overrides just the
    //  bubbles' Y -- X and Z still come from PlayerTrackParticles.
    // =========================================================================
    [HarmonyPatch(typeof(PlayerTrackParticles), "Start")]
    internal static class LavaBubblesYTrackPatch
    {
        private const string LAVA_BUBBLES_OBJ_NAME = "Lava Bubbles";
        private const string RIVER_OBJ_NAME = "River";
        private const float BUBBLE_Y_OFFSET = 13f;
        private static Transform _riverTransform;

        [HarmonyPostfix]
        private static void Postfix(PlayerTrackParticles __instance)
        {
            if (__instance.gameObject.name != LAVA_BUBBLES_OBJ_NAME) return;

            _riverTransform = FindRiver(__instance.transform);
            if (_riverTransform == null) {
                return;
            }

            // Guard against duplicates across scene reloads, same as the
            // LavaBubblesOnPlane clone does with CLONE_NAME.
            if (__instance.gameObject.GetComponent<LavaBubblesYTracker>() != null) {
                return;
            }

            LavaBubblesYTracker tracker =
                __instance.gameObject.AddComponent<LavaBubblesYTracker>();
            tracker.Init(_riverTransform, BUBBLE_Y_OFFSET);
            Plugin.Log.LogInfo(
                $"[LavaBubbles] Y-tracking attached to '{LAVA_BUBBLES_OBJ_NAME}'");
        }

        // Walk up from the bubbles to Caldera_Segment, then look for the River
        // among its children.
        private static Transform FindRiver(Transform bubbles)
        {
            Transform t = bubbles;
            while (t != null && t.name != "Caldera_Segment")
                t = t.parent;
            if (t == null) return null;

            Transform river = t.Find(RIVER_OBJ_NAME);
            if (river != null) return river;

            // exact name missed -- fall back to any child whose name
            // starts with "River"
            foreach (Transform child in t)
            {
                if (child.name.StartsWith(RIVER_OBJ_NAME))
                    return child;
            }
            return null;
        }
    }

    // Small helper that runs in LateUpdate, after the frame's Update pass,
    // and overrides only the Y of its object.
    internal class LavaBubblesYTracker : MonoBehaviour
    {
        private Transform _source;
        private float _offset;

        public void Init(Transform source, float offset)
        {
            _source = source;
            _offset = offset;
        }

        private void LateUpdate()
        {
            if (_source == null)
                return;

            var pos = transform.position;
            float targetY = _source.position.y + _offset;
            if (pos.y != targetY)
            {
                pos.y = targetY;
                transform.position = pos;
            }
        }
    }
}
