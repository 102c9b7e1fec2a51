/*
 * Flickers a light while a given particle system emits. Init must be called first with the light,
 * the particle system and a base intensity. Update then switches the light on and off with
 * emission and drives its intensity and a small position jitter with Perlin noise.
 */
using HarmonyLib;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    public class FlareLightFlicker : MonoBehaviour
    {
        private Light _light;
        private ParticleSystem _particleSystem;
        private Transform _lightTransform;
        private float _baseIntensity;
        private float _seed;
        public void Init(Light light, ParticleSystem particleSystem, float baseIntensity)
        {
            _light = light;
            _lightTransform = light.transform;
            _particleSystem = particleSystem;
            _baseIntensity = baseIntensity;
            // A random offset per instance keeps several flickering lights from moving in step.
            _seed = Random.Range(0f, 1000f);
        }

        private void Update()
        {
            // Does nothing before Init has run or after either object is destroyed.
            if (!_light || !_particleSystem) return;

            bool emitting = _particleSystem.isEmitting;

            if (_light.enabled != emitting)
            {
                _light.enabled = emitting;
            }
            if (!_light.enabled) return;

            float timeX = Time.time * 35.0f + _seed;
            float timeY = Time.time * 65.0f + _seed;

            float noise = Mathf.PerlinNoise(timeX, 0f);
            // Intensity ranges from about 0.4 to 1.3 times the base; for example, noise 0.5 with
            // base 4 gives 4 × 0.85 = 3.4.
            _light.intensity = _baseIntensity * Mathf.Lerp(0.4f, 1.3f, noise);

            // Each axis offset is (noise − 0.5) × 0.12, so it stays within about ±0.06 units.
            // Sampling rows 10, 20 and 30 gives each axis its own pattern.
            float nX = (Mathf.PerlinNoise(timeY, 10f) - 0.5f) * 0.12f;
            float nY = (Mathf.PerlinNoise(timeY, 20f) - 0.5f) * 0.12f;
            float nZ = (Mathf.PerlinNoise(timeY, 30f) - 0.5f) * 0.12f;
            // Overwrites localPosition every frame, so the light jitters around its parent's
            // origin.
            _lightTransform.localPosition = new Vector3(nX, nY, nZ);
        }
    }
}
