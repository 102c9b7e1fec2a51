/*
 * Each factory method builds a Rule from a selector and, for replacements, a first action, then
 * returns a builder. Each chained builder call appends one more action to that same Rule. Register
 * adds the rule to MutationRegistry, while AsRule returns it without registering it. Actions run
 * in the order they were appended, so a replacement action always comes before its overrides.
 * Builders hold references to the Rule, the selector and the action, so calls made after Register
 * still change the registered rule.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace TechnicalTweaks
{
    /// <summary>
    /// Fluent entry points for building rules. Each factory picks a selector,
    /// wraps it in a Rule and returns a builder for adding actions.
    /// </summary>
    internal static class Mutation
    {
        /// <summary>
        /// The selector yields Material objects whose shader name contains the substring, so the
        /// swap acts on shared materials instead of on individual renderers. replacement?.name
        /// keeps the rule name buildable when the shader is null, but the null is still passed on
        /// to the action.
        /// </summary>
        public static ReplaceBuilder ReplaceShader(string shaderNameContains, Shader replacement)
        {
            var selector = new MaterialsByShaderName { Contains = shaderNameContains };
            var rule = new Rule($"ReplaceShader('{shaderNameContains}' → '{replacement?.name}')", selector);
            // PreserveRenderQueue is always true for this factory, while AccessBuilder.SetShader
            // lets the caller choose.
            rule.With(new SetShaderAction { Target = replacement, PreserveRenderQueue = true });
            return new ReplaceBuilder(rule, selector);
        }

        /// <summary>
        /// Matching is done on the renderer's GameObject name, so the action receives Renderer
        /// objects, not Materials.
        /// </summary>
        public static ReplaceBuilder ReplaceMaterial(string rendererNameContains, Material replacement)
        {
            var selector = new RenderersByName { Contains = rendererNameContains };
            var rule = new Rule($"ReplaceMaterial('{rendererNameContains}' → '{replacement?.name}')", selector);
            rule.With(new SetMaterialAction { Target = replacement, PreserveRenderQueue = true });
            return new ReplaceBuilder(rule, selector);
        }

        /// <summary>
        /// This uses the same selector and action as ReplaceMaterialByName below. The two differ
        /// only in the Name text the rule is logged with.
        /// </summary>
        public static ReplaceBuilder ReplaceMaterialByMaterialName(string materialNameContains, Material replacement)
        {
            var selector = new RenderersByMaterialName { Contains = materialNameContains };
            var rule = new Rule($"ReplaceMaterial('{materialNameContains}' → '{replacement?.name}')", selector);
            rule.With(new SetMaterialAction { Target = replacement, PreserveRenderQueue = true });
            return new ReplaceBuilder(rule, selector);
        }

        public static ReplaceBuilder ReplaceMaterialByName(string materialNameContains, Material replacement)
        {
            var selector = new RenderersByMaterialName { Contains = materialNameContains };
            var rule = new Rule($"ReplaceMaterialByName('{materialNameContains}' → '{replacement?.name}')", selector);
            rule.With(new SetMaterialAction { Target = replacement, PreserveRenderQueue = true });
            return new ReplaceBuilder(rule, selector);
        }

        /// <summary>
        /// Starts with no actions, so a rule registered without any Set call matches materials but
        /// changes nothing. It selects Material objects taken from sharedMaterials, so every
        /// renderer that shares a matched material sees the change.
        /// </summary>
        public static AccessBuilder AccessMaterial(string materialNameContains)
        {
            var selector = new MaterialsByName { Contains = materialNameContains };
            var rule = new Rule($"AccessMaterial('{materialNameContains}')", selector);
            return new AccessBuilder(rule);
        }

        /// <summary>
        /// componentType is compared with the renderer's exact runtime class name, for example
        /// "ParticleSystemRenderer". When it is null, any renderer whose name matches qualifies.
        /// </summary>
        public static AccessBuilder AccessRenderer(string rendererNameContains, string componentType = null)
        {
            var selector = new RenderersByName { Contains = rendererNameContains, ComponentType = componentType };
            var rule = new Rule($"AccessRenderer('{rendererNameContains}')", selector);
            return new AccessBuilder(rule);
        }

        /// <summary>
        /// Yields the ParticleSystem components themselves, not their renderers, so actions here
        /// receive ParticleSystem objects.
        /// </summary>
        public static AccessBuilder AccessParticleSystem(string gameObjectNameContains)
        {
            var selector = new ParticleSystemsByName { Contains = gameObjectNameContains };
            var rule = new Rule($"AccessParticleSystem('{gameObjectNameContains}')", selector);
            return new AccessBuilder(rule);
        }

        /// <summary>
        /// Every GameObject whose name contains the substring becomes a parent for its own copy of
        /// the prefab. The single action is handed to the builder so that placement can be set
        /// after construction.
        /// </summary>
        public static InstantiateBuilder InstantiatePrefab(string parentNameContains, GameObject prefab)
        {
            var selector = new GameObjectsByName { Contains = parentNameContains };
            var rule = new Rule($"InstantiatePrefab('{prefab?.name}') under '*{parentNameContains}*'", selector);
            var action = new InstantiatePrefabAction { Prefab = prefab };
            rule.With(action);
            return new InstantiateBuilder(rule, action);
        }

        /// <summary>Builder for replacement rules; extra overrides are applied after the replacement.</summary>
        internal class ReplaceBuilder
        {
            private readonly Rule _rule;
            /// <summary>
            /// Kept so that ExcludeShaderNameContaining can reach the selector after the rule has
            /// been built.
            /// </summary>
            private readonly Selector _selector;

            public ReplaceBuilder(Rule rule, Selector selector)
            {
                _rule = rule;
                _selector = selector;
            }

            /// <summary>
            /// Overrides are appended after the replacement action, so they act on the target once
            /// its shader or material has already been swapped.
            /// </summary>
            public ReplaceBuilder WithOverride(string property, float value)
            {
                _rule.With(new SetFloatAction { Property = property, Value = value });
                return this;
            }

            public ReplaceBuilder WithOverride(string property, Vector4 value)
            {
                _rule.With(new SetVectorAction { Property = property, Value = value });
                return this;
            }

            public ReplaceBuilder WithOverride(string property, Color value)
            {
                _rule.With(new SetColorAction { Property = property, Value = value });
                return this;
            }

            public ReplaceBuilder WithTexture(string property, Texture value)
            {
                _rule.With(new SetTextureAction { Property = property, Value = value });
                return this;
            }

            /// <summary>Only meaningful for shader-name selectors; ignored otherwise.</summary>
            public ReplaceBuilder ExcludeShaderNameContaining(string substring)
            {
                // Only one exclude substring is stored, so a second call replaces the first.
                // Selectors of any other type are left unchanged without any warning.
                if (_selector is MaterialsByShaderName byShader) byShader.Excludes = substring;
                return this;
            }

            /// <summary>
            /// The registry does not remove duplicates. Calling Register twice therefore lists the
            /// rule twice, and each of its actions runs twice per target.
            /// </summary>
            public Rule Register()
            {
                MutationRegistry.Add(_rule);
                return _rule;
            }

            /// <summary>
            /// Returns the rule without adding it to the registry. The caller can later pass it to
            /// MutationRegistry.Add.
            /// </summary>
            public Rule AsRule() => _rule;
        }

        /// <summary>Builder for rules that modify the selected objects in place.</summary>
        internal class AccessBuilder
        {
            private readonly Rule _rule;

            public AccessBuilder(Rule rule)
            {
                _rule = rule;
            }

            public AccessBuilder SetFloat(string property, float value)
            {
                _rule.With(new SetFloatAction { Property = property, Value = value });
                return this;
            }

            public AccessBuilder SetVector(string property, Vector4 value)
            {
                _rule.With(new SetVectorAction { Property = property, Value = value });
                return this;
            }

            public AccessBuilder SetColor(string property, Color value)
            {
                _rule.With(new SetColorAction { Property = property, Value = value });
                return this;
            }

            public AccessBuilder SetTexture(string property, Texture value)
            {
                _rule.With(new SetTextureAction { Property = property, Value = value });
                return this;
            }

            public AccessBuilder SetReceiveShadows(bool value)
            {
                _rule.With(new SetReceiveShadowsAction { Value = value });
                return this;
            }

            public AccessBuilder SetParticleAlignment(ParticleSystemRenderSpace value)
            {
                _rule.With(new SetParticleAlignmentAction { Value = value });
                return this;
            }

            public AccessBuilder SetSortingOrder(int value)
            {
                _rule.With(new SetSortingOrderAction { Value = value });
                return this;
            }

            public AccessBuilder SetShadowCastingMode(ShadowCastingMode value)
            {
                _rule.With(new SetShadowCastingModeAction { Value = value });
                return this;
            }

            public AccessBuilder SetParticleStartColor(Color value)
            {
                _rule.With(new SetParticleStartColorAction { Value = value });
                return this;
            }

            /// <summary>
            /// Unlike ReplaceShader, this lets the caller turn preservation off. The default of
            /// true matches the factory.
            /// </summary>
            public AccessBuilder SetShader(Shader shader, bool preserveQueue = true)
            {
                _rule.With(new SetShaderAction { Target = shader, PreserveRenderQueue = preserveQueue });
                return this;
            }

            public Rule Register()
            {
                MutationRegistry.Add(_rule);
                return _rule;
            }

            /// <summary>
            /// enable defaults to true, so SetKeyword("X") and SetKeyword("X", true) append the
            /// same action.
            /// </summary>
            public AccessBuilder SetKeyword(string keyword, bool enable = true)
            {
                _rule.With(new SetKeywordAction { Keyword = keyword, Enable = enable });
                return this;
            }

            public Rule AsRule() => _rule;
        }

        /// <summary>Builder for rules that spawn a prefab under matching GameObjects.</summary>
        internal class InstantiateBuilder
        {
            private readonly Rule _rule;
            /// <summary>
            /// This is the same instance already stored in the rule's Actions, so the At and With
            /// methods change the action the rule will run.
            /// </summary>
            private readonly InstantiatePrefabAction _action;

            public InstantiateBuilder(Rule rule, InstantiatePrefabAction action)
            {
                _rule = rule;
                _action = action;
            }

            public InstantiateBuilder AtLocalPosition(Vector3 pos)
            {
                _action.LocalPosition = pos;
                _action.WorldSpace = false;
                return this;
            }

            /// <summary>
            /// The world position goes into the same LocalPosition field, and the WorldSpace flag
            /// tells the action how to read it. Whichever At call comes last decides both the
            /// position and the mode.
            /// </summary>
            public InstantiateBuilder AtWorldPosition(Vector3 pos)
            {
                _action.LocalPosition = pos;
                _action.WorldSpace = true;
                return this;
            }

            /// <summary>
            /// The rotation is stored apart from the WorldSpace flag, so it is kept no matter which
            /// At method is called.
            /// </summary>
            public InstantiateBuilder WithLocalRotation(Quaternion rot)
            {
                _action.LocalRotation = rot;
                return this;
            }

            public Rule Register()
            {
                MutationRegistry.Add(_rule);
                return _rule;
            }

            public Rule AsRule() => _rule;
        }
    }
}
