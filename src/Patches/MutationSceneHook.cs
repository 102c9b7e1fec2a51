using System;
using HarmonyLib;
using TechnicalTweaks.Patches.Mutations;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Triggers the mutation registry's per-scene pass and static pass
    /// once <c>DayNightManager</c> has started.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class MutationSceneHook
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            Plugin.Log.LogWarning("[Mutations] MutationSceneHook START postfix fired!");
            try
            {
                MutationRegistry.ApplyToScene();
                MutationRegistry.ApplyStatic();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[Mutations] ApplyToScene threw: {ex}");
            }
        }
    }

    /// <summary>
    /// Runs a second scene pass of the mutations when
    /// <c>DayNightManager</c> starts.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class BiomeLoadedHook
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            MutationRegistry.ApplyToScene();
        }
    }

    /// <summary>
    /// Replaces <see cref="SpawnGameObject"/>'s spawn so that objects spawned
    /// later get the registered mutations applied. The scene pass above
    /// only sees gameobjects that exist when it runs.
    /// </summary>
    [HarmonyPatch(typeof(SpawnGameObject), "Go")]
    internal static class MutationSpawnHook
    {
        [HarmonyPrefix]
        private static bool Prefix(SpawnGameObject __instance)
        {
            if (__instance == null || __instance.toSpawn == null)
            {
                return true;
            }
            GameObject spawned = UnityEngine.Object.Instantiate(
                __instance.toSpawn,
                __instance.transform.position,
                __instance.transform.rotation);

            MutationRegistry.ApplyToHierarchy(spawned);
            return false;
        }
    }

    /// <summary>
    /// Gives the "Void special day" sun soft shadows and its special sun
    /// colour, and sets up "Peak Gate Moon" as a point light, once
    /// <c>DayNightManager</c> has started.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class NadirFix
    {
        private const float PeakGateMoonIntensity = 12f;
        private const float PeakGateMoonRange = 20f;

        private static readonly Color VoidSpecialSunColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static readonly Color PeakGateMoonColor = new Color(1f, 0.6016f, 0.3f, 1f); //#FF994D

        [HarmonyPostfix]
        private static void Postfix()
        {
            FixVoidSpecialDay();
            FixPeakGateMoon();
        }

        private static void FixVoidSpecialDay()
        {
            GameObject root = GameObject.Find("Void special day");
            if (root == null)
            {
                root = FindByName("Void special day");
            }
            if (root == null)
            {
                return;
            }

            Transform dirTransform = root.transform.Find("Directional Light");
            if (dirTransform == null)
            {
                // Find directly in case hierarchy differs.
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Directional Light")
                    {
                        dirTransform = t;
                        break;
                    }
                }
            }

            if (dirTransform != null)
            {
                Light dirLight = dirTransform.GetComponent<Light>();
                if (dirLight != null)
                {
                    dirLight.shadows = LightShadows.Soft;
                }
            }

            SpecialDayZone zone = root.GetComponent<SpecialDayZone>();
            if (zone != null)
            {
                zone.specialSunColor = VoidSpecialSunColor;
            }
        }

        private static void FixPeakGateMoon()
        {
            GameObject peakGateMoon = GameObject.Find("Peak Gate Moon");
            if (peakGateMoon == null)
            {
                peakGateMoon = FindByName("Peak Gate Moon");
            }
            if (peakGateMoon == null)
            {
                return;
            }

            // Wire as point light.
            Light light = peakGateMoon.GetComponent<Light>();
            if (light == null)
            {
                light = peakGateMoon.AddComponent<Light>();
                light.type = LightType.Point;
                light.shadows = LightShadows.Soft;
                light.color = PeakGateMoonColor;
                light.intensity = PeakGateMoonIntensity;
                light.range = PeakGateMoonRange;
            }
            else
            {
                light.type = LightType.Point;
                light.shadows = LightShadows.Soft;
                light.color = PeakGateMoonColor;
                light.intensity = PeakGateMoonIntensity;
                light.range = PeakGateMoonRange;
            }

            if (peakGateMoon.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>() == null)
            {
                UnityEngine.Rendering.Universal.UniversalAdditionalLightData add =
                    peakGateMoon.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();
                add.usePipelineSettings = true;
                add.softShadowQuality = UnityEngine.Rendering.Universal.SoftShadowQuality.UsePipelineSettings;
            }
        }

        private static GameObject FindByName(string name)
        {
            Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Transform t in all)
            {
                if (t.name == name)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Hooks <see cref="SFX_PlayOneShot"/>'s Start and adds a pulsing pink
    /// point light to the "FakeNapBerry" beside it under a "Pivot" parent.
    /// </summary>
    [HarmonyPatch(typeof(SFX_PlayOneShot))]
    internal static class NapBerryLightPatch
    {
        private const float MaxIntensity = 6.00f;
        private const float LightRange = 15f;
        private static readonly Color LightColor = new Color(0.9128f, 0.3774f, 1f, 1f);

        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void AttachToFakeNapBerry(SFX_PlayOneShot __instance)
        {
            if (__instance == null || __instance.transform.parent == null)
                return;

            Transform parent = __instance.transform.parent;
            if (parent.name == "Pivot")
            {
                Transform fakeBerry = parent.Find("FakeNapBerry");
                if (fakeBerry != null)
                {
                    GameObject berryGO = fakeBerry.gameObject;
                    if (berryGO.GetComponent<NapBerryLightController>() == null)
                    {
                        berryGO.AddComponent<NapBerryLightController>();
                    }
                }
            }
        }

        private class NapBerryLightController : MonoBehaviour
        {
            private Light _light;
            private float _phaseTimer;

            private const float Frequency = 4.0f;

            private void Awake()
            {
                _light = gameObject.GetComponent<Light>();
                if (_light == null)
                {
                    _light = gameObject.AddComponent<Light>();
                    _light.type = LightType.Point;
                    _light.color = LightColor;
                    _light.range = LightRange;
                    _light.shadows = LightShadows.Soft;
                    _light.shadowStrength = 0.85f;

                    UnityEngine.Rendering.Universal.UniversalAdditionalLightData urpData =
                        gameObject.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();
                    urpData.usePipelineSettings = true;
                    urpData.softShadowQuality = UnityEngine.Rendering.Universal.SoftShadowQuality.UsePipelineSettings;
                }

                if (_light != null)
                {
                    _light.enabled = true;
                }
            }

            private void Update()
            {
                if (!Plugin.ItemLight.Value)
                {
                    return;
                }
                if (_light == null)
                {
                    return;
                }

                if (!_light.enabled)
                {
                    _light.enabled = true;
                }

                _phaseTimer += Time.deltaTime * Frequency;
                float t = (_phaseTimer % (Mathf.PI * 2f)) / (Mathf.PI * 2f);

                float normalized = CalculateLeftSkewedSine(t);

                float finalIntensity = MaxIntensity * normalized;
                _light.intensity = finalIntensity;
            }

            private float CalculateLeftSkewedSine(float t)
            {
                if (t < 0.25f)
                {
                    float s = t / 0.25f;
                    return s * s * (3f - 2f * s);
                }
                else
                {
                    float s = (t - 0.25f) / 0.75f;
                    return Mathf.Pow(1.0f - s, 2.0f);
                }
            }
        }

        [HarmonyPatch(typeof(Item), "Awake")]
        internal static class NapBerryCloneLightPatch
        {
            private const string NamePrefix = "napberry"; // lowercase, case-insensitive compare in Postfix
            [HarmonyPostfix]
            private static void Postfix(Item __instance)
            {
                if (!Plugin.ItemLight.Value)
                {
                    return;
                }
                if (__instance == null) return;
                GameObject go = __instance.gameObject;
                if (go == null) return;
                if (!go.name.StartsWith(NamePrefix, StringComparison.OrdinalIgnoreCase)) return;
                Photon.Pun.PhotonView pv = go.GetComponent<Photon.Pun.PhotonView>();
                if (pv == null || !pv.isRuntimeInstantiated) return;

                AttachLight(go);
            }

            private static void AttachLight(GameObject go)
            {
                if (go.GetComponent<NapBerryCloneLightController>() != null) return;
                go.AddComponent<NapBerryCloneLightController>();
                Plugin.Log.LogInfo($"[NapBerry] Attached clone light to {go.name}");
            }
        }

        internal class NapBerryCloneLightController : MonoBehaviour
        {
            private static readonly Color LightColor = new Color(0.9128f, 0.3774f, 1f, 1f); // #E960FF
            private const float Intensity = 3f;
            private const float Range = 3f;

            private void Awake()
            {
                Light light = gameObject.GetComponent<Light>();
                if (light == null)
                {
                    light = gameObject.AddComponent<Light>();
                    light.type = LightType.Point;
                    light.color = LightColor;
                    light.intensity = Intensity;
                    light.range = Range;
                    light.shadows = LightShadows.None;
                    light.enabled = true;
                }
            }
        }
    }
}
