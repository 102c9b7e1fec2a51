/*
 * Harmony patches on the day-night manager and special-day zones that freeze the clock in chosen
 * biomes and rework temple lighting, fog and zone geometry. Two Update prefixes, one keyed on the
 * Peak biome type and one on the biome key "THE CITADEL", pin timeOfDay, let the master client
 * rebroadcast the pinned time about every five seconds, then call UpdateCycle themselves and skip
 * the original Update. A Start postfix finds temple objects by scene path in level scenes, adds
 * and adjusts lights, moves and resizes special-day zones, and can also reposition two staircases.
 * Other patches publish the special sun color as a global shader value after each UpdateCycle,
 * strip height-fog entries from the peak zone when it is enabled, and append a deep fog color to
 * profiles before they are blended.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Update")]
    internal static class EternalPeak
    {
        /// <summary>
        /// Written into timeOfDay every frame and also sent as the time in the sync RPC, so clients
        /// receive the same pinned value the master uses.
        /// </summary>
        private const float LOCKED_TIME = 23.5f;

        [HarmonyPrefix]
        private static bool Prefix(DayNightManager __instance)
        {
            // Any other biome returns true, so the original Update runs unchanged.
            if (BiomeMoonManager.GetCurrentBiome() != Biome.BiomeType.Peak)
            {
                return true;
            }

            // Copies the current global shader values into the manager's debug fields each frame
            // while the original Update is being skipped.
            __instance.HazeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.Haze));
            __instance.RimFresnelDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.RimFresnel));
            __instance.LavaAlphaDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.LavaAlpha));
            __instance.BandFogDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.BandFog));
            __instance.SunSizeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.SunSize));

            // Set before UpdateCycle so the cycle is evaluated at the fixed time on every frame.
            __instance.timeOfDay = LOCKED_TIME;

            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client counts time and broadcasts; at 60 fps deltaTime is about
                // 0.0167, so the strict greater-than is first met after about 301 frames, and
                // resetting to zero drops the overshoot.
                __instance.syncTimer += Time.deltaTime;
                if (__instance.syncTimer > 5f)
                {
                    // The view is read from a non-public field by name; if the lookup gives null
                    // the RPC is skipped, but the timer still resets, so the next attempt comes
                    // about five seconds later.
                    PhotonView photonView = Traverse.Create(__instance).Field("photonView").GetValue<PhotonView>();
                    if (photonView != null)
                    {
                        // Targets all clients, the master included, with the current day count and
                        // the locked time.
                        photonView.RPC("RPCA_SyncTime", RpcTarget.All, new object[]
                        {
                            __instance.dayCount,
                            LOCKED_TIME
                        });
                    }
                    __instance.syncTimer = 0f;
                }
            }

            // Drives the cycle manually in place of the skipped Update; the UpdateCycle postfix in
            // this file runs on this call too.
            __instance.UpdateCycle();

            // Returning false tells Harmony to skip the original Update for this frame.
            return false;
        }
    }

    // Runs when the DayNightManager starts and adjusts the temple objects in the level
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class EternalTemple_Start
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            // Only scenes whose names contain "Level_" are touched; other scenes return before any
            // lookup.
            var scene = SceneManager.GetActiveScene();
            if (!scene.name.Contains("Level_"))
                return;

            // The lighting and zone changes always run first; the stair changes depend on the
            // CitadelStairs config value.
            TempleFix();

            // Run the stair fix if the tweak is on
            if (Plugin.CitadelStairs.Value && scene.name.Contains("Level_"))
                TempleStairFix();
        }
        /// <summary>
        /// If the middle stairs are missing, the method returns early, so the exit stairs are not
        /// adjusted either; missing exit stairs are skipped without a warning.
        /// </summary>
        private static void TempleStairFix()
        {
            const string middleStairs = "Map/Biome_4/Gloom/Temple_Segment/Central Tower Entrance/Central Tower Entry/Stairs";
            var middle = GameObject.Find(middleStairs);
            if (middle == null)
            {
                Plugin.Log.LogWarning("[EternalTemple] 'Middle Stairs' not found");
                return;
            }
            else
            {
                middle.transform.localPosition = new Vector3(8f, 0f, 3.5f);
                // Sets world rotation, unlike the exit stairs below, which use a local rotation.
                middle.transform.rotation = Quaternion.Euler(270f, 0f, 0f);
            }

            const string exitStairs = "Map/Biome_4/Gloom/Temple_Segment/Central Tower Exit/Central Tower exit/Stairs (1)";
            var exit = GameObject.Find(exitStairs);
            if (exit != null)
            {
                exit.transform.localPosition = new Vector3(-7.15f, -2.94f, 22.140871f);
                exit.transform.localRotation = Quaternion.Euler(0f, 0f, -81.5f);
                exit.transform.localScale = new Vector3(1.21f, 1f, 1f);
            }
        }
        /// <summary>
        /// Three steps run in order: add a light under the gloom fog, adjust the temple special-day
        /// light and zone, then move and resize the peak zone; a missing gloom object only logs,
        /// but later early returns cut off the remaining steps.
        /// </summary>
        private static void TempleFix()
        {
            const string gloomPath = "Map/Biome_4/Gloom/Temple_Segment/RisingGloom/SleepyFog (1)";
            var gloom = GameObject.Find(gloomPath);
            if (gloom == null)
            {
                Plugin.Log.LogWarning("[EternalTemple] 'SleepyFog (1)' not found");
            }
            else
            {
                // Inject our own light into the existing gloom GameObject
                var lightObj = new GameObject("GloomLight");
                // worldPositionStays is true, but localPosition is set right after, so the light
                // ends up at that offset relative to the gloom object.
                lightObj.transform.SetParent(gloom.transform, true);
                lightObj.transform.localPosition = new Vector3(37f, -1f, -16.1029f);

                var light = lightObj.gameObject.AddComponent<Light>();
                var urpData = lightObj.gameObject.AddComponent<UniversalAdditionalLightData>();

                light.type = LightType.Point;
                light.color = new Color(0.45f, 0.50f, 1.00f, 1.00f);
                light.shadows = LightShadows.Soft;
                light.range = 100f;
                light.intensity = 7f;
                light.enabled = true;

                // The URP light data takes shadow settings, including soft-shadow quality, from
                // the pipeline asset.
                urpData.usePipelineSettings = true;
                urpData.enabled = true;
                urpData.softShadowQuality = SoftShadowQuality.UsePipelineSettings;
            }

            const string specialDay = "Map/Biome_4/Gloom/Gloom Temple/SpecialDay Temple";
            var zone = GameObject.Find(specialDay);

            const string specialDayLight = "Map/Biome_4/Gloom/Gloom Temple/SpecialDay Temple/Light";
            var specialDayLightObj = GameObject.Find(specialDayLight);

            // Both the zone and its Light child are required; if either is missing, only a warning
            // is logged and the method ends.
            if (zone == null || specialDayLightObj == null)
            {
                Plugin.Log.LogWarning("[EternalTemple] 'SpecialDay Temple' or 'SpecialDay Temple/Light' not found");
            }
            else
            {
                // Applied to Light object, not the zone
                var specialDayLightComp = specialDayLightObj.GetComponent<Light>();

                // A missing Light component returns from the whole method, so neither zone is
                // repositioned.
                if (specialDayLightComp == null)
                    return;

                specialDayLightComp.shadows = LightShadows.Soft;

                var day = zone.GetComponent<SpecialDayZone>();

                // Without a SpecialDayZone, the temple zone is left unmoved and the peak zone is
                // never reached.
                if (day == null)
                {
                    Plugin.Log.LogWarning("[EternalTemple] 'SpecialDay Temple' does not have a SpecialDayZone component");
                }
                else
                {
                    zone.transform.localPosition = new Vector3(-6.82f, 67f, 75.8f);
                    // Bounds take a center and full size; outerBounds shares the center and is
                    // larger on every axis, 127.5 by 560 by 200 against 120 by 550 by 180.
                    day.bounds = new Bounds(new Vector3(6f, 874.3087f, 2111.37f), new Vector3(120f, 550f, 180f));
                    day.outerBounds = new Bounds(new Vector3(6f, 874.3087f, 2111.37f), new Vector3(127.5f, 560f, 200f));
                    day.blendSize = 20f;

                    // Reposition and resize the Special Day Zone for the Peak
                    const string specialDayPeakPath = "Map/Biome_4/Gloom/Temple_Segment/Peak/SpecialDay Peak";
                    var specialDayPeak = GameObject.Find(specialDayPeakPath);

                    // A missing peak zone returns without a warning, unlike the other lookups.
                    if (specialDayPeak == null)
                        return;

                    specialDayPeak.transform.localPosition = new Vector3(7.5f, 1210f, 1912.9f);
                    var specialDayPeakZone = specialDayPeak.GetComponent<SpecialDayZone>();
                    // Here outerBounds differs from bounds only in height, 110 against 100, with
                    // the same center, width and depth.
                    specialDayPeakZone.bounds = new Bounds(new Vector3(-5.8f, 1210f, 2142.78f), new Vector3(300f, 100f, 400f));
                    specialDayPeakZone.outerBounds = new Bounds(new Vector3(-5.8f, 1210f, 2142.78f), new Vector3(300, 110f, 400f));
                    specialDayPeakZone.blendSize = 20f;
                }
            }
        }
    }

    [HarmonyPatch(typeof(DayNightManager), "UpdateCycle")]
    internal static class SpecialSunColorGlobalWriter
    {
        /// <summary>
        /// The property ID is resolved once, when the class is first used, and reused on every
        /// call.
        /// </summary>
        private static readonly int _SpecialDaySunColorID = Shader.PropertyToID("_SpecialDaySunColor");

        [HarmonyPostfix]
        private static void Postfix(DayNightManager __instance)
        {
            // Runs after every UpdateCycle, including the calls made from the Update prefixes, so
            // the global color tracks specialSunColor each frame.
            Shader.SetGlobalColor(_SpecialDaySunColorID, __instance.specialSunColor);
        }
    }

    // When the SpecialDay Peak zone is enabled, remove its height fog entry
    [HarmonyPatch(typeof(SpecialDayZone), "OnEnable")]
    internal static class RemovePeakHeightFogPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SpecialDayZone __instance)
        {
            // Only for the special peak zone
            if (__instance == null || !__instance.name.Contains("SpecialDay Peak")) return;
            // A zone with no shader value array is left as it is.
            if (__instance.globalShaderVals == null) return;

            // Rebuilds the array in the same order, dropping every HeightFogAmount entry and
            // logging each one; five entries with one fog entry become four, and a later re-enable
            // finds none, so the array is only copied.
            var filtered = new System.Collections.Generic.List<ShaderVal>();
            for (int i = 0; i < __instance.globalShaderVals.Length; i++)
            {
                var entry = __instance.globalShaderVals[i];
                if (entry.parameter == DayNightManager.ShaderParams.HeightFogAmount)
                {
                    Plugin.Log.LogWarning($"[PeakFog] Removed HeightFogAmount entry from '{__instance.name}'");
                    continue;
                }
                filtered.Add(entry);
            }
            __instance.globalShaderVals = filtered.ToArray();
        }
    }

    [HarmonyPatch(typeof(DayNightManager), "BlendProfiles")]
    internal static class TempleDeepFogColorInjector
    {
        private static readonly Color TempleDeepFog = new Color(0.03f, 0.05f, 0.78f, 1.00f);
        private static readonly Color GenericDeepFog = new Color(0.9f, 0.9f, 0.9f, 1f);

        [HarmonyPrefix]
        private static void Prefix(DayNightProfile profile)
        {
            if (profile == null) return;
            if (profile.globalStaticShaderColors == null) return;

            var arr = profile.globalStaticShaderColors;
            // An existing FogColorR2 entry ends the method, so repeated blends add at most one
            // entry per profile.
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].parameter == DayNightManager.ShaderParams.FogColorR2)
                    return; // already present, don't double-inject
            }

            // Contains here is an ordinal, case-sensitive match on the profile asset name.
            bool isTemple = profile.name.Contains("Temple");
            Color color = isTemple ? TempleDeepFog : GenericDeepFog;

            var newEntry = new ShaderParametersColors
            {
                parameter = DayNightManager.ShaderParams.FogColorR2,
                paramValue = color
            };
            // Appends by copying into a larger array: three entries become four, with the new one
            // at index 3, and an empty array becomes one entry.
            var extended = new ShaderParametersColors[arr.Length + 1];
            System.Array.Copy(arr, extended, arr.Length);
            extended[arr.Length] = newEntry;
            profile.globalStaticShaderColors = extended;
        }
    }

    [HarmonyPatch(typeof(DayNightManager), "Update")]
    internal static class EternalTemple_Update
    {
        /// <summary>
        /// Same locked value as the Peak patch, written to timeOfDay and sent in the sync RPC.
        /// </summary>
        private const float LOCKED_TIME = 23.5f;

        [HarmonyPrefix]
        private static bool Prefix(DayNightManager __instance)
        {
            // An exact, case-sensitive match on the biome key string; any other key lets the
            // original Update run.
            if (BiomeMoonManager.GetCurrentBiomeKey() != "THE CITADEL")
            {
                return true;
            }

            // Reads the global shader values into the debug fields while the original Update is
            // skipped.
            __instance.HazeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.Haze));
            __instance.RimFresnelDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.RimFresnel));
            __instance.LavaAlphaDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.LavaAlpha));
            __instance.BandFogDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.BandFog));
            __instance.SunSizeDebug = Shader.GetGlobalFloat(__instance.getShaderValue(DayNightManager.ShaderParams.SunSize));

            __instance.timeOfDay = LOCKED_TIME;

            if (PhotonNetwork.IsMasterClient)
            {
                // The master client broadcasts once the accumulated time passes five seconds, then
                // resets to zero.
                __instance.syncTimer += Time.deltaTime;
                if (__instance.syncTimer > 5f)
                {
                    // A null view skips the RPC, but the timer still resets.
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

            // Runs the cycle at the locked time; the sun-color postfix fires on this call as well.
            __instance.UpdateCycle();

            return false;
        }
    }
}
