using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TechnicalTweaks.Tests
{
    /// <summary>
    /// Starts the plugin once, through the host's chainloader, from a config file a user edited;
    /// each test then loads a scene and drives the game's own methods. Options a test sets are put
    /// back afterwards, and what the plugin logs is captured.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "tt-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ConfigFile = Path.Combine(Root, "config", "galsato.LightingTweaks.cfg");

        static GameTest()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, "[Skybox]\nVariants = Bogus\n\n[Biome Tweaks]\nCitadel Stairs = true\n");
            Paths.BepInExRootPath = Root;
            TextWriter console = Console.Out;
            var startLog = new StringWriter();
            Console.SetOut(startLog);
            Game.Start();
            Console.SetOut(console);
            StartLog = startLog.ToString();
        }

        /// <summary>What the plugin logged while the chainloader started it.</summary>
        protected static readonly string StartLog;

        private readonly List<System.Action> _restore = new List<System.Action>();
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        protected GameTest()
        {
            Console.SetOut(_log);
        }

        protected string Log => _log.ToString();

        protected void Set<T>(ConfigEntry<T> option, T value)
        {
            T old = option.Value;
            _restore.Add(() => option.Value = old);
            option.Value = value;
        }

        protected static void Load(string scene) => Game.LoadScene(scene);

        protected static void Frames(int n = 1) => Game.RunFrames(n);

        /// <summary>The intensities a light takes over a number of tenth-of-a-second frames.</summary>
        protected static List<float> Intensities(Light light, int frames)
        {
            var seen = new List<float>();
            for (int i = 0; i < frames; i++)
            {
                PlayerLoop.RunFrame(0.1f);
                seen.Add(light.intensity);
            }
            return seen;
        }

        protected static DayNightManager Manager => DayNightManager.instance;

        /// <summary>Runs the manager's Start once more, as a second scene start would.</summary>
        protected static void StartAgain() => HarmonyLib.AccessTools.Method(typeof(DayNightManager), "Start").Invoke(Manager, null);

        protected static T Add<T>(string path) where T : Component => Make(path).AddComponent<T>();

        /// <summary>Finds or builds the objects along a path from a root ("a/b/c").</summary>
        protected static GameObject Make(string path)
        {
            GameObject current = null;
            foreach (string part in path.Split('/'))
            {
                GameObject next = current == null ? GameObject.Find(part) : current.transform.Find(part)?.gameObject;
                if (next == null || (current == null && next.transform.parent != null))
                    next = current == null ? new GameObject(part) : Game.Child(current, part);
                current = next;
            }
            return current;
        }

        public void Dispose()
        {
            _restore.Reverse();
            foreach (System.Action undo in _restore) undo();
            Console.SetOut(_console);
        }
    }
}
