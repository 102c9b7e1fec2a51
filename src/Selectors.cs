/*
 * Concrete selectors that match Unity objects by a substring of a shader name, material name or
 * GameObject name. Every selector covers three scopes in the same way. It searches everything
 * under a root including inactive children, all loaded objects of its type including inactive
 * ones, and an asset's children only when the asset is a GameObject. Each result is then filtered
 * lazily by one matching rule. String.Contains here is ordinal and case-sensitive. A material
 * shared by several renderers is yielded once per renderer slot, so a rule's actions can run on it
 * several times.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>Materials whose shader name contains <see cref="Contains"/> (and not <see cref="Excludes"/>, if set).</summary>
    internal class MaterialsByShaderName : Selector
    {
        public string Contains;
        /// <summary>
        /// A single substring. When it is set, it rejects a shader that also matches Contains.
        /// </summary>
        public string Excludes;

        public override string Describe() =>
            $"Materials where shader contains '{Contains}'" +
            (string.IsNullOrEmpty(Excludes) ? "" : $" and not '{Excludes}'");

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            // The true argument includes inactive children, so disabled parts of a spawned prefab
            // are changed as well.
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                foreach (var m in EnumerateMaterials(r))
                    if (Matches(m)) yield return m;
            }
        }

        public override IEnumerable<Object> FindInScene()
        {
            // FindObjectsSortMode.None gives no particular order, so rules must not depend on the
            // order in which targets arrive.
            var renderers = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var r in renderers)
            {
                foreach (var m in EnumerateMaterials(r))
                    if (Matches(m)) yield return m;
            }
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                {
                    foreach (var m in EnumerateMaterials(r))
                        if (Matches(m)) yield return m;
                }
            }
        }

        private IEnumerable<Material> EnumerateMaterials(Renderer r)
        {
            // Reading sharedMaterials instead of materials avoids Unity creating a copy of each
            // material per renderer, so edits reach the shared material itself.
            var mats = r.sharedMaterials;
            // Empty slots in the array are skipped as well, so Matches never receives a null
            // material.
            if (mats == null) yield break;
            foreach (var m in mats)
                if (m != null) yield return m;
        }

        private bool Matches(Material m)
        {
            // For example, with Contains "SmokeParticleSimple" and Excludes "Shader Graphs/", a
            // shader named "Custom/SmokeParticleSimple" passes, and "Shader
            // Graphs/SmokeParticleSimple" is rejected by the second test. An empty Contains lets
            // every shader pass.
            if (m.shader == null) return false;
            if (!string.IsNullOrEmpty(Contains) && !m.shader.name.Contains(Contains)) return false;
            if (!string.IsNullOrEmpty(Excludes) && m.shader.name.Contains(Excludes)) return false;
            return true;
        }
    }

    /// <summary>Materials whose own name (Material.name) contains <see cref="Contains"/>.</summary>
    internal class MaterialsByName : Selector
    {
        /// <summary>
        /// Contains must not be null here, because string.Contains throws on a null argument. An
        /// empty string matches every material.
        /// </summary>
        public string Contains;

        public override string Describe() => $"Materials named '*{Contains}*'";

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                foreach (var m in EnumerateMaterials(r))
                    if (m.name.Contains(Contains)) yield return m;
            }
        }

        public override IEnumerable<Object> FindInScene()
        {
            var renderers = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var r in renderers)
            {
                foreach (var m in EnumerateMaterials(r))
                    if (m.name.Contains(Contains)) yield return m;
            }
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                {
                    foreach (var m in EnumerateMaterials(r))
                        if (m.name.Contains(Contains)) yield return m;
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<Material> EnumerateMaterials(Renderer r)
        {
            var mats = r.sharedMaterials;
            if (mats == null) yield break;
            foreach (var m in mats)
                if (m != null) yield return m;
        }
    }

    /// <summary>Renderers whose GameObject name contains <see cref="Contains"/>.</summary>
    internal class RenderersByName : Selector
    {
        public string Contains;
        /// <summary>Optional component type filter (e.g. "ParticleSystemRenderer"). Empty = any Renderer subclass.</summary>
        public string ComponentType;

        public override string Describe() =>
            $"Renderers named '*{Contains}*'" +
            (string.IsNullOrEmpty(ComponentType) ? "" : $" of type {ComponentType}");

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
                if (Matches(r)) yield return r;
        }

        public override IEnumerable<Object> FindInScene()
        {
            var renderers = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var r in renderers)
                if (Matches(r)) yield return r;
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                    if (Matches(r)) yield return r;
            }
        }

        private bool Matches(Renderer r)
        {
            // Only the renderer's own GameObject name is tested, not the names of its parents.
            if (!r.gameObject.name.Contains(Contains)) return false;
            // Types are compared by exact short class name, with no namespace and no inheritance.
            // For example, "Renderer" matches neither a MeshRenderer nor a ParticleSystemRenderer.
            if (!string.IsNullOrEmpty(ComponentType) && r.GetType().Name != ComponentType) return false;
            return true;
        }
    }

    /// <summary>ParticleSystems whose GameObject name contains <see cref="Contains"/>.</summary>
    internal class ParticleSystemsByName : Selector
    {
        public string Contains;

        public override string Describe() => $"ParticleSystems named '*{Contains}*'";

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            // A child whose parent matches is not included unless its own name matches too.
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
                if (ps.gameObject.name.Contains(Contains)) yield return ps;
        }

        public override IEnumerable<Object> FindInScene()
        {
            var systems = Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var ps in systems)
                if (ps.gameObject.name.Contains(Contains)) yield return ps;
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
                    if (ps.gameObject.name.Contains(Contains)) yield return ps;
            }
        }
    }

    /// <summary>GameObjects (any component, including Transform) whose name contains <see cref="Contains"/>.</summary>
    internal class GameObjectsByName : Selector
    {
        public string Contains;

        public override string Describe() => $"GameObjects named '*{Contains}*'";

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            // GetComponentsInChildren<Transform> includes the root itself. Since every GameObject
            // has a Transform, every object in the hierarchy is tested.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.gameObject.name.Contains(Contains)) yield return t.gameObject;
        }

        public override IEnumerable<Object> FindInScene()
        {
            // This scans every Transform in the loaded scenes, inactive ones included, so it costs
            // more than the component-specific searches.
            var transforms = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var t in transforms)
                if (t.gameObject.name.Contains(Contains)) yield return t.gameObject;
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    if (t.gameObject.name.Contains(Contains)) yield return t.gameObject;
            }
        }
    }

    /// <summary>Renderers that have at least one material whose name contains <see cref="Contains"/>.</summary>
    internal class RenderersByMaterialName : Selector
    {
        public string Contains;

        public override string Describe() => $"Renderers with material '*{Contains}*'";

        public override IEnumerable<Object> FindInHierarchy(GameObject root)
        {
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
                if (Matches(r)) yield return r;
        }

        public override IEnumerable<Object> FindInScene()
        {
            var renderers = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var r in renderers)
                if (Matches(r)) yield return r;
        }

        public override IEnumerable<Object> FindInAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                    if (Matches(r)) yield return r;
            }
        }

        private bool Matches(Renderer r)
        {
            // A renderer is yielded once, even if several of its materials match. For example,
            // slots "FogSurface" and "FogSurface_2" produce the renderer a single time, because
            // the loop returns on the first hit.
            var mats = r.sharedMaterials;
            if (mats == null) return false;
            foreach (var m in mats)
                if (m != null && m.name.Contains(Contains)) return true;
            return false;
        }
    }

    /// <summary>
    /// No target Object — used for actions that touch globally-shared engine state
    /// (e.g. RenderSettings.defaultReflectionProbe). The selector's <see cref="Target"/>
    /// string tells <see cref="StaticSelector"/>-aware actions which global to fix up.
    /// </summary>
    internal class StaticSelector : Selector
    {
        /// <summary>
        /// StaticSelector overrides no Find method, so it yields nothing in the scene, hierarchy
        /// and asset scopes. Its Target string reaches actions only through
        /// MutationRegistry.ApplyStatic.
        /// </summary>
        public string Target;
        public override string Describe() => $"Static target '{Target}'";
    }
}
