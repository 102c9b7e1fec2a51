using UnityEngine;

/// <summary>
/// Per-biome configuration for moon and darkness effects.
/// Colors default to null.
/// Only override what you need.
/// </summary>
internal class BiomeMoonConfig
{
    public string Key { get; set; }
    public Biome.BiomeType Biome { get; set; }
    public Color? MoonColorStart { get; set; }
    public Color? MoonColorMid { get; set; }
    public Color? MoonColorEnd { get; set; }
    public float? MoonIntensity { get; set; }
    public float? AmbientDarkness { get; set; }

    // Darkness effect fields
    public float? BrightnessTarget { get; set; }
    public float? AmbienceStrengthTarget { get; set; }
    public float? AmbienceMin { get; set; }

    // Optional per-biome time boundaries (sunset, night, dawn)
    public float? DuskStart { get; set; }
    public float? NightStart { get; set; }
    public float? PeakStart { get; set; }
    public float? PeakEnd { get; set; }
    public float? NightEnd { get; set; }
    public float? DawnStart { get; set; }

    public bool HasCustomStart => MoonColorStart.HasValue;
    public bool HasCustomMid => MoonColorMid.HasValue;
    public bool HasCustomEnd => MoonColorEnd.HasValue;
    public bool HasCustomIntensity => MoonIntensity.HasValue;
    public bool HasCustomAmbient => AmbientDarkness.HasValue;
}
