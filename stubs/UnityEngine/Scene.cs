/*
 * Plain stand-in for the engine's scene loading, resources, asset bundles and debug log. A scene is
 * only a name here: loading one destroys every root object not marked DontDestroyOnLoad, and the
 * host then builds what the scene holds. An asset bundle is read from a plain text file, one
 * asset a line ("bundle path | type | name", '#' starts a comment); each asset is a blank object
 * of that type and name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene s_active;

        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject root in GameObject.s_roots.ToArray())
                if (!root._dontDestroyOnLoad) Object.Destroy(root);
            s_active = new Scene { name = sceneName };
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Every loaded object of the type, scene objects and assets alike, inactive ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_live.OfType<T>().ToArray();
    }

    public class AssetBundle : Object
    {
        private readonly List<(string Path, Object Asset)> _assets = new List<(string, Object)>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] parts = line.Split('|').Select(p => p.Trim()).ToArray();
                Type type = parts.Length == 3
                    ? typeof(Object).Assembly.GetType("UnityEngine." + parts[1]) ?? typeof(Object).Assembly.GetType(parts[1])
                    : null;
                if (type == null || !typeof(Object).IsAssignableFrom(type))
                {
                    Debug.LogError($"'{path}' is not a valid asset bundle: '{line}'");
                    return null;
                }
                Object asset = type == typeof(Material) ? new Material((Shader)null) : (Object)Activator.CreateInstance(type);
                asset.name = parts[2];
                bundle._assets.Add((parts[0].ToLowerInvariant(), asset));
            }
            return bundle;
        }

        public string[] GetAllAssetNames() => _assets.Select(a => a.Path).ToArray();

        public Object LoadAsset(string name) =>
            _assets.FirstOrDefault(a => a.Path == name.ToLowerInvariant() || a.Asset.name == name).Asset;

        public T[] LoadAllAssets<T>() where T : Object => _assets.Select(a => a.Asset).OfType<T>().ToArray();

        /// <summary>Releases the bundle; the assets loaded from it are destroyed only when asked.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach ((string _, Object asset) in _assets) Destroy(asset);
            _assets.Clear();
        }
    }

    public static class Debug
    {
        private static void Write(string level, object message) => Console.WriteLine($"[{level,-7}:{"Unity Log",10}] {message}");

        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
    }
}
