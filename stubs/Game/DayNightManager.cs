/*
 * Plain stand-in for the game's day-night cycle. The manager advances timeOfDay (hours) in Update,
 * wraps a day into dayCount, then calls UpdateCycle, which sets timeOfDayNormalized, turns the sun
 * and applies the new profile: sun colour and intensity, and its static colours as shader globals.
 * BlendProfiles makes a profile the new one. Patched methods are never inlined.
 */
using System;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class DayNightManager : MonoBehaviour
{
    public enum ShaderParams { Haze, RimFresnel, LavaAlpha, BandFog, SunSize, HeightFogAmount, FogColorR2 }

    public static DayNightManager instance;

    public Light sun;
    public Light moon;
    public Transform earth;
    public AnimationCurve angleOffsetZ;
    public DayNightProfile currentProfile;
    public DayNightProfile newProfile;
    public float timeOfDay = 9f;
    public float timeOfDayNormalized;
    public int dayCount = 1;
    /// <summary>Real seconds a whole day takes.</summary>
    public float dayLength = 1200f;
    public Color specialSunColor = Color.white;
    public float snowstormWindFactor;
    public float rainstormWindFactor;
    public float syncTimer;
    public float HazeDebug, RimFresnelDebug, LavaAlphaDebug, BandFogDebug, SunSizeDebug;

    private PhotonView photonView;

    private void Awake()
    {
        instance = this;
        photonView = GetComponent<PhotonView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        UpdateCycle();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        timeOfDay += Time.deltaTime * 24f / dayLength;
        if (timeOfDay >= 24f)
        {
            timeOfDay -= 24f;
            dayCount++;
        }
        UpdateCycle();
    }

    public string getShaderValue(ShaderParams param) => "_" + param;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCycle()
    {
        timeOfDayNormalized = timeOfDay / 24f;
        if (sun != null)
            sun.transform.localRotation = Quaternion.Euler(timeOfDayNormalized * 360f - 90f, 0f,
                angleOffsetZ != null ? angleOffsetZ.Evaluate(timeOfDayNormalized) : 0f);
        if (newProfile == null) return;
        if (sun != null)
        {
            sun.color = newProfile.sunGradient.Evaluate(timeOfDayNormalized);
            sun.intensity = newProfile.sunIntensity;
        }
        foreach (ShaderParametersColors entry in newProfile.globalStaticShaderColors ?? Array.Empty<ShaderParametersColors>())
            Shader.SetGlobalColor(getShaderValue(entry.parameter), entry.paramValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BlendProfiles(DayNightProfile profile)
    {
        currentProfile = newProfile;
        newProfile = profile;
    }

    [PunRPC]
    public void RPCA_SyncTime(int dayCount, float time)
    {
        this.dayCount = dayCount;
        timeOfDay = time;
    }
}

public class DayNightProfile : UnityEngine.Object
{
    public Gradient sunGradient = new Gradient();
    public float sunIntensity = 1f;
    public ShaderParametersColors[] globalStaticShaderColors = new ShaderParametersColors[0];
}

public class ShaderParametersColors
{
    public DayNightManager.ShaderParams parameter;
    public Color paramValue;
}

public struct ShaderVal
{
    public DayNightManager.ShaderParams parameter;
    public float value;
}

public class SpecialDayZone : MonoBehaviour
{
    public Bounds bounds;
    public Bounds outerBounds;
    public float blendSize;
    public Color specialSunColor = Color.white;
    public float nightLightIntensity = 1f;
    public float daylLightIntensity = 1f;
    public ShaderVal[] globalShaderVals = new ShaderVal[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() { }
}
