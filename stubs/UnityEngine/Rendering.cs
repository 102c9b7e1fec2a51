/*
 * Plain stand-in for the engine's lights, renderers, particle systems, materials and shaders; no
 * rendering happens. Material and global shader properties share one name-to-ID table, so a name
 * and its Shader.PropertyToID address the same value. Setting Material.shader resets renderQueue
 * to the new shader's default. ParticleSystem.main and .shape are structs that write through to
 * their system.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public float innerSpotAngle = 21.8f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public float shadowBias = 0.05f;
        public float shadowNormalBias = 0.4f;
        public int shadowCustomResolution = -1;
        public int renderingLayerMask = 1;
    }

    public class AudioSource : Behaviour { }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => _materials.FirstOrDefault();
            set => _materials = new[] { value };
        }

        public bool receiveShadows = true;
        public int sortingOrder;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderSpace alignment = ParticleSystemRenderSpace.View;
        public float maxParticleSize = 0.5f;
    }

    public class ParticleSystem : Component
    {
        internal MinMaxGradient _startColor = Color.white;
        internal MinMaxCurve _startSize = 1f, _startLifetime = 5f;
        internal int _maxParticles = 1000;
        internal float _simulationSpeed = 1f, _donutRadius = 0.2f;
        internal bool _prewarm, _loop = true;
        internal Vector3 _shapeScale = Vector3.one;

        public bool isPlaying { get; private set; }
        public bool isEmitting { get; private set; }

        public void Play() { isPlaying = true; isEmitting = true; }
        public void Stop() { isPlaying = false; isEmitting = false; }
        /// <summary>
        /// Empty in this stub, so no particles are removed, unlike Unity, where Clear removes the
        /// system's live particles.
        /// </summary>
        public void Clear(bool withChildren) { }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
            public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
            public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
            public float simulationSpeed { get => _ps._simulationSpeed; set => _ps._simulationSpeed = value; }
            public bool prewarm { get => _ps._prewarm; set => _ps._prewarm = value; }
            public bool loop { get => _ps._loop; set => _ps._loop = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }

            public float donutRadius { get => _ps._donutRadius; set => _ps._donutRadius = value; }
            public Vector3 scale { get => _ps._shapeScale; set => _ps._shapeScale = value; }
        }

        public struct MinMaxCurve
        {
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();

        /// <summary>The queue a material takes when it is switched to this shader.</summary>
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Fixed to true in this stub, unlike Unity, where it reports whether the shader can run on
        /// the current graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }

        /// <summary>Finds a loaded shader by name (the game's own or a bundle's).</summary>
        public static Shader Find(string name) => Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(s => s.name == name);

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => s_globals[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => s_globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public static void SetGlobalColor(int nameID, Color value) => s_globals[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
        public static Color GetGlobalColor(string name) =>
            s_globals.TryGetValue(PropertyToID(name), out object v) && v is Color c ? c : Color.clear;
    }

    public class Material : Object
    {
        private Dictionary<int, object> _props = new Dictionary<int, object>();
        private HashSet<string> _keywords = new HashSet<string>();
        private Shader _shader;
        private int _renderQueue = -1;

        public Material(Shader shader) { _shader = shader; }

        public Shader shader
        {
            get => _shader;
            set { _shader = value; _renderQueue = -1; }
        }

        public int renderQueue
        {
            get => _renderQueue >= 0 ? _renderQueue : _shader != null ? _shader.renderQueue : 2000;
            set => _renderQueue = value;
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy._props = new Dictionary<int, object>(_props);
            copy._keywords = new HashSet<string>(_keywords);
            return copy;
        }

        public void SetFloat(string name, float value) => _props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _props[nameID] = value;
        public float GetFloat(string name) => _props.TryGetValue(Shader.PropertyToID(name), out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _props[nameID] = value;
        public void SetVector(string name, Vector4 value) => _props[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => _props[Shader.PropertyToID(name)] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Rendering.Universal
{
    public enum SoftShadowQuality { UsePipelineSettings, Low, Medium, High }

    public class UniversalAdditionalLightData : MonoBehaviour
    {
        public bool usePipelineSettings = true;
        public SoftShadowQuality softShadowQuality = SoftShadowQuality.UsePipelineSettings;
    }
}
