/*
 * Registers the add-on with BepInEx and sets it up in a fixed order. Awake binds every user
 * setting to the config file and shares the logger and debug flag with the helper classes. It then
 * initialises the asset bundle registry, profile loader and mutation rules, and only after that
 * applies all Harmony patches in the assembly. Patches and helpers read the static ConfigEntry
 * fields and Log directly, so these must be set before PatchAll runs. OnApplicationQuit detaches
 * the persistent skybox material, resets the shared skybox, profile and ambient state, and then
 * raises IsShuttingDown.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.Universal.Internal;
using System.Diagnostics;
using Zorro.Core;
using static UnityEngine.ParticleSystem;

namespace TechnicalTweaks
{
    [BepInPlugin("galsato.LightingTweaks", "Lighting Tweaks", "1.0.8")]
    public partial class Plugin : BaseUnityPlugin
    {
        private Harmony _harmony;
        /// <summary>
        /// Assigned from the plugin's Logger in Awake; patches write through it, so it is null
        /// until Awake has run.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> ItemLight;
        internal static ConfigEntry<bool> CitadelStairs;
        internal static ConfigEntry<bool> DarkerAmbient;
        internal static ConfigEntry<bool> KilnLightTweaks;
        internal static ConfigEntry<bool> CitadelLightTweaks;
        /// <summary>
        /// Bound with an AcceptableValueList, so only "Vanilla", "Vanilla+" or "Expanded" are
        /// accepted; the default is "Vanilla".
        /// </summary>
        public static ConfigEntry<string> SkyVariant;
        internal static ConfigEntry<bool> RemovePlayerLight;

        private const bool DebugMode = false;
        /// <summary>
        /// Stays false during play and becomes true only at the end of OnApplicationQuit.
        /// </summary>
        public static bool IsShuttingDown = false;

        private void Awake()
        {
            _harmony = new Harmony("galsato.LightingTweaks");

            ItemLight = Config.Bind<bool>("Item Lights", "Item Lights", true, "Enable item light emission. Default: true");

            CitadelStairs = Config.Bind<bool>(
                "Biome Tweaks",
                "Citadel Stairs",
                false,
                "Enable Citadel stairs adustment"
            );

            DarkerAmbient = Config.Bind<bool>(
                "Ambience",
                "Darker Ambience",
                true,
                "Enable darker dawn/dusk as well as Kiln/Temple ambience"
            );

            KilnLightTweaks = Config.Bind<bool>(
                "Biome Tweaks",
                "Kiln Lighting Tweaks",
                true,
                "Apply various tweaks for The Kiln"
            );

            CitadelLightTweaks = Config.Bind<bool>(
                "Biome Tweaks",
                "Citadel Light Tweaks",
                true,
                "Apply various tweaks for The Citadel"
            );

            SkyVariant = Config.Bind(
                "Skybox",
                "Variants",
                "Vanilla",
                new ConfigDescription(
                    "Select skybox profile",
                    new AcceptableValueList<string>("Vanilla", "Vanilla+", "Expanded")
                )
            );

            RemovePlayerLight = Config.Bind<bool>(
                "Player",
                "Remove Player Light",
                false,
                "Disable the faint local light attached to the player character."
            );

            MoonLightEnable = Config.Bind<bool>(
                "Moon Shadows",
                "Enable",
                true,
                "Enable Moon light at night. Default: true"
            );

            Log = Logger;

            // Each helper keeps its own static DebugMode, so the single constant is copied into
            // every one of them here.
            TechnicalTweaks.AmbientDarknessConsts.DebugMode = DebugMode;
            TechnicalTweaks.ProfileLoaderConsts.DebugMode = DebugMode;
            TechnicalTweaks.SkyboxControllerConsts.DebugMode = DebugMode;
            TechnicalTweaks.SkyboxLoaderConsts.DebugMode = DebugMode;
            TechnicalTweaks.MutationsConsts.DebugMode = DebugMode;
            TechnicalTweaks.DayNightManager_Start_AngleOffsetZ_Consts.DebugMode = DebugMode;
            TechnicalTweaks.PlayerLightRemovalConsts.DebugMode = DebugMode;

            AssetBundleRegistry.Initialize();
            BundleRegistryConsts.DebugMode = DebugMode;

            ProfileLoader.Register(Logger);
            MutationRules.RegisterAll();
            
            // Runs last because patched methods dereference the config entries and Log set above,
            // which would still be null if patching came first.
            _harmony.PatchAll();

            Logger.LogInfo($"[LightingTweaks] Loaded. Debug={(DebugMode ? "ON" : "OFF")}, Bundle={(AssetBundleRegistry.IsLoaded ? "loaded" : "not loaded")}, SkyVariant={SkyVariant.Value}");
        }

        private void OnApplicationQuit()
        {
            try
            {
                // The persistent skybox material is unhooked from RenderSettings and from the
                // AmbienceManager before the shared skybox state is reset. ReferenceEquals
                // compares plain references, so a match is found even for an object Unity already
                // reports as destroyed.
                if (SkyboxController._persistentSkyboxMat != null)
                {
                    if (ReferenceEquals(RenderSettings.skybox, SkyboxController._persistentSkyboxMat))
                        RenderSettings.skybox = null;

                    AmbienceManager m = AmbienceManager.instance;
                    if (m != null && ReferenceEquals(m.skyboxMaterial, SkyboxController._persistentSkyboxMat))
                        m.skyboxMaterial = null;
                }

                SkyboxController.Reset();
                ProfileLoader.ClearCache();
                AmbientDarknessCore.Reset();
            }
            catch (Exception e)
            {
                Logger.LogError($"[LightingTweaks] OnApplicationQuit cleanup threw: {e}");
            }

            // Set outside the try block, so it is raised even when cleanup throws; the exception
            // is only logged.
            IsShuttingDown = true;
        }
    }
}
