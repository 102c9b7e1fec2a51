/*
 * Defines the mutation actions: an abstract base whose Describe names the action for the log, plus
 * one subclass per kind of change. Per-object actions override Apply and first cast the candidate
 * to the type they edit (Material, Renderer, ParticleSystemRenderer, ParticleSystem, or anything
 * that gives a parent transform), and return silently when the cast fails. The skybox and fog
 * actions override ApplyStatic instead and act only when the target string matches their own exact
 * label. Callers set the public fields before calling Apply; beyond null checks nothing validates
 * them.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace TechnicalTweaks.Patches.Mutations
{
    /// <summary>
    /// Abstract base for a mutation that is applied to candidate objects
    /// or to static render targets.
    /// </summary>
    internal abstract class Action
    {
        /// <summary>Human-readable summary used in the log.</summary>
        public abstract string Describe();

        /// <summary>Mutate the given candidate object.</summary>
        public virtual void Apply(Object candidate)
        {
            // No-op default.
        }

        /// <summary>Mutate the given target of a non-instance type (skybox,
        /// fog, etc.).</summary>
        public virtual void ApplyStatic(string target)
        {
            // No-op default.
        }
    }

    /// <summary>
    /// Changes a material's shader to a different shader.
    /// </summary>
    internal class SetShaderAction : Action
    {
        /// <summary>
        /// When this is null, Apply changes nothing; Describe then prints an empty name, because
        /// concatenating a null string yields "".
        /// </summary>
        public Shader Target;
        /// <summary>
        /// When true, the material's render queue from before the swap is written back after it, so
        /// a custom queue set on the old material survives the shader change.
        /// </summary>
        public bool PreserveRenderQueue = true;

        public override string Describe() => "SetShader('" + (Target?.name) + "')";

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            if (material == null)
            {
                return;
            }
            if (Target == null)
            {
                return;
            }
            // Skipping a material that already uses Target keeps repeated passes from rewriting
            // the queue and logging again.
            if (material.shader == Target)
            {
                return;
            }
            // Read before the assignment, because assigning a shader can change the value
            // renderQueue reports.
            int oldQueue = material.renderQueue;
            string oldName = material.shader != null ? material.shader.name : "<null>";
            material.shader = Target;
            if (PreserveRenderQueue)
            {
                material.renderQueue = oldQueue;
            }
            // The log records the shader's instance ID and isSupported, so a swap that succeeded
            // but cannot render on this platform can be told apart from one that never happened.
            Plugin.Log.LogInfo($"[Mutations] SetShader on '{material.name}': '{oldName}' → '{material.shader.name}' " +
                $"shaderId={material.shader.GetInstanceID()} " +
                $"queue {oldQueue} → {material.renderQueue} " +
                $"supported={material.shader.isSupported}");
        }
    }

    /// <summary>
    /// Sets a material's <see cref="Material.SetFloat"/>.
    /// </summary>
    internal class SetFloatAction : Action
    {
        public string Property;
        public float Value;

        public override string Describe() => string.Format("SetFloat({0}={1})", Property, Value);

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            // The null-conditional call makes a non-material candidate a no-op. The same pattern
            // is used by the vector, color and texture setters below.
            material?.SetFloat(Property, Value);
        }
    }

    /// <summary>
    /// Sets a material's <see cref="Material.SetVector"/>.
    /// </summary>
    internal class SetVectorAction : Action
    {
        public string Property;
        public Vector4 Value;

        public override string Describe() => "SetVector(" + Property + ")";

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            material?.SetVector(Property, Value);
        }
    }

    /// <summary>
    /// Sets a material's <see cref="Material.SetColor"/>.
    /// </summary>
    internal class SetColorAction : Action
    {
        public string Property;
        public Color Value;

        public override string Describe() => "SetColor(" + Property + ")";

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            material?.SetColor(Property, Value);
        }
    }

    /// <summary>
    /// Sets a material's <see cref="Material.SetTexture"/>.
    /// </summary>
    internal class SetTextureAction : Action
    {
        public string Property;
        public Texture Value;

        public override string Describe() => "SetTexture(" + Property + "='" + (Value?.name) + "')";

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            material?.SetTexture(Property, Value);
        }
    }

    /// <summary>
    /// Replaces a Renderer's material set with fresh instances of the
    /// target material.
    /// </summary>
    internal class SetMaterialAction : Action
    {
        public Material Target;
        public bool PreserveRenderQueue = true;

        public override string Describe() => "SetMaterial('" + (Target?.name) + "')";

        public override void Apply(Object candidate)
        {
            Renderer renderer = candidate as Renderer;
            if (renderer == null)
            {
                return;
            }
            if (Target == null)
            {
                return;
            }

            // -1 means "no usable first material". Only slot 0's queue is sampled and then applied
            // to every slot: for shared materials with queues 3000 and 2450, both new instances
            // get 3000.
            int oldQueue = -1;
            Material[] oldShared = renderer.sharedMaterials;
            if (oldShared != null && oldShared.Length > 0 && oldShared[0] != null)
            {
                oldQueue = oldShared[0].renderQueue;
            }

            // The new array matches the renderer's slot count, so every submesh still gets a
            // material. A renderer with zero slots ends up with an empty array and no clones.
            Material[] materials = new Material[renderer.sharedMaterials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                // Each slot gets its own clone of Target, so later edits to one renderer's
                // material touch neither Target nor the other slots.
                materials[i] = Object.Instantiate(Target);
                if (PreserveRenderQueue && oldQueue >= 0)
                {
                    materials[i].renderQueue = oldQueue;
                }
            }
            // sharedMaterials returns a copy of the array, so the new set only takes effect when
            // the whole array is assigned back.
            renderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// Sets a different shader on each of a Renderer's existing shared
    /// materials.
    /// </summary>
    internal class SetShaderOnRendererAction : Action
    {
        public Shader Target;
        public bool PreserveRenderQueue = true;

        public override string Describe() => "SetShaderOnRenderer('" + (Target?.name) + "')";

        public override void Apply(Object candidate)
        {
            Renderer renderer = candidate as Renderer;
            if (renderer == null)
            {
                return;
            }
            if (Target == null)
            {
                return;
            }

            // Unlike SetMaterialAction, this edits the existing shared material objects in place,
            // so every renderer using those materials sees the new shader and the array needs no
            // reassignment.
            Material[] materials = renderer.sharedMaterials;
            if (materials == null)
            {
                return;
            }

            for (int i = 0; i < materials.Length; i++)
            {
                Material mat = materials[i];
                // Empty material slots are skipped, not treated as errors.
                if (mat == null)
                {
                    continue;
                }
                if (mat.shader == Target)
                {
                    continue;
                }
                // Each material keeps its own queue; for a renderer whose materials have queues
                // 2000 and 3000, each gets its own value back after the swap.
                int oldQueue = mat.renderQueue;
                mat.shader = Target;
                if (PreserveRenderQueue)
                {
                    mat.renderQueue = oldQueue;
                }
            }
        }
    }

    /// <summary>
    /// Enables or disables a shader keyword on a material.
    /// </summary>
    internal class SetKeywordAction : Action
    {
        public string Keyword;
        public bool Enable = true;

        public override string Describe() => (Enable ? "Enable" : "Disable") + "Keyword('" + Keyword + "')";

        public override void Apply(Object candidate)
        {
            Material material = candidate as Material;
            if (material == null)
            {
                return;
            }
            // A null or empty keyword turns the action into a no-op rather than passing it to
            // Unity.
            if (string.IsNullOrEmpty(Keyword))
            {
                return;
            }
            // The keyword is toggled on this material object only; other materials using the same
            // shader are unaffected.
            if (Enable)
            {
                material.EnableKeyword(Keyword);
            }
            else
            {
                material.DisableKeyword(Keyword);
            }
        }
    }

    /// <summary>
    /// Sets Renderer.receiveShadows.
    /// </summary>
    internal class SetReceiveShadowsAction : Action
    {
        public bool Value;

        public override string Describe() => string.Format("SetReceiveShadows({0})", Value);

        public override void Apply(Object candidate)
        {
            Renderer renderer = candidate as Renderer;
            if (renderer != null)
            {
                renderer.receiveShadows = Value;
            }
        }
    }

    /// <summary>
    /// Sets the ParticleSystemRenderer.alignment.
    /// </summary>
    internal class SetParticleAlignmentAction : Action
    {
        public ParticleSystemRenderSpace Value;

        public override string Describe() => string.Format("SetParticleAlignment({0})", Value);

        public override void Apply(Object candidate)
        {
            // ParticleSystemRenderer derives from Renderer, so plain Renderer candidates fail this
            // cast and are ignored.
            ParticleSystemRenderer renderer = candidate as ParticleSystemRenderer;
            if (renderer != null)
            {
                renderer.alignment = Value;
            }
        }
    }

    /// <summary>
    /// Sets Renderer.sortingOrder.
    /// </summary>
    internal class SetSortingOrderAction : Action
    {
        public int Value;

        public override string Describe() => string.Format("SetSortingOrder({0})", Value);

        public override void Apply(Object candidate)
        {
            Renderer renderer = candidate as Renderer;
            if (renderer != null)
            {
                renderer.sortingOrder = Value;
            }
        }
    }

    /// <summary>
    /// Sets Renderer.shadowCastingMode.
    /// </summary>
    internal class SetShadowCastingModeAction : Action
    {
        public ShadowCastingMode Value;

        public override string Describe() => string.Format("SetShadowCastingMode({0})", Value);

        public override void Apply(Object candidate)
        {
            Renderer renderer = candidate as Renderer;
            if (renderer != null)
            {
                renderer.shadowCastingMode = Value;
            }
        }
    }

    /// <summary>
    /// Sets a ParticleSystem's startColor through its main module.
    /// </summary>
    internal class SetParticleStartColorAction : Action
    {
        public Color Value;

        public override string Describe() => string.Format("SetParticleStartColor({0})", Value);

        public override void Apply(Object candidate)
        {
            ParticleSystem system = candidate as ParticleSystem;
            if (system == null)
            {
                return;
            }
            // main returns a struct that writes through to the system; it must be held in a local,
            // because assigning a member directly on the returned value does not compile in C#.
            ParticleSystem.MainModule main = system.main;
            // The Color converts implicitly to a constant MinMaxGradient, which replaces any
            // gradient or random-color start setting.
            main.startColor = Value;
        }
    }

    /// <summary>
    /// Spawns a prefab as a child of the candidate (parent transform)
    /// at an offset.
    /// </summary>
    internal class InstantiatePrefabAction : Action
    {
        public GameObject Prefab;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation = Quaternion.identity;
        public bool WorldSpace;

        public override string Describe() => string.Format(
            "Instantiate('{0}') at {1} {2}",
            Prefab?.name,
            WorldSpace ? "world" : "local",
            LocalPosition);

        public override void Apply(Object candidate)
        {
            if (Prefab == null)
            {
                return;
            }

            // parent stays null for candidates that are neither GameObject nor Component, such as
            // a Material, and the prefab is then spawned at the scene root.
            Transform parent = null;
            // GameObject is not a Component, so it needs its own check before the Component
            // branches.
            GameObject gameObject = candidate as GameObject;
            if (gameObject != null)
            {
                parent = gameObject.transform;
            }
            else if (candidate is Transform tr)
            {
                parent = tr;
            }
            else if (candidate is Component component)
            {
                parent = component.transform;
            }

            // With a parent given, the clone is created as its child, so localPosition below is
            // measured from the candidate's transform.
            GameObject spawned = Object.Instantiate(Prefab, parent);
            if (WorldSpace)
            {
                // In world-space mode, the field named LocalPosition is used as an absolute world
                // position.
                spawned.transform.position = LocalPosition;
            }
            else
            {
                spawned.transform.localPosition = LocalPosition;
            }
            // Rotation is always set locally, whatever WorldSpace says, so it stays relative to
            // the parent when there is one.
            spawned.transform.localRotation = LocalRotation;
        }
    }

    /// <summary>
    /// Replaces RenderSettings.skybox.
    /// </summary>
    internal class SetSkyboxAction : Action
    {
        public Material Skybox;

        public override string Describe() => "SetSkybox('" + (Skybox?.name) + "')";

        public override void ApplyStatic(string target)
        {
            // The label must equal "Skybox" exactly (a case-sensitive ordinal comparison), and a
            // null Skybox leaves the current skybox in place.
            if (target == "Skybox" && Skybox != null)
            {
                RenderSettings.skybox = Skybox;
            }
        }
    }

    /// <summary>
    /// Toggles RenderSettings.fog.
    /// </summary>
    internal class SetFogEnabledAction : Action
    {
        public bool Value;

        public override string Describe() => string.Format("SetFogEnabled({0})", Value);

        public override void ApplyStatic(string target)
        {
            // Only the exact label "Fog" applies; Value both enables and disables fog, so false
            // actively turns it off.
            if (target == "Fog")
            {
                RenderSettings.fog = Value;
            }
        }
    }
}
