using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Photon.Pun;
using System.Reflection;
using System.Linq;
using UnityEngine.SceneManagement;
using Zorro.Core;

#nullable enable

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Update the current biome after a segment is completed.
    /// </summary>
    [HarmonyPatch(typeof(MountainProgressHandler), "SetSegmentComplete")]
    internal static class MountainProgressHandler_SetSegmentComplete_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            BiomeMoonManager.UpdateCurrentBiome();
        }
    }

    /// <summary>
    /// Update the current biome after progress jump teleports to a different segment.
    /// </summary>
    [HarmonyPatch(typeof(MountainProgressHandler), "JumpToSegment")]
    internal static class MountainProgressHandler_JumpToSegment_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            BiomeMoonManager.UpdateCurrentBiome();
        }
    }
}
