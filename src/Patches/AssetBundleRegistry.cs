using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    internal static class AssetBundleRegistry
    {
        private static readonly Dictionary<string, UnityEngine.Object> _assets = new();
        private static readonly List<AssetBundle> _bundles = new();
        private static bool _initialized;

        public static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;

            ManualLogSource log = Plugin.Log;
            // Scan the whole BepInEx/plugins directory recursively for asset bundles.
            // Picks up any .bundle or .unity3d file plus any file whose name starts
            // with "smokeshaderurp" or "lightingassets", anywhere under plugins.
            string baseDir = System.IO.Path.Combine(Paths.BepInExRootPath, "plugins");
            if (!Directory.Exists(baseDir))
            {
                return;
            }

            var candidates = new List<string>();
            foreach (string path in Directory.GetFiles(baseDir, "*", SearchOption.AllDirectories))
            {
                string ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext == ".bundle" || ext == ".unity3d"
                    || Path.GetFileName(path).StartsWith("smokeshaderurp")
                    || Path.GetFileName(path).StartsWith("lightingassets"))
                {
                    candidates.Add(path);
                }
            }

            foreach (string bundlePath in candidates)
            {
                try
                {
                    AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
                    if (bundle == null)
                    {
                        log.LogWarning($"[AssetBundleRegistry] Failed to load {bundlePath}");
                        continue;
                    }
                    _bundles.Add(bundle);
                    foreach (string name in bundle.GetAllAssetNames())
                    {
                        UnityEngine.Object asset = bundle.LoadAsset(name);
                        if (asset == null)
                        {
                            continue;
                        }
                        // Index by both full path and short name.
                        if (!_assets.ContainsKey(name)) _assets[name] = asset;
                        string shortName = asset.name;
                        if (!_assets.ContainsKey(shortName)) _assets[shortName] = asset;
                    }
                    // Release the bundle file so the mod that owns it can still load it; the assets stay loaded.
                    bundle.Unload(false);
                }
                catch (Exception ex)
                {
                    log.LogError($"[AssetBundleRegistry] {bundlePath}: {ex}");
                }
            }
        }

        public static T Get<T>(string name) where T : UnityEngine.Object
        {
            if (!_initialized) Initialize();
            if (_assets.TryGetValue(name, out UnityEngine.Object asset) && asset is T t)
            {
                return t;
            }
            // Fallback: try a partial match on the asset's short name.
            foreach (KeyValuePair<string, UnityEngine.Object> kv in _assets)
            {
                if (kv.Value is T t2 && kv.Value.name.Contains(name))
                {
                    return t2;
                }
            }
            // Fallback: if name is a shader and the asset bundle didn't have it,
            // try Shader.Find.
            if (typeof(T) == typeof(Shader))
            {
                Shader found = Shader.Find(name);
                if (found != null)
                {
                    return found as T;
                }
            }
            return null;
        }

        // Convenience wrappers for the common asset types.
        public static Shader GetShader(string name) => Get<Shader>(name);
        public static UnityEngine.Texture GetTexture(string name) => Get<UnityEngine.Texture>(name);
        public static Material GetMaterial(string name) => Get<Material>(name);
    }
}
