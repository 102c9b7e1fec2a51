/*
 * When the day-night manager starts, this scans every transform for objects named BlueFlame under
 * the belltower pyre path and gives each a child point light carrying a flicker component. The
 * patch first configures the light, then calls Init with the same intensity and local offset. Each
 * frame afterwards, the flicker component scales the light's intensity and jitters its local
 * position around that offset. Update does nothing until Init has stored the Light reference, so
 * Init must run first.
 */
using BepInEx;
using HarmonyLib;
using TechnicalTweaks;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Photon.Pun;
using System.Linq;
using UnityEngine.SceneManagement;

#nullable enable

#region FlickeringLink

namespace TechnicalTweaks.Patches
{
    public class AdvancedLightFlicker : MonoBehaviour
    {
        private Light? _light;
        private AudioSource? _audioSource;

        private Vector3 _basePosition;
        private float _baseIntensity;
        private float _timer;

        public void Init(float baseIntensity, Vector3 baseLocalPosition)
        {
            _light        = GetComponent<Light>();
            _audioSource  = GetComponent<AudioSource>();

            _baseIntensity = baseIntensity;
            _basePosition  = baseLocalPosition;
            // A random starting phase means several flickering lights begin at different points of
            // the same waveform.
            _timer         = UnityEngine.Random.Range(0f, 100f);
        }

        void Update()
        {
            if (!_light) return;

            // The AudioSource is looked up on the light's own object, so when none is there this
            // branch is skipped. A light switched off here is never switched back on by this
            // component, because the next check returns early.
            if (_audioSource != null && !_audioSource.enabled)
            {
                if (_light.enabled)
                    _light.enabled = false;
                return;
            }

            if (!_light.enabled)
                return;

            // ВРЕМЯ
            _timer += Time.deltaTime * 1.2f;
            float t = _timer;

            // ----- ИНТЕНСИВНОСТЬ -----
            // 5 разных синусоидальных волн + дискретные рывки (в разные моменты, не только на 0 и PI)
            float wiggleA = Mathf.Sin(t * 4.2f) * 0.2f;
            float wiggleB = Mathf.Sin(t * 6.8f + 1.5f) * 0.15f;
            float wiggleC = Mathf.Sin(t * 9.3f + 3.7f) * 0.08f;
            float jumpA = Mathf.Sign(Mathf.Sin(t * 2.3f)) * 0.1f;
            float jumpB = -Mathf.Sign(Mathf.Sin(t * 3.1f + 0.8f)) * 0.08f;

            float totalOffset = wiggleA + wiggleB + wiggleC + jumpA + jumpB;
            float rawFactor = 1.0f + totalOffset;

            // The unclamped sum can range from about 0.39 to 1.61, so the clamp holds intensity
            // within ±10% of base. At t = 0, Mathf.Sign(0) is 1, giving roughly 0 + 0.150 − 0.042
            // + 0.1 − 0.08 = 0.127, so 1.127 clamps to 1.1 and a base of 10 gives 11.
            rawFactor = Mathf.Clamp(rawFactor, 0.9f, 1.1f);

            _light.intensity = _baseIntensity * rawFactor;


                // ----- ПОЗИЦИЯ -----
            // Рандомные смещения на 3 оси одновременно (каждая ось свой ритм)
            float posX = Mathf.Sin(t * 2.8f) * 0.25f;
            float posY = Mathf.Sin(t * 4.5f + 2.1f) * 0.18f;
            float posZ = Mathf.Sin(t * 5.9f + 1.3f) * 0.12f;

            float posJumpX = Mathf.Sign(Mathf.Sin(t * 1.7f + 0.4f)) * 0.08f;
            float posJumpY = Mathf.Sign(Mathf.Sin(t * 2.2f + 1.1f)) * 0.06f;
            float posJumpZ = Mathf.Sign(Mathf.Sin(t * 1.9f + 2.5f)) * 0.08f;

                // Each axis combines a sine and a square step, reaching at most 0.33 on X, 0.24 on
                // Y and 0.20 on Z in the parent's local space.
                Vector3 randomOffset = new Vector3(
                posX + posJumpX,
                posY + posJumpY,
                posZ + posJumpZ
                );

            transform.localPosition = _basePosition + randomOffset;
        }
    }

    /// <summary>
/// Ghost Fire Light
/// </summary>
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class GhostFire_Pyre_LightPatch
    {
        private const string TargetName = "BlueFlame";
        private const string ParentPathSubString = "Ghost Fires/Belltower/Pyre";

        [HarmonyPostfix]
        private static void Postfix()
        {
            // Inactive objects are included, so flames under disabled parents also receive a
            // light.
            Transform[] allTransforms = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (Transform t in allTransforms)
            {
                // Matching on a substring of the full path accepts the pyre wherever it sits below
                // its root objects.
                if (t.name == TargetName && GetHierarchyPath(t).Contains(ParentPathSubString))
                {
                    SetupFakeLight(t.gameObject);
                }
            }
        }

        private static void SetupFakeLight(UnityEngine.GameObject go)
        {
            // Skipping when the child already exists keeps repeated Start calls from stacking
            // lights.
            if (go.transform.Find("PyreLightSource") != null)
                return;

            GameObject fakeLightSource = new GameObject("PyreLightSource");
            fakeLightSource.transform.SetParent(go.transform, false);

            // This offset is also passed to Init as the base position, so the flicker oscillates
            // around this point, two units along the flame's local Z.
            Vector3 localOffset = new Vector3(0f, 0f, 2f);
            fakeLightSource.transform.localPosition = localOffset;

            Light light = fakeLightSource.AddComponent<Light>();
            fakeLightSource.AddComponent<UniversalAdditionalLightData>();

            light.type = LightType.Point;
            light.intensity = 10f;
            light.range = 18f;
            light.color = new Color(0.65f, 0f, 1f, 1f);
            light.shadows = LightShadows.Soft;
            light.enabled = true;

            AdvancedLightFlicker flicker = fakeLightSource.AddComponent<AdvancedLightFlicker>();
            // The base intensity given here matches the value set above, so the flicker scales
            // around the configured brightness.
            flicker.Init(10f, localOffset);
        }

        /// <summary>
        /// The path is built by walking up the parents to the root, prepending each name, so a root
        /// A with child B yields "A/B".
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }
#endregion
}
