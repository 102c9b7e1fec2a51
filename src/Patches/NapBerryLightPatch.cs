/*
 * Gives nap berries a purple point light in two ways. A postfix on SFX_PlayOneShot.Start looks for
 * a "FakeNapBerry" under the same "Pivot" parent as the sound object and adds a controller that
 * pulses a shadowed light. A postfix on Item.Awake adds a small steady light to nap berry items
 * created at runtime over the network. Both add their controller only when none is present, so
 * repeated calls do not stack lights.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(SFX_PlayOneShot))]
    internal static class NapBerryLightPatch
    {
        private const float MaxIntensity = 6f;
        private const float LightRange = 15f;
        private static readonly Color LightColor = new Color(0.9128f, 0.3774f, 1f, 1f);

        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void AttachToFakeNapBerry(SFX_PlayOneShot __instance)
        {
            if (!Plugin.ItemLight.Value) return;
            // The sound object must have a parent named "Pivot"; the berry is then looked up as a
            // direct child of that parent, which makes it a sibling of the sound object.
            if (__instance == null || __instance.transform.parent == null) return;
            Transform parentTrans = __instance.transform.parent;
            if (parentTrans.name == "Pivot")
            {
                Transform fakeBerryTrans = parentTrans.Find("FakeNapBerry");
                if (fakeBerryTrans != null)
                {
                    GameObject fakeBerry = fakeBerryTrans.gameObject;
                    if (fakeBerry.GetComponent<NapBerryLightController>() == null)
                    {
                        fakeBerry.AddComponent<NapBerryLightController>();
                    }
                }
            }
        }

        /// <summary>
        /// Pulses the light between 0 and MaxIntensity once every 2π / Frequency ≈ 1.57 seconds.
        /// Colour, range and shadows are applied only when this controller creates the Light; an
        /// existing Light is kept as it is and just enabled.
        /// </summary>
        private class NapBerryLightController : MonoBehaviour
        {
            private Light _light;
            private float _phaseTimer = 0f;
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
                    
                    UniversalAdditionalLightData data = gameObject.AddComponent<UniversalAdditionalLightData>();
                    data.usePipelineSettings = true;
                    data.softShadowQuality = SoftShadowQuality.Low;
                }

                if (_light != null)
                {
                    _light.enabled = true;
                }
            }

            private void Update()
            {
                if (!Plugin.ItemLight.Value) return;

                if (_light == null) return;

                // Keeps the light on: anything that disables it is undone on the next frame.
                if (!_light.enabled)
                {
                    _light.enabled = true;
                }

                _phaseTimer += Time.deltaTime * Frequency;
                // Maps the running phase onto one cycle in [0, 1). _phaseTimer advances 4 per
                // second, and 2π of it make one cycle.
                float t = (_phaseTimer / (Mathf.PI * 2f)) % 1f;

                float normalized = CalculateLeftSkewedSine(t);
                _light.intensity = MaxIntensity * normalized;
            }

            /// <summary>
            /// Rises over the first quarter of the cycle with a smoothstep and falls over the
            /// remaining three quarters with a squared decay; both reach 1 at t = 0.25. For
            /// example, t = 0.125 gives a = 0.5 and a value of 0.5, so intensity 3. t = 0.625 gives
            /// u = 0.5 and a value of 0.25, so intensity 1.5.
            /// </summary>
            private float CalculateLeftSkewedSine(float t)
            {
                if (t < 0.25f)
                {
                    float a = t / 0.25f;
                    return a * a * (3f - 2f * a);
                }
                else
                {
                    float u = (t - 0.25f) / 0.75f;
                    return Mathf.Pow(1f - u, 2f);
                }
            }
        }
        
        /// <summary>
        /// Runs after every Item.Awake but acts only while item lights are on. It also needs an
        /// object name starting with "napberry" in any letter case and a PhotonView that reports
        /// isRuntimeInstantiated, so berries placed in the scene are skipped.
        /// </summary>
        [HarmonyPatch(typeof(Item), "Awake")]
        internal static class NapBerryCloneLightPatch
        {
            private const string NamePrefix = "napberry";

            [HarmonyPostfix]
            private static void Postfix(Item __instance)
            {
                if (!Plugin.ItemLight.Value) return;
                if (__instance == null) return;

                GameObject go = __instance.gameObject;
                if (go == null) return;

                if (!go.name.StartsWith(NamePrefix, StringComparison.OrdinalIgnoreCase)) return;

                PhotonView pv = go.GetComponent<PhotonView>();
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
        
        /// <summary>
        /// Adds a fixed, unshadowed light of intensity 3 and range 3 only when the object has no
        /// Light yet; an existing Light is left untouched.
        /// </summary>
        internal class NapBerryCloneLightController : MonoBehaviour
        {
            private const float Intensity = 3f;
            private const float Range = 3f;
            private static readonly Color LightColor = new Color(0.9128f, 0.3774f, 1f, 1f);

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
