/*
 * Plain stand-in for the game's executable with the mod loader. Run from a folder, it uses
 * BepInEx/ there for the config, starts the plugins through the chainloader, loads the scene named
 * on its command line, runs a number of frames (5 by default), quits, and prints what a player
 * would see: each light in the scene, the skybox and the three ambient globals. Engine scenes are
 * not written: a scene holds only what every scene of the game holds for the plugin.
 *
 * Usage: dotnet run --project stubs/Host -- <scene, e.g. Level_1 or Airport> [frames]
 */
using System;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    /// <summary>Starts the plugins found beside the host, as the mod loader does at launch.</summary>
    public static void Start() => Chainloader.Start(AppContext.BaseDirectory);

    /// <summary>Loads a scene and builds what every scene of the game holds for the plugin.</summary>
    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);

        var managerObject = new GameObject("DayNightManager");
        managerObject.AddComponent<PhotonView>();
        DayNightManager manager = managerObject.AddComponent<DayNightManager>();
        manager.earth = Child(managerObject, "Earth").transform;
        manager.sun = Child(manager.earth.gameObject, "Sun").AddComponent<Light>();
        manager.sun.type = LightType.Directional;
        manager.sun.shadows = LightShadows.Soft;
        manager.moon = Child(managerObject, "Moon").AddComponent<Light>();
        manager.moon.type = LightType.Directional;
        manager.angleOffsetZ = new AnimationCurve(new Keyframe(0f, 10f), new Keyframe(0.25f, 15f),
            new Keyframe(0.5f, 20f), new Keyframe(0.75f, 15f), new Keyframe(1f, 10f));
        manager.currentProfile = manager.newProfile = Profile("BaseProfile");

        new GameObject("AmbienceManager").AddComponent<AmbienceManager>();

        var player = new GameObject("Player");
        player.AddComponent<Character>();
        Light faint = Child(player, "Faint Light").AddComponent<Light>();
        faint.intensity = 0.3f;
        faint.range = 4f;
    }

    /// <summary>A profile whose sun is dark at midnight, half up at 6 and 18, and full at noon.</summary>
    public static DayNightProfile Profile(string name)
    {
        var profile = new DayNightProfile { name = name };
        Color night = new Color(0.1f, 0.1f, 0.3f), dusk = new Color(1f, 0.55f, 0.35f);
        profile.sunGradient.SetKeys(
            new[] { new GradientColorKey(night, 0f), new GradientColorKey(dusk, 0.25f), new GradientColorKey(Color.white, 0.5f),
                    new GradientColorKey(dusk, 0.75f), new GradientColorKey(night, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.5f, 0.25f), new GradientAlphaKey(1f, 0.5f),
                    new GradientAlphaKey(0.5f, 0.75f), new GradientAlphaKey(0f, 1f) });
        return profile;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    public static void RunFrames(int frames)
    {
        for (int i = 0; i < frames; i++) PlayerLoop.RunFrame();
    }

    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    /// <summary>What a player would see: the lights, the skybox and the ambient globals.</summary>
    public static string View()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Scene {SceneManager.GetActiveScene().name}, lights:");
        foreach (Light l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None).OrderBy(l => PathOf(l.transform)))
            sb.AppendLine($"  {PathOf(l.transform)}: {l.type}, colour {l.color}, intensity {l.intensity:F3}, range {l.range:F1}, " +
                          $"shadows {l.shadows}, {(l.enabled && l.gameObject.activeInHierarchy ? "on" : "off")}");
        Material sky = RenderSettings.skybox;
        sb.AppendLine(sky == null ? "Skybox: none" : $"Skybox: {sky.name}, shader {(sky.shader == null ? "none" : sky.shader.name)}");
        sb.AppendLine("Ambient: " + string.Join(", ", new[] { "_Brightness", "_AmbienceStrength", "_AmbienceMin" }
            .Select(g => $"{g} {Shader.GetGlobalFloat(g):F3}")));
        return sb.ToString();
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "Level_1";
        int frames = args.Length > 1 ? int.Parse(args[1]) : 5;
        Game.Start();
        Game.LoadScene(scene);
        Game.RunFrames(frames);
        string view = Game.View();
        PlayerLoop.Quit();
        Console.Write(view);
        return 0;
    }
}
