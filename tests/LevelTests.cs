/*
 * Loads test scenes, builds only the hierarchy paths each level tweak looks for, runs frames and
 * checks the lights, particle systems, zones and day-night values those tweaks leave behind.
 * Several tests call StartAgain or load a second time to show that work is done only once and is
 * skipped when its option is off. Progress builds a four-point progress handler and Reach moves
 * it. The biome-dependent tests use these two to select the moon light settings and the held time
 * of day.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TechnicalTweaks.Patches;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace TechnicalTweaks.Tests
{
    public class LevelTests : GameTest
    {
        /// <summary>
        /// Hierarchy paths the tweaks match: Caldera and Temple are prefixes for child paths, and
        /// Plane is the rising-lava plane that receives both the copied bubbles and the kiln light.
        /// </summary>
        private const string Caldera = "Map/Biome_4/Caldera/Volcano/Caldera_Segment";
        private const string Plane = "Map/Biome_4/Caldera/Volcano/Volcano_Segment/Mechanics/RisingLava/Lava/Plane";
        private const string Temple = "Map/Biome_4/Gloom/Temple_Segment";

        /// <summary>A progress handler whose points are SHORE, "Beach Camp" (Shore), THE KILN (Caldera) and MESA.</summary>
        private static MountainProgressHandler Progress()
        {
            MountainProgressHandler progress = Add<MountainProgressHandler>("GAME/Progress");
            progress.progressPoints = new[]
            {
                new MountainProgressHandler.ProgressPoint { title = "SHORE", biome = Biome.BiomeType.Shore },
                new MountainProgressHandler.ProgressPoint { title = "Beach Camp", biome = Biome.BiomeType.Shore },
                new MountainProgressHandler.ProgressPoint { title = "THE KILN", biome = Biome.BiomeType.Caldera },
                new MountainProgressHandler.ProgressPoint { title = "MESA", biome = Biome.BiomeType.Mesa },
            };
            return progress;
        }

        /// <summary>Jumps to a segment, by way of another one, so that the biome is read anew.</summary>
        private static void Reach(MountainProgressHandler progress, int segment)
        {
            // Segment 0 detours through 1 and any other segment detours through 0, so the second
            // jump always lands on a different segment from the first.
            progress.JumpToSegment(segment == 0 ? 1 : 0);
            progress.JumpToSegment(segment);
        }

        [Fact]
        public void Crucible_ParticlesGetOneOrangeLightWhenTheOptionIsOn()
        {
            Set(Plugin.CitadelLightTweaks, true);
            Load("Level_1");
            // Only the Crucible particle system should gain a light; the Forge one is a near-miss
            // path that must stay dark.
            GameObject fire = Make("Map/Crucible/Particle System");
            GameObject stray = Make("Map/Forge/Particle System");
            Frames();
            // Assert.Single after StartAgain shows the orange light is not added a second time.
            StartAgain();
            Light light = Assert.Single(fire.GetComponents<Light>());
            Assert.Equal((5f, 300f, new Color(1f, 0.58f, 0f, 1f)), (light.intensity, light.range, light.color));
            Assert.Null(stray.GetComponent<Light>());

            // With the option off, a fresh load must leave the Crucible particles without any
            // light.
            Set(Plugin.CitadelLightTweaks, false);
            Load("Level_1");
            fire = Make("Map/Crucible/Particle System");
            Frames();
            Assert.Null(fire.GetComponent<Light>());
        }

        [Fact]
        public void FinalCutscene_RetunesTheZoneAndWarnsOfMissingParts()
        {
            Load("Level_1");
            GameObject zone = Make("Map/Peak/SpecialDay Peak FinalCutscene");
            SpecialDayZone sdz = zone.AddComponent<SpecialDayZone>();
            Light sun = Add<Light>("Map/Peak/SpecialDay Peak FinalCutscene/Rig/Directional Light");
            // The zone is deactivated before any frame runs, so the retuning has to reach inactive
            // objects.
            zone.SetActive(false);
            Frames();
            Assert.Equal(LightShadows.Soft, sun.shadows);
            Assert.Equal((new Color(0.6695f, 0.4248f, 0.7717f, 1f), 3f, 3f), (sdz.specialSunColor, sdz.nightLightIntensity, sdz.daylLightIntensity));

            // A bare root-level object with neither the Rig light nor the component must give one
            // warning per missing part instead of failing.
            Load("Level_1");
            Make("SpecialDay Peak FinalCutscene");
            Frames();
            Assert.Contains("[FinalSceneFix] Could not find 'Directional Light' child", Log);
            Assert.Contains("[FinalSceneFix] 'SpecialDay Peak FinalCutscene' has no SpecialDayZone component", Log);
        }

        [Fact]
        public void Nadir_GreysTheVoidDayAndLightsTheGateMoon()
        {
            // In the Airport scene the void zone and the gate moon are matched by their root
            // names.
            Load("Airport");
            SpecialDayZone voidDay = Add<SpecialDayZone>("Void special day");
            Light dir = Add<Light>("Void special day/Directional Light");
            GameObject moon = Make("Peak Gate Moon");
            Frames();
            Assert.Equal((LightShadows.Soft, new Color(0.5f, 0.5f, 0.5f, 1f)), (dir.shadows, voidDay.specialSunColor));
            Light light = moon.GetComponent<Light>();
            Assert.Equal((12f, 20f, new Color(1f, 0.6016f, 0.3f, 1f), LightShadows.Soft), (light.intensity, light.range, light.color, light.shadows));
            // Low soft-shadow quality is read from the URP additional light data on the moon
            // object.
            Assert.Equal(SoftShadowQuality.Low, moon.GetComponent<UniversalAdditionalLightData>().softShadowQuality);
        }

        [Fact]
        public void PeakZone_RaisesItsLightAndSetsTheSecondShaderValue()
        {
            Load("Level_1");
            GameObject zone = Make("Map/Somewhere/SpecialDay Peak");
            Light light = Add<Light>("Map/Somewhere/SpecialDay Peak/Directional Light");
            SpecialDayZone sdz = zone.AddComponent<SpecialDayZone>();
            // Two entries, both 1, so the check shows that only the second value is rewritten to
            // 0.2 and the first one stays.
            sdz.globalShaderVals = new[] { new ShaderVal { value = 1f }, new ShaderVal { value = 1f } };
            Frames();
            Assert.Equal((12f, LightShadows.Soft), (light.intensity, light.shadows));
            Assert.Equal(new[] { 1f, 0.2f }, sdz.globalShaderVals.Select(v => v.value));
        }

        [Fact]
        public void LavaBubbles_AreSetUpCopiedOntoThePlaneOnceAndTrackTheRiver()
        {
            Load("Level_1");
            GameObject bubbles = Make(Caldera + "/Lava Bubbles");
            PlayerTrackParticles tracker = bubbles.AddComponent<PlayerTrackParticles>();
            // Tracker and source start disabled and inactive; the tweak is expected to turn both
            // on.
            tracker.enabled = false;
            ParticleSystem source = Add<ParticleSystem>(Caldera + "/Lava Bubbles/Bubbles");
            source.gameObject.SetActive(false);
            GameObject plane = Make(Plane);
            Transform river = Make(Caldera + "/River").transform;
            river.position = new Vector3(0f, 100f, 0f);
            Frames();
            // After StartAgain, Plane must still hold exactly one child, so the bubble copy is
            // made only once.
            StartAgain();

            Assert.True(tracker.enabled && source.gameObject.activeSelf);
            Assert.Equal((1.5f, 60), (source.main.simulationSpeed, source.main.maxParticles));

            Transform clone = plane.transform.Find("TT_LavaBubblesOnPlane");
            Assert.Single(plane.transform.Cast<Transform>());
            ParticleSystem cloned = clone.GetComponent<ParticleSystem>();
            Assert.Equal((60, 1.6f), (cloned.main.maxParticles, cloned.main.simulationSpeed));
            // Vector3 == compares approximately in Unity, so the scale check tolerates small float
            // error.
            Assert.True(cloned.shape.scale == new Vector3(66f, 0.5f, 66f));

            // Worked numbers: with the river at y 100 the bubbles sit at 113 after two frames, and
            // with it at 40 they sit at 53, so they follow the river at a fixed offset of 13.
            Frames(2);
            Assert.Equal(113f, bubbles.transform.position.y, 3);
            river.position = new Vector3(0f, 40f, 0f);
            Frames();
            Assert.Equal(53f, bubbles.transform.position.y, 3);
            // A single tracker component after StartAgain shows that it is not stacked.
            Assert.Single(bubbles.GetComponents<LavaBubblesYTracker>());

            // Second pass: the whole Lava Bubbles object is inactive too, and there is no plane or
            // river. It must still come back active with speed 1.5 and 60 particles.
            Load("Level_1");
            GameObject off = Make(Caldera + "/Lava Bubbles");
            tracker = off.AddComponent<PlayerTrackParticles>();
            tracker.enabled = false;
            source = Add<ParticleSystem>(Caldera + "/Lava Bubbles/Bubbles");
            source.gameObject.SetActive(false);
            off.SetActive(false);
            Frames();
            Assert.True(off.activeSelf && tracker.enabled && source.gameObject.activeSelf);
            Assert.Equal((1.5f, 60), (source.main.simulationSpeed, source.main.maxParticles));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Kiln_LightsTheLavaAndMovesTheSmokeWhenTheOptionIsOn(bool on)
        {
            // The light on Plane and the reparenting of the smoke must both follow the option,
            // checked on and off.
            Set(Plugin.KilnLightTweaks, on);
            Load("Level_1");
            GameObject plane = Make(Plane);
            GameObject smoke = Make(Caldera + "/volcano Smoke");
            smoke.transform.position = new Vector3(5f, 6f, 7f);
            GameObject segment = Make("Map/Biome_4/Caldera/Volcano/Volcano_Segment");
            // The segment is moved on x, so a reparent that kept local coordinates would shift the
            // smoke; its world position 5,6,7 must hold in both runs.
            segment.transform.position = new Vector3(100f, 0f, 0f);
            Frames();

            Light light = plane.GetComponent<Light>();
            Assert.Equal(on, light != null);
            Assert.Equal(on, smoke.transform.parent == segment.transform);
            Assert.True(smoke.transform.position == new Vector3(5f, 6f, 7f));
            if (on) Assert.Equal((12f, 60f, new Color(1f, 0.4906f, 0.08f, 1f)), (light.intensity, light.range, light.color));
        }

        [Fact]
        public void GhostFire_PyreFlamesGetOneFlickeringPurpleLight()
        {
            Load("Level_1");
            GameObject flame = Make("Map/Ghost Fires/Belltower/Pyre/BlueFlame");
            Frames();
            // StartAgain followed by Assert.Single on the children shows the PyreLightSource child
            // is added once.
            StartAgain();
            Transform source = Assert.Single(flame.transform.Cast<Transform>());
            Light light = source.GetComponent<Light>();
            Assert.Equal(("PyreLightSource", new Color(0.65f, 0f, 1f, 1f)), (source.name, light.color));
            // Thirty frames of intensity must all stay within 9 to 11, allowing a small tolerance,
            // and must not all be equal, so the light flickers instead of staying fixed.
            List<float> seen = Intensities(light, 30);
            Assert.All(seen, i => Assert.InRange(i, 9f - 1e-4f, 11f + 1e-4f));
            Assert.True(seen.Distinct().Count() > 1);
        }

        [Fact]
        public void SleepyFogAndCloudRing_StopFogShadowsAndCopyTheRingOnce()
        {
            Load("Level_1");
            MeshRenderer fog = Add<MeshRenderer>("Map/SleepyFog/Plane");
            GameObject ring = Make("Map/Biome_4/Caldera/Volcano/Volcano_Segment/Peak_Kiln Variant/Cloud Ring (1)");
            ring.AddComponent<ParticleSystem>();
            ring.AddComponent<ParticleSystemRenderer>();
            GameObject model = Make("Map/Biome_4/Caldera/VolcanoModel");
            // This material is attached to nothing, so only its name links it to the ring copy;
            // the final Assert.Same shows the copy picks the material up by that name.
            var thick = new Material((Shader)null) { name = "VolumeParticles" };
            Frames();
            StartAgain();

            Assert.Equal(ShadowCastingMode.Off, fog.shadowCastingMode);
            // The ring copy goes under VolcanoModel, and there is still only one after StartAgain.
            Transform copy = Assert.Single(model.transform.Cast<Transform>());
            Assert.Equal("Cloud Ring (3)", copy.name);
            Assert.True(copy.localPosition == new Vector3(0f, 7f, -1f) && copy.localScale == new Vector3(2.2f, 2.2f, 2.2f));
            ParticleSystem ps = copy.GetComponent<ParticleSystem>();
            // isPlaying shows the copied system is started, not only configured.
            Assert.Equal((45f, 100, 12f, true), (ps.main.startSize.constant, ps.main.maxParticles, ps.shape.donutRadius, ps.isPlaying));
            Assert.Same(thick, copy.GetComponent<ParticleSystemRenderer>().sharedMaterial);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Temple_LightsTheGloomMovesTheZonesAndTheStairsWhenAsked(bool stairs)
        {
            // Only the stairs offset depends on the option; the gloom light, the zone moves and
            // the bounds are checked in both runs.
            Set(Plugin.CitadelStairs, stairs);
            Load("Level_1");
            GameObject gloom = Make(Temple + "/RisingGloom/SleepyFog (1)");
            SpecialDayZone zone = Add<SpecialDayZone>("Map/Biome_4/Gloom/Gloom Temple/SpecialDay Temple");
            Light zoneLight = Add<Light>("Map/Biome_4/Gloom/Gloom Temple/SpecialDay Temple/Light");
            SpecialDayZone peak = Add<SpecialDayZone>(Temple + "/Peak/SpecialDay Peak");
            Transform steps = Make(Temple + "/Central Tower Entrance/Central Tower Entry/Stairs").transform;
            Frames();

            // The gloom light is a new child named GloomLight under the SleepyFog object.
            Light glow = gloom.transform.Find("GloomLight").GetComponent<Light>();
            Assert.Equal((new Color(0.45f, 0.5f, 1f, 1f), 7f, 100f), (glow.color, glow.intensity, glow.range));
            Assert.Equal(LightShadows.Soft, zoneLight.shadows);
            Assert.True(zone.transform.localPosition == new Vector3(-6.82f, 67f, 75.8f));
            Assert.True(zone.outerBounds.size == new Vector3(127.5f, 560f, 200f));
            Assert.Equal(20f, peak.blendSize);
            Assert.True(peak.bounds.center == new Vector3(-5.8f, 1210f, 2142.78f));
            Assert.Equal(stairs, steps.localPosition == new Vector3(8f, 0f, 3.5f));
        }

        [Fact]
        public void TempleSkyValues_WriteTheSunColourDropPeakFogAndAddOneDeepFog()
        {
            Load("Level_1");
            Frames();
            // UpdateCycle must push the special sun colour into the _SpecialDaySunColor shader
            // global.
            Manager.specialSunColor = new Color(0.2f, 0.3f, 0.4f, 1f);
            Manager.UpdateCycle();
            Assert.Equal(Manager.specialSunColor, Shader.GetGlobalColor("_SpecialDaySunColor"));

            GameObject zone = Make("Zones/SpecialDay Peak");
            // The zone gets its values while inactive and is enabled afterwards, so the filtering
            // happens on enable: the HeightFogAmount entry is dropped and only Haze remains.
            zone.SetActive(false);
            SpecialDayZone sdz = zone.AddComponent<SpecialDayZone>();
            sdz.globalShaderVals = new[]
            {
                new ShaderVal { parameter = DayNightManager.ShaderParams.HeightFogAmount, value = 1f },
                new ShaderVal { parameter = DayNightManager.ShaderParams.Haze, value = 0.5f },
            };
            zone.SetActive(true);
            Assert.Equal(DayNightManager.ShaderParams.Haze, Assert.Single(sdz.globalShaderVals).parameter);

            DayNightProfile custom = Game.Profile("CustomProfile");
            // Blending the same custom profile twice must leave a single static shader colour, so
            // the deep fog entry is not appended again.
            Manager.BlendProfiles(custom);
            Manager.BlendProfiles(custom);
            Assert.Equal(new Color(0.9f, 0.9f, 0.9f, 1f), Assert.Single(custom.globalStaticShaderColors).paramValue);

            // The temple profile sets the _FogColorR2 global once a cycle runs.
            Manager.BlendProfiles(Game.Profile("TempleProfile"));
            Manager.UpdateCycle();
            Assert.Equal(new Color(0.03f, 0.05f, 0.78f, 1f), Shader.GetGlobalColor("_FogColorR2"));
        }

        /// <summary>Records the time syncs the master sends.</summary>
        private class SyncSpy : MonoBehaviour
        {
            /// <summary>
            /// Times received, in order; the held-time test compares the whole list.
            /// </summary>
            public readonly List<float> Times = new List<float>();

            /// <summary>
            /// Photon dispatches the RPC by method name to components on the manager's object, so
            /// this name and signature must match the time sync the master sends.
            /// </summary>
            [PunRPC]
            public void RPCA_SyncTime(int dayCount, float time) => Times.Add(time);
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(4, true)]
        [InlineData(2, true)]
        [InlineData(0, false)]
        public void HeldTime_StaysAt2330AtThePeakKilnAndCitadelAndIsSynced(int reached, bool held)
        {
            Load("Level_1");
            MountainProgressHandler progress = Progress();
            // After the rename, segments 2 and 3 are the Kiln and the Citadel, and segment 4 lies
            // past the four points.
            progress.progressPoints[3].title = "THE CITADEL";
            SyncSpy spy = Manager.gameObject.AddComponent<SyncSpy>();
            Frames();
            Reach(progress, reached);
            Manager.timeOfDay = 10f;
            // Three two-second frames starting from 10:00: a held run reads exactly 23.5 and
            // records one sync of 23.5, while the SHORE run ends elsewhere and records none.
            for (int i = 0; i < 3; i++) PlayerLoop.RunFrame(2f);

            Assert.Equal(held, Manager.timeOfDay == 23.5f);
            // timeOfDayNormalized must stay equal to hours over 24 in both cases, for example 23.5
            // / 24 ≈ 0.97917.
            Assert.Equal(Manager.timeOfDay / 24f, Manager.timeOfDayNormalized, 5);
            Assert.Equal(held ? new[] { 23.5f } : new float[0], spy.Times);
        }

        [Fact]
        public void MoonLight_SitsUnderTheEarthAndTakesTheBiomesColourAndIntensity()
        {
            Set(Plugin.MoonLightEnable, true);
            Set(Plugin.DarkerAmbient, false);
            Load("Level_1");
            MountainProgressHandler progress = Progress();
            Frames();
            // The same Light object is reused through every cycle below.
            Light moon = Manager.moon;

            Reach(progress, 1); // "Beach Camp" is no key: its biome's config, SHORE
            Manager.timeOfDay = 0f;
            Manager.UpdateCycle();
            // At midnight the moon sits at the earth's origin, with the sun's local rotation.
            Assert.Same(Manager.earth, moon.transform.parent);
            Assert.True(moon.transform.localPosition == Vector3.zero);
            Assert.True(moon.transform.localRotation == Manager.sun.transform.localRotation);
            Assert.Equal((new Color(0.6f, 0.7f, 1f, 0.7f), 1f, LightShadows.Soft), (moon.color, moon.intensity, moon.shadows));

            Reach(progress, 2); // THE KILN by its title, not its Caldera biome
            Manager.UpdateCycle();
            // The Kiln config gives a warmer moon, dimmed to intensity 0.4.
            Assert.Equal((new Color(1f, 0.35f, 0.15f, 0.5f), 0.4f), (moon.color, moon.intensity));

            Manager.timeOfDay = 12f;
            Manager.UpdateCycle();
            // At noon the moon copies the sun colour and drops to the 0.015 floor.
            Assert.Equal((Manager.sun.color, 0.015f), (moon.color, moon.intensity));

            Manager.timeOfDay = 19.2f; // 0.8: rising between dusk and the peak of the night
            Manager.UpdateCycle();
            float visibility = TechnicalTweaksHelper.SmoothStep(0.708f, 0.923f, 0.8f);
            // The expected value blends from the 0.015 floor to the Kiln's 0.4 by the helper's own
            // visibility, so this checks the blend and not one fixed number.
            Assert.Equal(Mathf.Lerp(0.015f, 0.4f, visibility), moon.intensity, 4);

            Set(Plugin.MoonLightEnable, false);
            Load("Level_1");
            Frames();
            // With the option off, the moon is not placed under the earth.
            Assert.NotSame(Manager.earth, Manager.moon.transform.parent);
        }

        [Fact]
        public void BiomeTracking_FollowsTheProgressPointReached()
        {
            Load("Level_1");
            MountainProgressHandler progress = Progress();
            // Point 1 gets no title and an Alpine biome, so the key and the biome can be seen to
            // be tracked separately.
            progress.progressPoints[1].title = null;
            progress.progressPoints[1].biome = Biome.BiomeType.Alpine;
            Frames();

            progress.JumpToSegment(0);
            // Jumping to segment 2 makes that point's title the key.
            progress.JumpToSegment(2);
            Assert.Equal("THE KILN", BiomeMoonManager.GetCurrentBiomeKey());
            progress.JumpToSegment(0);
            progress.SetSegmentComplete(0);
            // Completing segment 0 moves to point 1: with no title, the key reads SHORE while the
            // biome is that point's Alpine.
            Assert.Equal(("SHORE", Biome.BiomeType.Alpine), (BiomeMoonManager.GetCurrentBiomeKey(), BiomeMoonManager.GetCurrentBiome()));
            progress.SetSegmentComplete(3);
            // Completing the last point gives the PEAK key and the Peak biome, which none of the
            // four points lists.
            Assert.Equal(("PEAK", Biome.BiomeType.Peak), (BiomeMoonManager.GetCurrentBiomeKey(), BiomeMoonManager.GetCurrentBiome()));
        }
    }
}
