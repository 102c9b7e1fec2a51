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
            _seed = Random.Range(0f, 1000f);
        }

        private void Update()
        {
            if (!_light || !_particleSystem) return;

            bool isEmitting = _particleSystem.isEmitting;
            if (_light.enabled != isEmitting)
            {
                _light.enabled = isEmitting;
            }
            if (!_light.enabled) return;

            float time1 = Time.time * 35f + _seed;
            float time2 = Time.time * 65f + _seed;

            float intensMod = Mathf.PerlinNoise(time1, 0f);
            _light.intensity = _baseIntensity * Mathf.Lerp(0.4f, 1.3f, intensMod);

            float xOffset = (Mathf.PerlinNoise(time2, 10f) - 0.5f) * 0.12f;
            float yOffset = (Mathf.PerlinNoise(time2, 20f) - 0.5f) * 0.12f;
            float zOffset = (Mathf.PerlinNoise(time2, 30f) - 0.5f) * 0.12f;

            _lightTransform.localPosition = new Vector3(xOffset, yOffset, zOffset);
        }
    }
}
