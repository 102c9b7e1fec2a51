/*
 * Tests the lights the plugin gives the game's items. Each test adds a campfire, candle, lantern,
 * jetpack, flare or nap berry to a freshly loaded Level_1. It then runs frames or calls the item's
 * own methods, and checks the light that appears, its settings, and how it follows the item's
 * state. The constructor turns ItemLight on, and GameTest puts it back after each test. That lets
 * a test switch the option off partway and check that later items get no light, or that an
 * existing one is left dark.
 */
using System.Collections.Generic;
using System.Linq;
using Peak;
using Photon.Pun;
using TechnicalTweaks.Patches;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace TechnicalTweaks.Tests
{
    public class ItemLightTests : GameTest
    {
        /// <summary>
        /// The option is set before the scene loads and the first frame runs, so anything the
        /// plugin does on load or in that frame already sees it on.
        /// </summary>
        public ItemLightTests()
        {
            Set(Plugin.ItemLight, true);
            Load("Level_1");
            Frames();
        }

        [Fact]
        public void CampfireGlow_FlickersWhileStokedAndGoesOffOtherwise()
        {
            Campfire fire = Add<Campfire>("Campfire");
            Frames();
            // An unlit fire has no glow object yet; it is expected only once the fire is stoked.
            Assert.Null(fire.transform.Find("TT_CampfireGlow"));

            fire.state = Campfire.FireState.Stoked;
            Frames();
            Light glow = fire.transform.Find("TT_CampfireGlow").GetComponent<Light>();
            Assert.Equal((new Color(1f, 0.6f, 0f, 1f), 15f, LightShadows.Soft), (glow.color, glow.range, glow.shadows));
            Assert.NotNull(glow.GetComponent<AdvancedLightFlicker>());
            // Twenty tenth-second frames: every value must stay within 10 ± 1, and the values must
            // differ, so a steady 10 would fail.
            List<float> seen = Intensities(glow, 20);
            Assert.All(seen, i => Assert.InRange(i, 9f - 1e-4f, 11f + 1e-4f));
            Assert.True(seen.Distinct().Count() > 1);

            fire.state = Campfire.FireState.Off;
            Frames();
            Assert.False(glow.enabled);
            // Counting inactive children too, the glow must still be the only Light, so turning
            // the fire off disables it rather than replacing it.
            Assert.Single(fire.GetComponentsInChildren<Light>(true));
        }

        [Fact]
        public void CandleLight_FollowsTheAwakeFieldAndTheOption()
        {
            Candle candle = Add<Candle>("Candle");
            candle.fireParticle = Add<ParticleSystem>("Candle/Fire");
            candle.awakeField = Make("Candle/Field");
            Frames();
            // The light is looked for on the Fire particle child, not on the candle itself.
            Light light = candle.fireParticle.GetComponent<Light>();
            Assert.Equal((new Color(0.6f, 0.1f, 1f), 6f, true), (light.color, light.intensity, light.enabled));

            candle.awakeField.SetActive(false);
            Frames();
            // Turning off the awake field must both zero the intensity and disable the light.
            Assert.Equal((0f, false), (light.intensity, light.enabled));

            Set(Plugin.ItemLight, false);
            Candle dark = Add<Candle>("Dark Candle");
            Frames();
            Assert.Null(dark.GetComponent<Light>());
        }

        [Fact]
        public void Lantern_RestoresItsIntensityAndSetsUpShadowsOnce()
        {
            GameObject go = Make("Lantern");
            // The lantern is built inactive so lanternLight can be assigned and zeroed before the
            // object turns on; lightIntensity must still come out as 10.
            go.SetActive(false);
            Lantern lantern = go.AddComponent<Lantern>();
            lantern.lanternLight = Add<Light>("Lantern/Light");
            lantern.lanternLight.intensity = 0f;
            go.SetActive(true);
            Assert.Equal(10f, lantern.lightIntensity);

            Frames();
            Light light = lantern.lanternLight;
            Assert.Equal((10f, LightShadows.Soft, 0.85f, 16f), (light.intensity, light.shadows, light.shadowStrength, light.range));
            Assert.True(light.GetComponent<UniversalAdditionalLightData>().usePipelineSettings);

            // A range changed after the first setup must survive the next frame, so the shadow and
            // range setup is not reapplied every frame.
            light.range = 5f;
            Frames();
            Assert.Equal(5f, light.range);

            Set(Plugin.ItemLight, false);
            // With the option off, a zeroed intensity stays at zero.
            light.intensity = 0f;
            Frames();
            Assert.Equal(0f, light.intensity);
        }

        [Fact]
        public void JetpackLight_FollowsTheJetpackAndTheOption()
        {
            Jetpack jetpack = Add<Jetpack>("Jetpack");
            jetpack.jetpackParticles = Add<ParticleSystem>("Jetpack/Thrust");
            // No frame runs here, so the light must exist right after ActivateJetpack, under the
            // particle child.
            jetpack.ActivateJetpack();
            Light light = jetpack.jetpackParticles.transform.Find("JetpackThrusterLight").GetComponent<Light>();
            Assert.Equal((true, 8f, new Color(0.3f, 0.6f, 1f, 1f)), (light.enabled, light.intensity, light.color));

            jetpack.ForceStopJetpack();
            Assert.Equal((false, 0f), (light.enabled, light.intensity));

            // The second activation follows a stop with the option still on. With the option then
            // off, the third must leave the light off, and Assert.Single shows no second light was
            // made.
            jetpack.ActivateJetpack();
            Set(Plugin.ItemLight, false);
            jetpack.ActivateJetpack();
            Assert.Equal((false, 0f), (light.enabled, light.intensity));
            Assert.Single(jetpack.GetComponentsInChildren<Light>(true));

            Jetpack other = Add<Jetpack>("Other Jetpack");
            // This jetpack has no jetpackParticles assigned, and it must get no thruster light.
            other.ActivateJetpack();
            Assert.Null(other.transform.Find("JetpackThrusterLight"));
        }

        [Fact]
        public void FlareSmoke_GetsOneFlickeringLightInTheFlaresColour()
        {
            Flare flare = Add<Flare>("Flare");
            flare.flareColor = new Color(1f, 0.2f, 0.1f, 1f);
            ParticleSystem smoke = Add<ParticleSystem>("Flare/VFX_FlareSmoke/Particle System");
            smoke.Play();
            flare.EnableFlareVisuals();
            // The second call lets Assert.Single show that repeating EnableFlareVisuals adds no
            // second light.
            flare.EnableFlareVisuals();

            Light light = Assert.Single(smoke.GetComponentsInChildren<Light>(true));
            Assert.Equal(("FlareLightSource", flare.flareColor, true), (light.name, light.color, light.enabled));
            List<float> seen = Intensities(light, 20);
            // The bounds are 0.4 and 1.3 times 12, that is 4.8 to 15.6.
            Assert.All(seen, i => Assert.InRange(i, 12f * 0.4f - 1e-4f, 12f * 1.3f + 1e-4f));
            Assert.True(seen.Distinct().Count() > 1);

            smoke.Stop();
            Frames();
            Assert.False(light.enabled);

            Set(Plugin.ItemLight, false);
            ParticleSystem other = Add<ParticleSystem>("Flare 2/VFX_FlareSmoke/Particle System");
            // The call is made on the first flare while the new smoke sits under Flare 2; with the
            // option off, the new smoke must get no light.
            flare.EnableFlareVisuals();
            Assert.Empty(other.GetComponentsInChildren<Light>(true));
        }

        [Fact]
        public void NapBerries_PulseBesideTheirSoundAndGlowWhenSpawned()
        {
            GameObject berry = Make("Pivot/FakeNapBerry");
            // The berry and a sibling holding SFX_PlayOneShot share the Pivot parent; after one
            // frame the berry must carry the pulsing light.
            Add<SFX_PlayOneShot>("Pivot/Sound");
            Frames();
            Light pulse = berry.GetComponent<Light>();
            Assert.Equal((new Color(0.9128f, 0.3774f, 1f, 1f), 15f, LightShadows.Soft), (pulse.color, pulse.range, pulse.shadows));
            // Sixty tenth-second frames are six seconds; the pulse must stay within 0 to 6 and
            // swing by more than 1.
            List<float> seen = Intensities(pulse, 60);
            Assert.All(seen, i => Assert.InRange(i, 0f, 6f));
            Assert.True(seen.Max() - seen.Min() > 1f);

            GameObject spawned = Make("NapBerry(Clone)");
            // This berry counts as instantiated at runtime and must get a steady light as soon as
            // its Item is added, with no frame run. The placed berry below lacks that flag and
            // must get none.
            spawned.AddComponent<PhotonView>().isRuntimeInstantiated = true;
            spawned.AddComponent<Item>();
            Light steady = spawned.GetComponent<Light>();
            Assert.Equal((3f, 3f, LightShadows.None), (steady.intensity, steady.range, steady.shadows));

            GameObject placed = Make("NapBerry");
            placed.AddComponent<PhotonView>();
            placed.AddComponent<Item>();
            Assert.Null(placed.GetComponent<Light>());

            Set(Plugin.ItemLight, false);
            GameObject dark = Make("Other/Pivot/FakeNapBerry");
            Add<SFX_PlayOneShot>("Other/Pivot/Sound");
            Frames();
            Assert.Null(dark.GetComponent<Light>());
        }
    }
}
