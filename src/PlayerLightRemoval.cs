/*
 * Switches off the faint light that the player character carries when the Remove Player Light
 * option is on. A postfix on Character.Start turns off every Light component in that character's
 * hierarchy, inactive ones included, and stands aside while the plugin shuts down.
 */
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks
{
    [HarmonyPatch(typeof(Character), "Start")]
    internal static class Character_Start_RemovePlayerLight_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Character __instance)
        {
            if (Plugin.IsShuttingDown) return;
            if (!Plugin.RemovePlayerLight.Value) return;

            // The true argument includes inactive children, so a light switched on later is off too.
            Light[] lights = __instance.GetComponentsInChildren<Light>(true);
            foreach (Light light in lights)
                light.enabled = false;

            if (PlayerLightRemovalConsts.DebugMode)
                Plugin.Log.LogInfo($"[PlayerLight] Disabled {lights.Length} light(s) on '{__instance.name}'.");
        }
    }
}
