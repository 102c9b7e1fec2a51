/*
 * Two Harmony patches connect the rule registry to the game. A postfix on DayNightManager.Start
 * runs the scene-wide and static rules once the scene's manager starts. A prefix on
 * SpawnGameObject.Go performs the spawn itself, so the new instance is mutated before it is handed
 * back to the game. Both patches stand aside while Plugin.IsShuttingDown is set or the asset
 * bundle has not loaded.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>
    /// Apply scene-wide rules once per scene load. DayNightManager.Start is a
    /// singleton component that lives in every in-game scene.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(DayNightManager), "Start")]
    static class MutationSceneHook
    {
        [HarmonyLib.HarmonyPostfix]
        static void Postfix()
        {
            if (Plugin.IsShuttingDown) return;
            if (!AssetBundleRegistry.IsLoaded) return;
            if (MutationsConsts.DebugMode) Plugin.Log.LogInfo("[Mutations] MutationSceneHook postfix running.");
            try
            {
                // Scene rules run before static ones. An exception from either is logged here
                // instead of escaping into the game's Start call.
                MutationRegistry.ApplyToScene();
                MutationRegistry.ApplyStatic();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[Mutations] ApplyToScene threw: {ex}");
            }
        }
    }

    /// <summary>
    /// Pre-instantiation hook on SpawnGameObject.Go — instantiates the prefab
    /// itself and runs the registry over the new hierarchy instead of the
    /// original method. Falls through if the game is shutting down or our
    /// bundle didn't load.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(SpawnGameObject), "Go")]
    static class MutationSpawnHook
    {
        [HarmonyLib.HarmonyPrefix]
        static bool Prefix(SpawnGameObject __instance)
        {
            if (Plugin.IsShuttingDown) return true;
            if (!AssetBundleRegistry.IsLoaded) return true;
            if (__instance == null || __instance.toSpawn == null) return true;

            // The copy is placed at the spawner's own position and rotation and is given no
            // parent.
            var replacement = UnityEngine.Object.Instantiate(
                __instance.toSpawn,
                __instance.transform.position,
                __instance.transform.rotation);
            MutationRegistry.ApplyToHierarchy(replacement);
            // Returning false skips the original Go, so the prefab is not spawned a second time.
            return false;
        }
    }
}
