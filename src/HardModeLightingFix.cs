/*
 * Puts bundle DayNightProfiles in place of the game's own. After the map is built in a Level_
 * scene, segment profiles are rewritten, then the manager is set to the first segment's profile
 * and UpdateCycle runs once. Before each BlendProfiles call, the incoming profile is swapped. Both
 * patches do nothing when no bundle is loaded.
 */
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks
{
    [HarmonyPatch(typeof(MapHandler), "InitializeMap")]
    internal static class MapHandler_InitializeMap_Patch
    {
        /// <summary>
        /// Private fields of DayNightManager, looked up once by reflection.
        /// </summary>
        private static readonly System.Reflection.FieldInfo CurrentProfileField =
            AccessTools.Field(typeof(DayNightManager), "currentProfile");

        private static readonly System.Reflection.FieldInfo NewProfileField =
            AccessTools.Field(typeof(DayNightManager), "newProfile");

        /// <summary>
        /// Runs after the map has been initialized on a level scene:
        ///   1. Replaces the level segments' <c>dayNightProfile</c> references with their
        ///      bundle counterparts.
        ///   2. Sets <c>DayNightManager.currentProfile</c> and <c>newProfile</c> to the first
        ///      segment's profile and calls <see cref="DayNightManager.UpdateCycle"/> once,
        ///      so the lighting starts from that profile on level entry.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix()
        {
            if (Plugin.IsShuttingDown) return;
            if (!AssetBundleRegistry.IsLoaded) return;   // bundle missing → vanilla always

            UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            if (string.IsNullOrEmpty(scene.name) || !scene.name.StartsWith("Level_")) return;

            MapHandler handler = Zorro.Core.Singleton<MapHandler>.Instance;
            if (handler == null) return;

            // Step 1: repaint level-geometry profile references first so that step 2's
            // UpdateCycle uses the bundle profile, not vanilla.
            ProfileLoader.ApplyFromSceneHierarchy(handler);

            DayNightManager manager = DayNightManager.instance;
            if (manager == null) return;

            // Step 2: drive currentProfile/newProfile straight to the first segment's profile.
            if (handler.segments == null || handler.segments.Length == 0) return;
            // Read through the segment's getter, which ProfileLoader also patches, so this is the
            // swapped profile even if the field rewrite skipped this segment.
            DayNightProfile profile = handler.segments[0].dayNightProfile;
            if (profile == null) return;    // level had no profile

            // Both fields get the same profile before UpdateCycle runs, so that call works from
            // this profile alone.
            CurrentProfileField.SetValue(manager, profile);
            NewProfileField.SetValue(manager, profile);
            manager.UpdateCycle();

            if (ProfileLoaderConsts.DebugMode)
                Plugin.Log.LogInfo($"[BiomeProfileLoader] Forced initial profile to '{profile.name}'");
        }
    }

    [HarmonyPatch(typeof(DayNightManager), "BlendProfiles")]
    internal static class DayNightManager_BlendProfiles_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(ref DayNightProfile profile)
        {
            if (Plugin.IsShuttingDown) return;
            if (!AssetBundleRegistry.IsLoaded) return;     // bundle missing → pass through
            if (profile == null) return;

            // Returns the argument itself when no name matcher hits or the bundle lacks the asset,
            // so equality means there is nothing to replace.
            DayNightProfile replacement = ProfileLoader.SwapProfile(profile);
            if (replacement == profile) return;

            if (ProfileLoaderConsts.DebugMode)
                Plugin.Log.LogInfo($"[BiomeProfileLoader] [BlendProfiles] '{profile.name}' -> '{replacement.name}'");
            // Assigning through ref changes the argument that the original BlendProfiles receives.
            profile = replacement;
        }
    }
}
