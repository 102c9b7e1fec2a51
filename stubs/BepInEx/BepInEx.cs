/*
 * Plain stand-in for the mod loader (BepInEx 5): the plugin attribute, the plugin base class with
 * its Config and Logger, the loader's paths and the chainloader that starts the plugins. The
 * chainloader finds BaseUnityPlugin classes carrying BepInPlugin in the assemblies of a folder and
 * adds each to one persistent game object, so the engine calls its Awake.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public static class Paths
    {
        /// <summary>The BepInEx folder beside the game: in the folder the game runs from.</summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Loads the plugins found in the assemblies of the given folder.</summary>
        public static void Start(string pluginFolder)
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            foreach (string file in Directory.GetFiles(pluginFolder, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                try
                {
                    types = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes();
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException || e is ReflectionTypeLoadException)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null))
                    ManagerObject.AddComponent(type);
            }
        }
    }
}
