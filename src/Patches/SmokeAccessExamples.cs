using TechnicalTweaks.Patches.Mutations;

namespace TechnicalTweaks.Patches
{
    /// <summary>
    /// Usage examples for the scene object access API.
    ///
    /// AccessMaterial("MatName")       - Find a material by name
    /// AccessRenderer(name, type)      - Access a renderer on a named object
    /// </summary>
    internal static class SmokeAccessExamples
    {
        public static void Register()
        {
            Mutation.AccessMaterial("SporeSmoke").SetFloat("_Opacity", 0.1f).Register();
            Mutation.AccessRenderer("VFX_PoisonExplo", "ParticleSystemRenderer").SetReceiveShadows(true).Register();
        }
    }
}
