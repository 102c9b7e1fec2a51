/*
 * A family of small reusable actions. The actions modify materials, renderers, particle systems,
 * spawned prefabs, the skybox and fog. Each action carries its settings in public fields; a caller
 * passes candidate objects to Apply, and the action works only when the candidate has the runtime
 * type it handles and otherwise does nothing.
 * Scene-wide settings go through ApplyStatic with a target name, and Describe gives each action a
 * short label.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks
{
    // Each Action matches the candidate by type internally; non-matching runtime types are no-ops.
    abstract class Action
    {
        /// <summary>
        /// Both entry points default to no-ops, so a subclass overrides only the one it uses.
        /// </summary>
        public virtual void Apply(Object candidate) { }
        // Targets that are singletons outside the renderer hierarchy (skybox,
        // fog) don't fit the per-candidate loop -- they're applied once.
        public virtual void ApplyStatic(string target) { }
        /// <summary>
        /// Returns a short label built from the action's settings, for example
        /// SetFloat(_Glossiness=0.5).
        /// </summary>
        public abstract string Describe();
    }

    class SetShaderAction : Action
    {
        public Shader Target;
        public bool  PreserveRenderQueue = true;

        public override string Describe() => $"SetShader('{Target?.name}')";
        public override void Apply(Object candidate)
        {
            // The material itself is changed, so every renderer sharing it changes too.
            if (!(candidate is Material m)) return;
            if (Target == null) return;
            // Skip if already on the target shader. Re-setting shader resets renderQueue
            // to the shader's default.
            if (m.shader == Target) return;
            // Example: a material at queue 3000 keeps 3000 after the swap when PreserveRenderQueue
            // is true; when it is false, the material takes the new shader's default.
            int srcRenderQueue = m.renderQueue;
            string srcName = m.shader != null ? m.shader.name : "<null>";
            m.shader = Target;
            if (PreserveRenderQueue) m.renderQueue = srcRenderQueue;
            if (MutationsConsts.DebugMode)
                Plugin.Log.LogInfo($"[Mutations] SetShader on '{m.name}': '{srcName}' → '{m.shader.name}' " +
                    $"shaderId={m.shader.GetInstanceID()} " +
                    $"queue {srcRenderQueue} → {m.renderQueue} " +
                    $"supported={m.shader.isSupported}");
        }
    }

    class SetFloatAction : Action
    {
        public string Property;
        public float  Value;

        public override string Describe() => $"SetFloat({Property}={Value})";
        public override void Apply(Object candidate)
        {
            // The vector, color and texture actions follow the same pattern: only materials are
            // touched, and the property is addressed by name.
            if (candidate is Material m) m.SetFloat(Property, Value);
        }
    }

    class SetVectorAction : Action
    {
        public string  Property;
        public Vector4 Value;

        public override string Describe() => $"SetVector({Property})";
        public override void Apply(Object candidate)
        {
            if (candidate is Material m) m.SetVector(Property, Value);
        }
    }

    class SetColorAction : Action
    {
        public string Property;
        public Color  Value;

        public override string Describe() => $"SetColor({Property})";
        public override void Apply(Object candidate)
        {
            if (candidate is Material m) m.SetColor(Property, Value);
        }
    }

    class SetTextureAction : Action
    {
        public string  Property;
        public Texture Value;

        public override string Describe() => $"SetTexture({Property}='{Value?.name}')";
        public override void Apply(Object candidate)
        {
            if (candidate is Material m) m.SetTexture(Property, Value);
        }
    }

    class SetMaterialAction : Action
    {
        public Material Target;
        public bool     PreserveRenderQueue = true;

        public override string Describe() => $"SetMaterial('{Target?.name}')";
        public override void Apply(Object candidate)
        {
            if (!(candidate is Renderer r)) return;
            if (Target == null) return;

            // Capture current queue before any shader/material swap.
            int srcRenderQueue = -1;
            // Only the first slot's queue is read, then applied to every slot. Example: three
            // slots with the first at 2450 yield three clones of Target, each at 2450. A null
            // first slot leaves -1, so the clones keep Target's own queue.
            var sMats = r.sharedMaterials;
            if (sMats != null && sMats.Length > 0 && sMats[0] != null)
                srcRenderQueue = sMats[0].renderQueue;

            var newMats = new Material[r.sharedMaterials.Length];
            for (int i = 0; i < newMats.Length; i++)
            {
                // Each slot gets its own copy, so later edits to one slot reach neither Target nor
                // the other slots; the slot count stays the same.
                newMats[i] = Object.Instantiate(Target);
                if (PreserveRenderQueue && srcRenderQueue >= 0)
                    newMats[i].renderQueue = srcRenderQueue;
            }
            r.sharedMaterials = newMats;
        }
    }

    class SetShaderOnRendererAction : Action
    {
        public Shader Target;
        public bool   PreserveRenderQueue = true;

        public override string Describe() => $"SetShaderOnRenderer('{Target?.name}')";
        public override void Apply(Object candidate)
        {
            if (!(candidate is Renderer r)) return;
            if (Target == null) return;
            // Mutate shared materials in place (no Instantiate).
            var mats = r.sharedMaterials;
            // Because the shared materials themselves change, every renderer using them is
            // affected. Null slots and materials already on Target are skipped, and each material
            // keeps its own queue rather than the first slot's.
            if (mats == null) return;
            for (int i = 0; i < mats.Length; i++)
            {
                var m = mats[i];
                if (m == null) continue;
                if (m.shader == Target) continue;
                int srcRenderQueue = m.renderQueue;
                m.shader = Target;
                if (PreserveRenderQueue) m.renderQueue = srcRenderQueue;
            }
        }
    }

    class SetKeywordAction : Action
    {
        public string Keyword;
        public bool   Enable = true;

        public override string Describe() => $"{(Enable ? "Enable" : "Disable")}Keyword('{Keyword}')";
        public override void Apply(Object candidate)
        {
            if (!(candidate is Material m)) return;
            // A null or empty keyword is ignored.
            if (string.IsNullOrEmpty(Keyword)) return;
            if (Enable) m.EnableKeyword(Keyword);
            else        m.DisableKeyword(Keyword);
        }
    }

    class SetReceiveShadowsAction : Action
    {
        public bool Value;
        public override string Describe() => $"SetReceiveShadows({Value})";
        public override void Apply(Object candidate)
        {
            if (candidate is Renderer r) r.receiveShadows = Value;
        }
    }

    class SetParticleAlignmentAction : Action
    {
        public ParticleSystemRenderSpace Value;
        public override string Describe() => $"SetParticleAlignment({Value})";
        public override void Apply(Object candidate)
        {
            // Only ParticleSystemRenderer, a Renderer subtype, qualifies; other renderers are left
            // unchanged.
            if (candidate is ParticleSystemRenderer psr) psr.alignment = Value;
        }
    }

    class SetSortingOrderAction : Action
    {
        public int Value;
        public override string Describe() => $"SetSortingOrder({Value})";
        public override void Apply(Object candidate)
        {
            if (candidate is Renderer r) r.sortingOrder = Value;
        }
    }

    class SetShadowCastingModeAction : Action
    {
        public UnityEngine.Rendering.ShadowCastingMode Value;
        public override string Describe() => $"SetShadowCastingMode({Value})";
        public override void Apply(Object candidate)
        {
            if (candidate is Renderer r) r.shadowCastingMode = Value;
        }
    }

    class SetParticleStartColorAction : Action
    {
        public Color Value;
        public override string Describe() => $"SetParticleStartColor({Value})";
        public override void Apply(Object candidate)
        {
            if (candidate is ParticleSystem ps)
            {
                // ParticleSystem.main returns a module struct that forwards writes to the system,
                // so setting startColor on the local copy takes effect.
                var main = ps.main;
                main.startColor = Value;
            }
        }
    }

    class InstantiatePrefabAction : Action
    {
        public GameObject Prefab;
        public Vector3    LocalPosition;
        public Quaternion LocalRotation = Quaternion.identity;
        public bool       WorldSpace;

        public override string Describe() => $"Instantiate('{Prefab?.name}') at {(WorldSpace ? "world" : "local")} {LocalPosition}";
        public override void Apply(Object candidate)
        {
            if (Prefab == null) return;
            // Resolve parent transform from the candidate; other candidates
            // spawn the prefab without a parent.
            Transform parentTx = null;
            if (candidate is GameObject go) parentTx = go.transform;
            else if (candidate is Transform tx) parentTx = tx;
            else if (candidate is Component comp) parentTx = comp.transform;
            // A candidate that is not a GameObject or Component, such as a Material, leaves
            // parentTx null, so the prefab spawns at the scene root. Every call spawns one copy,
            // so applying the action to several candidates spawns several.
            var spawned = Object.Instantiate(Prefab, parentTx);
            // With WorldSpace set, the position is world-space even when the prefab is parented,
            // while rotation is always applied as local.
            if (WorldSpace) spawned.transform.position = LocalPosition;
            else            spawned.transform.localPosition = LocalPosition;
            spawned.transform.localRotation = LocalRotation;
        }
    }

    // RenderSettings.skybox is global Unity state -- assigned once per target,
    // candidate is ignored.
    class SetSkyboxAction : Action
    {
        public Material Skybox;

        public override string Describe() => $"SetSkybox('{Skybox?.name}')";
        public override void ApplyStatic(string target)
        {
            // Acts only for the target name Skybox and a non-null material; any other target
            // leaves the sky as it is.
            if (target == "Skybox" && Skybox != null) RenderSettings.skybox = Skybox;
        }
    }

    // RenderSettings.fog toggle.
    class SetFogEnabledAction : Action
    {
        public bool Value;
        public override string Describe() => $"SetFogEnabled({Value})";
        public override void ApplyStatic(string target)
        {
            // Only the target name Fog has an effect; a Value of false turns scene fog off.
            if (target == "Fog") RenderSettings.fog = Value;
        }
    }
}
