/*
 * Holds the plugin's moon and ambience settings as static state shared across the whole partial
 * Plugin class: five boolean config entries, the bounds for moon intensity, and a default table of
 * per-biome values. Each table row pairs a text key with a biome type, a mid moon colour, a moon
 * intensity, an ambience strength target and an ambience minimum. ROOTS, THE CITADEL and NADIR
 * also set start and end moon colours. CALDERA and THE KILN both use Biome.BiomeType.Caldera, so
 * only their keys and values tell those two rows apart.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// These static entry fields stay null until something assigns them, so reading Value on
        /// any of them before that throws a NullReferenceException. Once assigned, Value gives the
        /// setting current at the moment of reading, so code that reads it each time sees later
        /// changes.
        /// </summary>
        internal static ConfigEntry<bool> KilnTweak;
        internal static ConfigEntry<bool> CitadelTweak;
        internal static ConfigEntry<bool> CitadelStairsTweak;
        /// <summary>
        /// Moonlight and ambience have their own switches, apart from the three place-specific
        /// tweaks above, so each of the five can be turned on or off without the others.
        /// </summary>
        internal static ConfigEntry<bool> MoonLightEnable;
        internal static ConfigEntry<bool> AmbientEnable;

        /// <summary>
        /// These are plain static floats, not config entries, so the config file cannot change
        /// them, while any code in the process can reassign them. The range runs from 0.015 to 4,
        /// so the upper bound is about 267 times the lower one (4 / 0.015 ≈ 266.7).
        /// </summary>
        internal static float MoonIntensityMin = 0.015f;
        internal static float MoonIntensityMax = 4f;

        // Default per-biome configs
        internal static BiomeMoonConfig[] BiomeConfigs = {
            new BiomeMoonConfig { Key = "SHORE", Biome = Biome.BiomeType.Shore, MoonColorMid = new Color(0.6f, 0.7f, 1f, 0.7f), MoonIntensity = 1f,
                AmbienceStrengthTarget = 0.8f, AmbienceMin = 0.1f },
            new BiomeMoonConfig { Key = "TROPICS", Biome = Biome.BiomeType.Tropics, MoonColorMid = new Color(0.7f, 0.9f, 1f, 1f), MoonIntensity = 1f,
                AmbienceStrengthTarget = 0.65f, AmbienceMin = 0.065f },
            new BiomeMoonConfig { Key = "ALPINE", Biome = Biome.BiomeType.Alpine, MoonColorMid = new Color(0.5f, 0.8f, 1f, 1f), MoonIntensity = 4f,
                AmbienceStrengthTarget = 0.7f, AmbienceMin = 0.13f },
            new BiomeMoonConfig { Key = "MESA", Biome = Biome.BiomeType.Mesa, MoonColorMid = new Color(0.8f, 0.8f, 0.55f, 1f), MoonIntensity = 3f,
                AmbienceStrengthTarget = 0.25f, AmbienceMin = 0.025f },
            new BiomeMoonConfig { Key = "ROOTS", Biome = Biome.BiomeType.Roots,
                MoonColorStart = new Color(0.15f, 0.09f, 0.2f, 0.15f),
                MoonColorMid = new Color(0.3f, 0.7f, 1f, 1f),
                MoonColorEnd = new Color(1f, 0.5f, 0.8f, 1f),
                MoonIntensity = 4f,
                AmbienceStrengthTarget = 0.75f, AmbienceMin = 0.05f },
            new BiomeMoonConfig { Key = "GLOOM", Biome = Biome.BiomeType.Gloom, MoonColorMid = new Color(0.7f, 0.6f, 0.9f, 1f), MoonIntensity = 2f,
                AmbienceStrengthTarget = 0.8f, AmbienceMin = 0.02f },
            new BiomeMoonConfig { Key = "THE CITADEL", Biome = Biome.BiomeType.Thecitadel,
                MoonColorStart = new Color(0.3f, 0.5f, 0.7f, 0f),
                MoonColorMid = new Color(0.5f, 0.8f, 1f, 0f),
                MoonColorEnd = new Color(0.3f, 0.5f, 0.7f, 0f),
                MoonIntensity = 0.1f,
                AmbienceStrengthTarget = 0.8f, AmbienceMin = 0.01f },
            new BiomeMoonConfig { Key = "NADIR", Biome = Biome.BiomeType.Nadir,
                MoonColorStart = new Color(0.05f, 0.02f, 0.1f, 1f),
                MoonColorMid = new Color(0.1f, 0.05f, 0.3f, 1f),
                MoonColorEnd = new Color(0.05f, 0.02f, 0.1f, 1f),
                MoonIntensity = 5f,
                AmbienceStrengthTarget = 0.8f, AmbienceMin = 0.1f },
            new BiomeMoonConfig { Key = "PEAK", Biome = Biome.BiomeType.Peak, MoonColorMid = new Color(0.4f, 0.5f, 1f, 0f), MoonIntensity = 0f,
                AmbienceStrengthTarget = 0.8f, AmbienceMin = 0.1f },
            new BiomeMoonConfig { Key = "CALDERA", Biome = Biome.BiomeType.Caldera, MoonColorMid = new Color(1f, 0.55f, 0.25f, 1f), MoonIntensity = 3f,
                AmbienceStrengthTarget = 0.7f, AmbienceMin = 0.13f },
            new BiomeMoonConfig { Key = "THE KILN", Biome = Biome.BiomeType.Caldera, MoonColorMid = new Color(1f, 0.35f, 0.15f, 0.5f), MoonIntensity = 0.4f,
                AmbienceStrengthTarget = 0.1f, AmbienceMin = 0.02f },
        };
    }
}
