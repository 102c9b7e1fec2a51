/*
 * Maps the game's DayNightProfiles to bundle profiles chosen by biome and sky variant. It installs
 * them in three places: directly into the segments' backing field after map setup, on every read
 * of a segment's profile in Level_ scenes, and through SwapProfile for other callers. Lookups go
 * through AssetBundleRegistry and are cached by full asset name until ClearCache, misses included.
 * Register only supplies the logger; without it, debug messages are dropped. ProfileLoaderConsts
 * holds the lookup tables that tie biome names to day-night profile asset names, and the scene
 * prefix that limits the sky patches to game levels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Zorro.Core;

namespace TechnicalTweaks
{
    public static class ProfileLoaderConsts
    {
        public static bool DebugMode = false;

        public const string DefaultSuffix = "1";

        /// <summary>
        /// Both skybox patches skip any active scene whose name does not start with this prefix.
        /// </summary>
        public const string ScenePrefix = "Level_";

        /// <summary>
        /// Maps a biome name to its profile asset name; Beach uses BaseProfile and Roots uses
        /// ColonyProfile.
        /// </summary>
        public static readonly Dictionary<string, string> BiomeToProfileAsset = new Dictionary<string, string>
        {
            { "Beach",   "BaseProfile" },
            { "Tropics", "TropicsProfile" },
            { "Roots",   "ColonyProfile" },
            { "Alpine",  "AlpineProfile" },
            { "Mesa",    "MesaProfile" },
            { "Caldera", "CalderaProfile" },
            { "Swamp",   "SwampProfile" },
            { "Volcano", "VolcanoProfile" },
            { "Temple",  "TempleProfile" },
            { "Void",    "VoidProfile" },
        };

        /// <summary>
        /// Works in the reverse direction by substring: a profile whose name contains the first
        /// value counts as that biome, so a name containing Colony maps to Roots.
        /// </summary>
        public static readonly (string NameContains, string Biome)[] VanillaNameMatchers = new (string, string)[]
        {
            ("BaseProfile", "Beach"),
            ("Tropics",     "Tropics"),
            ("Colony",      "Roots"),
            ("Alpine",      "Alpine"),
            ("Mesa",        "Mesa"),
            ("Caldera",     "Caldera"),
            ("Swamp",       "Swamp"),
            ("Volcano",     "Volcano"),
            ("Temple",      "Temple"),
            ("Void",        "Void"),
        };
    }

    /// <summary>
    /// Swaps vanilla DayNightProfiles for bundle DayNightProfiles at both DayNightManager-side
    /// touchpoints (<c>MapHandler.InitializeMap</c> level-start, <c>DayNightManager.BlendProfiles</c>)
    /// AND at the level-geometry asset itself (<c>MapHandler.MapSegment.dayNightProfile</c> getter).
    /// </summary>
    public static class ProfileLoader
    {
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        /// <summary>
        /// Keyed by short name plus variant digit. A null value records a missing asset, so it is
        /// not searched for again.
        /// </summary>
        private static readonly Dictionary<string, DayNightProfile> _loaded
            = new Dictionary<string, DayNightProfile>();

        /// Profile asset basename suffix selected via the Sky variant
        /// config: "1" (Vanilla), "2" (Vanilla+) and "3" (Expanded); anything else maps to "1".
        private static string GetProfileSuffix()
        {
            // These are the same trailing digits that AmbientDarknessCore strips to find a biome's
            // ambient config, so profile names built here line up with BiomeConfigs keys.
            switch (Plugin.SkyVariant.Value)
            {
                case "Vanilla":     return "1";
                case "Vanilla+":    return "2";
                case "Expanded":    return "3";
                default:            return ProfileLoaderConsts.DefaultSuffix;
            }
        }

        public static void Register(ManualLogSource log)
        {
            Log = log;
        }

        /// Returns the bundle profile for the named biome, or null if unmapped / missing.
        /// Lookup key is <c>BiomeToProfileAsset[biomeName] + GetProfileSuffix()</c>
        public static DayNightProfile GetProfile(string biomeName)
        {
            if (!AssetBundleRegistry.IsLoaded) return null;
            if (!ProfileLoaderConsts.BiomeToProfileAsset.TryGetValue(biomeName, out string profileShortName))
                return null;

            string profileKey = profileShortName + GetProfileSuffix();

            // Cached nulls also return here, so a profile missing on its first lookup stays
            // missing until ClearCache.
            if (_loaded.TryGetValue(profileKey, out DayNightProfile cached))
                return cached;

            DayNightProfile found = AssetBundleRegistry.GetProfile(profileKey);

            if (found == null && ProfileLoaderConsts.DebugMode)
                Log?.LogWarning($"[ProfileLoader] Profile '{profileKey}' not found (biome '{biomeName}')");

            _loaded[profileKey] = found;
            return found;
        }

        /// Walks the active children of `Biome_1` .. `Biome_4` under the map, looks up the
        /// bundle profile for each folder name, and writes it into the `_dayNightProfile`
        /// field of every segment whose parent lies under that folder.
        public static void ApplyFromSceneHierarchy(MapHandler handler)
        {
            if (handler == null) return;

            Transform mapRoot = handler.transform;
            int replaced = 0;

            for (int n = 1; n <= 4; n++)
            {
                // Only direct children of the MapHandler's transform named Biome_1 to Biome_4 are
                // searched; missing ones are skipped.
                Transform biome = mapRoot.Find($"Biome_{n}");
                if (biome == null) continue;

                foreach (Transform child in biome)
                {
                    // Inactive folders are skipped, but inside an active folder, inactive
                    // descendants are still checked.
                    if (!child.gameObject.activeSelf) continue;

                    string folderName = child.name;
                    DayNightProfile desired = GetProfile(folderName);
                    if (desired == null) continue;       // unmapped folder name

                    // Each descendant, including the folder itself, is matched against every
                    // segment and variant segment, so the cost is the number of transforms times
                    // the number of segments.
                    foreach (Transform t in child.GetComponentsInChildren<Transform>(includeInactive: true))
                    {
                        MapHandler.MapSegment seg = GetSegmentForTransform(handler, t);
                        if (seg == null) continue;

                        DayNightProfile current = (DayNightProfile)DayNightProfileField.GetValue(seg);
                        if (current == desired) continue;   // already bundle — no swap needed

                        // Writes the backing field directly, bypassing the getter and its swap
                        // postfix.
                        DayNightProfileField.SetValue(seg, desired);
                        if (ProfileLoaderConsts.DebugMode)
                            Log?.LogInfo($"[ProfileLoader] [{folderName}] '{current?.name ?? "<null>"}' -> '{desired.name}'");

                        replaced++;
                    }
                }
            }

            if (ProfileLoaderConsts.DebugMode)
                Log?.LogInfo($"[ProfileLoader] Applied {replaced} biome profile replacements.");
        }

        private static MapHandler.MapSegment GetSegmentForTransform(MapHandler handler, Transform t)
        {
            // segments is searched before variantSegments, so an object listed in both resolves to
            // its regular segment.
            foreach (MapHandler.MapSegment seg in handler.segments)
                if (seg != null && seg.segmentParent == t.gameObject)
                    return seg;
            foreach (MapHandler.MapSegment seg in handler.variantSegments)
                if (seg != null && seg.segmentParent == t.gameObject)
                    return seg;
            return null;
        }

        public static DayNightProfile SwapProfile(DayNightProfile current)
        {
            if (!AssetBundleRegistry.IsLoaded) return current;
            if (current == null) return null;
            // Matchers are tried in order, and the first whose name is contained in the profile's
            // name decides. Its second element is looked up like a biome folder name, and if the
            // bundle lacks that asset, the given profile is returned.
            foreach ((string name, string asset) in ProfileLoaderConsts.VanillaNameMatchers)
            {
                if (!current.name.Contains(name)) continue;
                DayNightProfile replacement = GetProfile(asset);
                return replacement ?? current;
            }
            return current;
        }

        public static void ClearCache()
        {
            _loaded.Clear();
        }

        // Private backing field of MapHandler.MapSegment.dayNightProfile.
        private static readonly FieldInfo DayNightProfileField =
            AccessTools.Field(typeof(MapHandler.MapSegment), "_dayNightProfile");

        /// Postfix on the `MapHandler.MapSegment.dayNightProfile` getter: on level scenes,
        /// any reader of a segment's profile gets the bundle profile.
        [HarmonyPatch(typeof(MapHandler.MapSegment), "get_dayNightProfile")]
        internal static class MapSegment_GetDayNightProfile_Patch
        {
            [HarmonyPostfix]
            private static void Postfix(ref DayNightProfile __result)
            {
                // Runs on every read of the property; outside Level_ scenes the original profile
                // passes through unchanged.
                if (__result == null) return;

                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                if (string.IsNullOrEmpty(scene.name) || !scene.name.StartsWith("Level_")) return;

                DayNightProfile replacement = SwapProfile(__result);
                if (replacement != __result) __result = replacement;
            }
        }
    }
}
