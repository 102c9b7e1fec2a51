/*
 * Loads the listed asset bundles from the plugin's own folder, once. Every asset in each bundle is
 * loaded and indexed by its bundle path and by its object name, in one shared dictionary. Lookups
 * by exact key and type, or by name substring, return these cached objects, and ProfileLoader
 * fetches its DayNightProfiles through here. When a key repeats, the earlier entry keeps it. Every
 * Texture2D is also held in a list for as long as the registry lives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace TechnicalTweaks
{
    public static class BundleRegistryConsts
    {
        /// <summary>
        /// Logs load, collision and texture messages to the BepInEx
        /// console when <c>true</c>.
        /// </summary>
        public static bool DebugMode = false;

        /// <summary>
        /// Bundle filenames to load, in priority order for asset path collision resolution
        /// (first-loaded wins under first-wins semantics).
        /// </summary>
        public static readonly string[] Bundles = new string[]
        {
            "lightingasset"
        };
    }

    /// <summary>
    /// Registry for asset bundles and assets loaded from disk.
    /// </summary>
    internal static class AssetBundleRegistry
    {
        /// <summary>
        /// Paths and names share one map, so an asset's name can clash with another asset's path;
        /// the first entry always stays.
        /// </summary>
        private static readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        /// <summary>
        /// Holds references to each bundle's textures; entries are only ever added.
        /// </summary>
        private static readonly List<Texture2D> _keptTextures = new List<Texture2D>();

        private static readonly Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Bundle load order, following the priority order of BundleRegistryConsts.Bundles. Exposed
        /// read-only through LoadedBundleNames.
        /// </summary>
        private static readonly List<string> _bundleOrder = new List<string>();

        private static bool _initialized = false;

        public static bool IsLoaded => _bundles.Count > 0;

        public static IReadOnlyList<string> LoadedBundleNames => _bundleOrder;

        public static void Initialize()
        {
            if (_initialized) return;
            // Set before loading, so a second call does not retry even if every bundle failed.
            _initialized = true;

            foreach (string bundleName in BundleRegistryConsts.Bundles)
            {
                LoadBundle(bundleName);
            }

            if (!IsLoaded)
                Plugin.Log.LogError("[AssetBundleRegistry] No bundle loaded; all bundle-dependent features are disabled.");
            else if (BundleRegistryConsts.DebugMode)
                Plugin.Log.LogInfo($"[AssetBundleRegistry] Loaded {_bundleOrder.Count} bundle(s): {string.Join(", ", _bundleOrder)}.");
        }

        public static bool LoadBundle(string bundleFileName)
        {
            if (string.IsNullOrEmpty(bundleFileName))
            {
                Plugin.Log.LogError("[AssetBundleRegistry] Attempted to load a bundle with an empty file name.");
                return false;
            }

            // A bundle that is already loaded counts as success and is not reloaded.
            if (_bundles.ContainsKey(bundleFileName))
            {
                if (BundleRegistryConsts.DebugMode)
                    Plugin.Log.LogInfo($"[AssetBundleRegistry] Bundle '{bundleFileName}' already loaded; skipping.");
                return true;
            }

            // The file is looked up beside the plugin assembly, using the name exactly as given,
            // with no extension added.
            string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string bundlePath = Path.Combine(pluginDir, bundleFileName);

            if (!File.Exists(bundlePath))
            {
                if (BundleRegistryConsts.DebugMode)
                    Plugin.Log.LogWarning($"[AssetBundleRegistry] Bundle not found: {bundlePath}");
                return false;
            }

            AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
            if (bundle == null)
            {
                if (BundleRegistryConsts.DebugMode)
                    Plugin.Log.LogWarning($"[AssetBundleRegistry] Failed to load bundle: {bundlePath}");
                return false;
            }

            _bundles[bundleFileName] = bundle;
            _bundleOrder.Add(bundleFileName);
            if (BundleRegistryConsts.DebugMode)
                Plugin.Log.LogInfo($"[AssetBundleRegistry] Loaded '{bundleFileName}' ({bundlePath})");

            // Build the string-keyed lookup from the bundle's manifest (GetAllAssetNames),
            // loading each asset on its own with LoadAsset(path).
            foreach (string assetPath in bundle.GetAllAssetNames())
            {
                // Assets are loaded eagerly, one LoadAsset call per path, so later lookups never
                // go back to the bundle.
                UnityEngine.Object loaded = bundle.LoadAsset(assetPath);
                if (loaded == null)
                {
                    // Assets that fail to load are skipped silently.
                    continue;
                }

                // First key: the bundle asset path itself.
                // First occurrence of a path wins, subsequent occurrences log but don't overwrite.
                if (_assets.ContainsKey(assetPath))
                {
                    if (BundleRegistryConsts.DebugMode)
                        Plugin.Log.LogWarning($"[AssetBundleRegistry] Asset path collision: '{assetPath}' (bundle '{bundleFileName}'). Keeping first-loaded.");
                }
                else
                {
                    _assets[assetPath] = loaded;
                }

                // Second key: the asset's name for string-name lookups.
                string name = loaded.name;
                // Example: a material named "Night" loaded first and a texture named "Night"
                // loaded later leave only the material under "Night"; the texture is still
                // reachable under its path.
                if (_assets.ContainsKey(name))
                {
                    if (BundleRegistryConsts.DebugMode)
                        Plugin.Log.LogWarning($"[AssetBundleRegistry] Asset name collision: '{name}' (bundle '{bundleFileName}'). Keeping first-loaded.");
                }
                else
                {
                    _assets[name] = loaded;
                }
            }

            // Keep a persistent reference to every Texture2D in this bundle.
            foreach (Texture2D texture in bundle.LoadAllAssets<Texture2D>())
            {
                // Added even when the texture's path or name lost a collision above, so such
                // textures stay referenced too.
                _keptTextures.Add(texture);
                if (BundleRegistryConsts.DebugMode)
                    Plugin.Log.LogInfo($"[AssetBundleRegistry] Held ref to texture '{texture.name}' ({texture.width}x{texture.height}) from '{bundleFileName}'");
            }

            return true;
        }

        public static bool IsBundleLoaded(string bundleFileName)
        {
            return !string.IsNullOrEmpty(bundleFileName) && _bundles.ContainsKey(bundleFileName);
        }

        /// <summary>Borrowed asset. DO NOT Destroy or Destroy(asset).</summary>
        public static T Get<T>(string name) where T : UnityEngine.Object
        {
            // Returns null when no bundle is loaded, the key is unknown, or the stored object is
            // not a T. There is no fallback to the game's own assets.
            if (!IsLoaded) return null;

            if (_assets.TryGetValue(name, out UnityEngine.Object obj))
            {
                if (obj is T cast) return cast;
            }

            return null;
        }

        /// <summary>First cached asset of type <typeparamref name="T"/> whose name contains
        /// <paramref name="substring"/>. Match is case-sensitive.</summary>
        public static T GetContaining<T>(string substring) where T : UnityEngine.Object
        {
            if (!IsLoaded) return null;

            foreach (KeyValuePair<string, UnityEngine.Object> kvp in _assets)
            {
                // Each asset can sit under two keys, so it may be visited twice. Which match comes
                // first follows dictionary enumeration order, not bundle order.
                if (kvp.Value is T cast && kvp.Value.name.Contains(substring)) return cast;
            }
            return null;
        }

        public static Shader GetShader(string name)
        {
            Shader shader = Get<Shader>(name);
            if (shader != null) return shader;

            // A bundle shader takes priority; otherwise Shader.Find searches the shaders available
            // to the running game and may return null.
            return Shader.Find(name);
        }

        public static Texture GetTexture(string name) => Get<Texture>(name);

        public static Material GetMaterial(string name) => Get<Material>(name);

        /// <summary>
        /// Called by ProfileLoader with a key built from a biome's short name plus the sky variant
        /// digit.
        /// </summary>
        public static DayNightProfile GetProfile(string name) => Get<DayNightProfile>(name);
    }
}
