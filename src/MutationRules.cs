/*
 * Registers the mod's two rules once the asset bundle is available. Each registration first looks
 * up its shader in the bundle. When that lookup fails it skips only its own rule, so one missing
 * shader leaves the other rule in place. Calling RegisterAll twice would register each rule twice,
 * because the registry keeps duplicates.
 */
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>
    /// Central place where mutation rules are registered. Drop your `Mutation.X(...).Y()` chains in
    /// here (or in additional files calling MutationRegistry.Add from RegisterAll) and they'll be
    /// applied automatically at the right moments.
    /// </summary>
    static class MutationRules
    {
        public static void RegisterAll()
        {
            if (!AssetBundleRegistry.IsLoaded)
            {
                if (MutationsConsts.DebugMode)
                    Plugin.Log.LogInfo("[MutationRules] Bundle not loaded; skipping rule registration.");
                return;
            }

            RegisterSmokeParticle();
            RegisterFog();
        }

        /// <summary>
        /// Replace the vanilla smoke-particle shader with our SmokeParticleSimpleURP
        /// variant and override _ShadowStr to 0.48. Shader Graph materials are
        /// excluded from the replacement.
        /// </summary>
        private static void RegisterSmokeParticle()
        {
            var smoke = AssetBundleRegistry.GetShader("SmokeParticleSimpleURP");
            if (smoke == null)
            {
                Plugin.Log.LogWarning("[MutationRules] 'SmokeParticleSimpleURP' not found.");
                return;
            }

            // Shader names that contain "SmokeParticleSimple" match, unless they also contain
            // "Shader Graphs/". The _ShadowStr override is appended after the swap, so it is set
            // on the material once it already uses the new shader.
            Mutation.ReplaceShader("SmokeParticleSimple", smoke)
                .ExcludeShaderNameContaining("Shader Graphs/")
                .WithOverride("_ShadowStr", 0.48f)
                .Register();
        }

        /// <summary>
        /// Swap the shader on FogSurface materials for our shadow-aware
        /// FogSurfaceShadowedV2 variant, keeping the render queue.
        /// </summary>
        private static void RegisterFog()
        {
            var fog = AssetBundleRegistry.GetShader("FogSurfaceShadowedV2");
            if (fog == null)
            {
                Plugin.Log.LogWarning("[MutationRules] 'FogSurfaceShadowedV2' not found.");
                return;
            }

            // Matching is by material name, not by shader name. Any material whose name contains
            // "FogSurface" gets the new shader, whatever shader it had before.
            Mutation.AccessMaterial("FogSurface")
                .SetShader(fog)
                .Register();
        }
    }
}
