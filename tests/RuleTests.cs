/*
 * Tests the selection rules, the asset bundle registry, moon visibility, ambient baseline capture
 * and the lava bubble copy on small hand-built inputs. The selectors run against one root with a
 * particle renderer and an inactive mesh. The registry is queried with missing, wrong-type and
 * empty names. The visibility theory samples the day fraction at six points.
 */
using System.Linq;
using TechnicalTweaks.Patches;
using UnityEngine;
using Xunit;

namespace TechnicalTweaks.Tests
{
    public class RuleTests : GameTest
    {
        [Fact]
        public void Selectors_MatchByNameShaderAndExactRendererType()
        {
            Load("Level_1");
            GameObject root = Make("Fx");
            var smoke = new Material(new Shader { name = "Custom/SmokeParticleSimple" }) { name = "FogSurface_A" };
            var graph = new Material(new Shader { name = "Shader Graphs/SmokeParticleSimple" }) { name = "FogSurface_B" };
            ParticleSystemRenderer vfx = Add<ParticleSystemRenderer>("Fx/VFX_Poison");
            // The null slot in the materials array must be skipped without error.
            vfx.sharedMaterials = new[] { smoke, graph, null };
            MeshRenderer mesh = Add<MeshRenderer>("Fx/VFX_Mesh");
            mesh.gameObject.SetActive(false);

            Assert.Equal(new Object[] { smoke },
                new MaterialsByShaderName { Contains = "SmokeParticleSimple", Excludes = "Shader Graphs/" }.FindInHierarchy(root));
            Assert.Equal(new Object[] { vfx },
                new RenderersByName { Contains = "VFX", ComponentType = "ParticleSystemRenderer" }.FindInHierarchy(root));
            // FindInScene also counts the inactive mesh, which gives 2.
            Assert.Equal(2, new RenderersByName { Contains = "VFX" }.FindInScene().Count());
            // ComponentType matches the exact type, so the base name Renderer finds nothing.
            Assert.Empty(new RenderersByName { Contains = "VFX", ComponentType = "Renderer" }.FindInHierarchy(root));
            Assert.Equal(new Object[] { vfx }, new RenderersByMaterialName { Contains = "FogSurface" }.FindInHierarchy(root));
            // FindInHierarchy includes the root itself, and FindInAsset reaches the child
            // VFX_Poison.
            Assert.Equal(new Object[] { root, vfx.gameObject }, new GameObjectsByName { Contains = "Fx" }.FindInHierarchy(root)
                .Concat(new GameObjectsByName { Contains = "Poison" }.FindInAsset(root)));
            // FindInAsset on a material yields nothing for MaterialsByName, even though
            // FogSurface_A contains Fog.
            Assert.Empty(new MaterialsByName { Contains = "Fog" }.FindInAsset(smoke));
        }

        [Fact]
        public void BundleRegistry_MissingAssetsAndBundlesAreNullOrFalse()
        {
            var gameShader = new Shader { name = "Game/OnlyInTheGame" };
            // A shader that is in no bundle is still found among the shaders already loaded.
            Assert.Same(gameShader, AssetBundleRegistry.GetShader("Game/OnlyInTheGame"));
            Assert.Null(AssetBundleRegistry.GetShader("Nowhere/Shader"));
            // Skybox2 exists only as a material, so asking for a Shader of that name returns null.
            Assert.Null(AssetBundleRegistry.Get<Shader>("Skybox2"));
            Assert.Equal("Skybox2", AssetBundleRegistry.GetMaterial("Skybox2").name);
            Assert.Equal("TempleProfile2", AssetBundleRegistry.GetContaining<DayNightProfile>("TempleProfile2").name);

            Assert.False(AssetBundleRegistry.LoadBundle("no-such-bundle"));
            // An empty name returns false and logs a warning instead of throwing.
            Assert.False(AssetBundleRegistry.LoadBundle(""));
            Assert.Contains("[AssetBundleRegistry] Attempted to load a bundle with an empty file name.", Log);
            Assert.True(AssetBundleRegistry.LoadBundle("lightingasset"));
            // The loaded bundle is listed once, by name.
            Assert.Equal(new[] { "lightingasset" }, AssetBundleRegistry.LoadedBundleNames);
        }

        [Theory]
        [InlineData(0.5f, 0f)]
        [InlineData(0.8f, -1f)]
        [InlineData(0.95f, 1f)]
        [InlineData(0.05f, 1f)]
        [InlineData(0.15f, -1f)]
        [InlineData(0.3f, 0f)]
        public void MoonVisibility_RisesAtDuskIsFullAroundMidnightAndFadesByDawn(float time, float expected)
        {
            float visibility = BiomeMoonManager.GetMoonVisibility(time);
            // An expected value of -1 marks times where visibility only has to be partial, between
            // 0.01 and 0.99.
            if (expected >= 0f) Assert.Equal(expected, visibility);
            else Assert.InRange(visibility, 0.01f, 0.99f);
            // Equal edges turn the smooth step into a hard step at 0.708: 0 below it, 1 at or
            // above it.
            Assert.Equal(time < 0.708f ? 0f : 1f, TechnicalTweaksHelper.SmoothStep(0.708f, 0.708f, time));
        }

        [Fact]
        public void AmbientBaseline_IsCapturedUnscaledOnANewMoonAndVariantDigitsAreStripped()
        {
            Set(Plugin.DarkerAmbient, true);
            Set(Plugin.SkyVariant, "Expanded");
            AmbientDarknessCore.Reset();
            SkyboxController.SetLevelSeedFromHost(0f);
            Load("Level_1");
            Manager.newProfile = Game.Profile("SwampProfile2");
            Manager.dayCount = 1;
            Manager.timeOfDay = 0f;
            Shader.SetGlobalFloat("_Brightness", 1f);
            Shader.SetGlobalFloat("_AmbienceStrength", 0.4f);
            Shader.SetGlobalFloat("_AmbienceMin", 0.1f);
            Frames();
            // Several midnight cycles on a new moon must leave the globals as set, because the
            // baseline is captured before any scaling.
            for (int i = 0; i < 3; i++) Manager.UpdateCycle();
            Assert.Equal(0.4f, Shader.GetGlobalFloat("_AmbienceStrength"), 4);
            Assert.Equal(0.1f, Shader.GetGlobalFloat("_AmbienceMin"), 4);

            // SwampProfile2 loses its digit, so Swamp's targets apply. Worked numbers: 0.5 /
            // (128/255) ≈ 0.996, the Lerp gives ≈ 0.998, and 0.2 times that ≈ 0.1996.
            Manager.timeOfDay = 6f;
            Manager.UpdateCycle();
            // Swamp's dusk minimum, scaled by the new moon's factor just under the alpha threshold.
            Assert.Equal(0.2f * Mathf.Lerp(0.5f, 1f, 0.5f / (128f / 255f)), Shader.GetGlobalFloat("_AmbienceMin"), 4);
        }

        [Fact]
        public void LavaBubblesOnPlane_FindsItsSourceByNameAndWarnsWithoutAPlane()
        {
            Load("Level_1");
            Add<ParticleSystem>("Elsewhere/Lava Bubbles/Bubbles");
            Make("Elsewhere/RisingLava/Plane");
            Frames();
            // A Plane directly under Elsewhere/RisingLava is not accepted as the destination, and
            // only a warning is logged.
            Assert.Contains("[LavaBubblesOnPlane] Destination 'Plane' not found", Log);

            Load("Level_1");
            Add<ParticleSystem>("Elsewhere/Lava Bubbles/Bubbles");
            GameObject plane = Make("Elsewhere/Lava/Pool/RisingLava/Plane");
            Frames();
            // Under the longer Lava/Pool/RisingLava path the copy appears, with its source found
            // only by the Lava Bubbles/Bubbles name.
            Assert.NotNull(plane.transform.Find("TT_LavaBubblesOnPlane"));
        }
    }
}
