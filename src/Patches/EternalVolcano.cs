/*
 * Freezes the day-night clock while the current biome key is "THE KILN": the Update prefix copies
 * global shader values into debug fields, pins timeOfDay, lets the master client resend the pinned
 * time about every five seconds, runs UpdateCycle itself and skips the original Update.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Update")]
    internal static class EternalVolcano
    {
        private const float LOCKED_TIME = 23.5f;

        [HarmonyPrefix]
        private static bool Prefix(DayNightManager __instance)
        {
            // Any other key returns true, so the original Update runs unchanged.
            if (BiomeMoonManager.GetCurrentBiomeKey() != "THE KILN")
            {
                return true;
            }

            __instance.HazeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.Haze));
            __instance.RimFresnelDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.RimFresnel));
            __instance.LavaAlphaDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.LavaAlpha));
            __instance.BandFogDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.BandFog));
            __instance.SunSizeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.SunSize));

            __instance.timeOfDay = LOCKED_TIME;

            if (PhotonNetwork.IsMasterClient)
            {
                // Counted only on the master client; the strict greater-than fires on the first
                // frame the accumulated time passes five seconds.
                __instance.syncTimer += Time.deltaTime;
                if (__instance.syncTimer > 5f)
                {
                    // If the reflected view is null, no RPC is sent, but the timer still resets.
                    PhotonView photonView = Traverse.Create(__instance).Field("photonView").GetValue<PhotonView>();
                    if (photonView != null)
                    {
                        photonView.RPC("RPCA_SyncTime", RpcTarget.All, new object[]
                        {
                            __instance.dayCount,
                            LOCKED_TIME
                        });
                    }
                    __instance.syncTimer = 0f;
                }
            }

            __instance.UpdateCycle();

            // False makes Harmony skip the original Update for this frame.
            return false;
        }
    }
}
