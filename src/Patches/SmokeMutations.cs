using TechnicalTweaks.Patches.Mutations;
using UnityEngine;

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Replaces the stock <c>SmokeParticleSimple</c> shader with the custom
    /// <c>SmokeParticleSimpleURP</c> shader from the loaded asset bundles,
    /// leaving Shader Graph shaders alone and overriding <c>_ShadowStr</c>.
    /// </summary>
    internal static class SmokeMutations
    {
        public const string TargetShaderName = "SmokeParticleSimpleURP";

        /// <summary>
        /// Holds the loaded shader reference so the patch can verify the
        /// shader is available before registering.
        /// </summary>
        public static Shader CustomSmokeShader { get; private set; }

        public static void Register()
        {
            CustomSmokeShader = AssetBundleRegistry.GetShader(TargetShaderName);
            if (CustomSmokeShader == null)
            {
                return;
            }

            Mutation.ReplaceShader("SmokeParticleSimple", CustomSmokeShader)
                .ExcludeShaderNameContaining("Shader Graphs/")
                .WithOverride("_ShadowStr", 0.48f)
                .Register();
        }
    }

    /// <summary>
    /// Swaps the shader of fog surface materials for the replacement
    /// shader shipped in the asset bundles.
    /// </summary>
    internal static class FogSurfaceMutations
    {
        public const string ReplacementShaderName = "FogSurfaceShadowedV2";
        public const string FogMaterialNameContains = "FogSurface";
        public const string SurfaceTypeTransparentKeyword = "_SURFACE_TYPE_TRANSPARENT";

        public static Shader ReplacementShader { get; private set; }

        public static void RegisterShaderRule()
        {
            ReplacementShader = AssetBundleRegistry.GetShader(ReplacementShaderName);
            if (ReplacementShader == null)
            {
                return;
            }

            // Replaces the stock fog shader.
            Mutation.AccessMaterial(FogMaterialNameContains)
                .SetShader(ReplacementShader, true)
                .Register();
        }
    }
}
