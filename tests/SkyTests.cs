/*
 * Tests sky and lighting changes driven by the day-night manager: the sun angle curve, the airport
 * spot lights, darker ambience, profile swaps by sky variant, shader swaps, and the installed
 * skybox with its host seed and night parameters. Most tests set options, load a level and run
 * frames, then step the cycle with At and read back shader globals or skybox floats. The expected
 * moon phases all fit the seed plus a tenth for each day after the first, wrapped into 0 to 1.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace TechnicalTweaks.Tests
{
    public class SkyTests : GameTest
    {
        private static float Global(string name) => Shader.GetGlobalFloat(name);

        /// <summary>
        /// Seeds the three ambience globals that the darker-ambience tweak captures as its baseline
        /// and blends toward.
        /// </summary>
        private static void SetGlobals(float brightness, float strength, float min)
        {
            Shader.SetGlobalFloat("_Brightness", brightness);
            Shader.SetGlobalFloat("_AmbienceStrength", strength);
            Shader.SetGlobalFloat("_AmbienceMin", min);
        }

        /// <summary>
        /// Sets the hour and runs exactly one cycle, so each call sees a single update.
        /// </summary>
        private static void At(float hours)
        {
            Manager.timeOfDay = hours;
            Manager.UpdateCycle();
        }

        [Fact]
        public void SunAngleCurve_PinsBothEndsOfFiveKeysAndLeavesFewerAlone()
        {
            Load("Level_1");
            Frames();
            // The default curve has five keys: both ends are pinned to 20, and the middle three
            // read 15, 20, 15.
            Keyframe[] keys = Manager.angleOffsetZ.keys;
            Assert.Equal((0f, 20f), (keys[0].time, keys[0].value));
            Assert.Equal((1f, 20f), (keys[4].time, keys[4].value));
            Assert.Equal(new[] { 15f, 20f, 15f }, keys.Skip(1).Take(3).Select(k => k.value));

            Load("Level_1");
            // A curve with only three keys is left as it is, so its first key stays at 5.
            Manager.angleOffsetZ = new AnimationCurve(new Keyframe(0f, 5f), new Keyframe(0.5f, 9f), new Keyframe(1f, 5f));
            Frames();
            Assert.Equal(5f, Manager.angleOffsetZ.keys[0].value);
        }

        [Fact]
        public void AirportLights_GetWarmSpotLightsOnlyWhenBothExist()
        {
            Load("Airport");
            // Both lamps must exist for either of them to get a spot light.
            GameObject l24 = Make("Map/BL_Airport/Lights/Light (24)");
            GameObject l25 = Make("Map/BL_Airport/Lights/Light (25)");
            Frames();
            foreach (GameObject lamp in new[] { l24, l25 })
            {
                Light spot = lamp.transform.Find("Light").GetComponent<Light>();
                Assert.Equal(LightType.Spot, spot.type);
                Assert.Equal(new Color(1f, 0.7f, 0.3f, 1f), spot.color);
                Assert.Equal((6f, 15f, 45f, LightShadows.Soft), (spot.intensity, spot.range, spot.spotAngle, spot.shadows));
                Assert.True(spot.GetComponent<UniversalAdditionalLightData>().usePipelineSettings);
            }
            Assert.True(l24.transform.localRotation == Quaternion.Euler(300f, 90f, 0f));

            Load("Airport");
            GameObject only = Make("Map/BL_Airport/Lights/Light (24)");
            Frames();
            // With Light (25) missing, Light (24) gets no child at all.
            Assert.Equal(0, only.transform.childCount);
        }

        [Fact]
        public void DarkerAmbience_BlendsDuskTargetsWithTheBaselineAndDimsTheNewMoon()
        {
            Set(Plugin.DarkerAmbient, true);
            Set(Plugin.MoonLightEnable, true);
            Set(Plugin.SkyVariant, "Vanilla");
            AmbientDarknessCore.Reset();
            Load("Level_1");
            // Tropics supplies the dusk targets, and the globals 2, 1.5 and 0.3 set next become
            // the baseline.
            Manager.newProfile = Game.Profile("TropicsProfile");
            SetGlobals(2f, 1.5f, 0.3f);
            Frames();

            At(6f); // sun alpha 0.5: the profile's dusk targets
            Assert.Equal((1.25f, 0.8f, 0.14f), (Global("_Brightness"), Global("_AmbienceStrength"), Global("_AmbienceMin")), new Close());
            At(12f); // alpha 1: the captured baseline
            Assert.Equal((2f, 1.5f, 0.3f), (Global("_Brightness"), Global("_AmbienceStrength"), Global("_AmbienceMin")), new Close());

            // A new-moon night with the Expanded sky halves strength and minimum, and the moon
            // light written on the same cycle does not undo the dimmed moon.
            Set(Plugin.SkyVariant, "Expanded");
            SkyboxController.SetLevelSeedFromHost(0f);
            Manager.dayCount = 1;
            At(0f);
            // Brightness is untouched, while strength 1.5 and minimum 0.3 are halved to 0.75 and
            // 0.15.
            Assert.Equal((2f, 0.75f, 0.15f), (Global("_Brightness"), Global("_AmbienceStrength"), Global("_AmbienceMin")), new Close());
            // 0.015 is the same floor intensity the moon takes at noon.
            Assert.Equal(0.015f, Manager.moon.intensity);

            // With the Alpine profile, the newly set globals stay untouched at dusk.
            Manager.newProfile = Game.Profile("AlpineProfile");
            SetGlobals(3f, 2f, 1f);
            At(6f);
            Assert.Equal((3f, 2f, 1f), (Global("_Brightness"), Global("_AmbienceStrength"), Global("_AmbienceMin")));

            // In the Airport scene the globals stay untouched even with the Tropics profile.
            Load("Airport");
            Manager.newProfile = Game.Profile("TropicsProfile");
            At(6f);
            Assert.Equal((3f, 2f, 1f), (Global("_Brightness"), Global("_AmbienceStrength"), Global("_AmbienceMin")));
        }

        [Fact]
        public void BundleProfiles_ReplaceSegmentAndIncomingProfilesByVariant()
        {
            Set(Plugin.SkyVariant, "Expanded");
            Load("Level_1");
            MapHandler map = Add<MapHandler>("Map");
            GameObject beach = Make("Map/Biome_1/Beach/Beach_Segment");
            GameObject jungle = Make("Map/Biome_2/Tropics/Jungle_Segment");
            // This segment has no parent in a biome folder and is listed only in variantSegments.
            var loose = new MapHandler.MapSegment { _dayNightProfile = Game.Profile("CalderaProfile") };
            map.segments = new[]
            {
                new MapHandler.MapSegment { segmentParent = beach, _dayNightProfile = Game.Profile("BaseProfile") },
                new MapHandler.MapSegment { segmentParent = jungle, _dayNightProfile = Game.Profile("TropicsProfile") },
            };
            map.variantSegments = new[] { loose };
            Frames();

            // Expanded maps to suffix 3; the segment profiles are replaced in place, and the
            // manager's current and new profiles both read BaseProfile3.
            Assert.Equal("BaseProfile3", map.segments[0]._dayNightProfile.name);
            Assert.Equal("TropicsProfile3", map.segments[1]._dayNightProfile.name);
            Assert.Equal(("BaseProfile3", "BaseProfile3"), (Manager.currentProfile.name, Manager.newProfile.name));
            // Read through the getter, a segment outside the biome folders is swapped too.
            Assert.Equal("CalderaProfile", loose._dayNightProfile.name);
            Assert.Equal("CalderaProfile3", loose.dayNightProfile.name);

            // Incoming blends are redirected to the variant as well, but CustomProfile passes
            // through unchanged.
            Manager.BlendProfiles(Game.Profile("MesaProfile"));
            Assert.Equal("MesaProfile3", Manager.newProfile.name);
            Manager.BlendProfiles(Game.Profile("CustomProfile"));
            Assert.Equal("CustomProfile", Manager.newProfile.name);
        }

        [Theory]
        [InlineData("Vanilla", "VoidProfile1")]
        [InlineData("Vanilla+", "VoidProfile2")]
        public void BundleProfiles_TakeTheSuffixOfTheSkyVariant(string variant, string expected)
        {
            Set(Plugin.SkyVariant, variant);
            Load("Level_1");
            Frames();
            Manager.BlendProfiles(Game.Profile("VoidProfile"));
            Assert.Equal(expected, Manager.newProfile.name);
        }

        [Fact]
        public void Mutations_SwapSmokeAndFogShadersKeepingQueuesAndMutateSpawnedPrefabs()
        {
            Load("Level_1");
            // The materials start with plain shaders carrying render queues 3000 and 3100, which
            // must survive the swap.
            Material smoke = Material("Smoke", "Legacy/SmokeParticleSimple", 3000);
            Material graph = Material("SmokeGraph", "Shader Graphs/SmokeParticleSimple", 3000);
            Material fog = Material("FogSurface_Lake", "Custom/Fog", 3100);
            Add<MeshRenderer>("Props/Chimney").sharedMaterials = new[] { smoke, graph };
            Add<MeshRenderer>("Props/Lake").sharedMaterial = fog;
            Frames();

            // Only the Legacy smoke shader and the FogSurface material are swapped; the Shader
            // Graphs material keeps its shader.
            Assert.Equal(("SmokeParticleSimpleURP", 3000, 0.48f), (smoke.shader.name, smoke.renderQueue, smoke.GetFloat("_ShadowStr")));
            Assert.Equal("Shader Graphs/SmokeParticleSimple", graph.shader.name);
            Assert.Equal(("FogSurfaceShadowedV2", 3100), (fog.shader.name, fog.renderQueue));

            GameObject prefab = new GameObject("Puff");
            prefab.AddComponent<ParticleSystemRenderer>().sharedMaterial = Material("PuffSmoke", "Legacy/SmokeParticleSimple", 3000);
            SpawnGameObject spawner = Add<SpawnGameObject>("Spawner");
            spawner.transform.position = new Vector3(1f, 2f, 3f);
            spawner.toSpawn = prefab;
            spawner.Go();

            // The clone is found by its (Clone) name: exactly one, placed at the spawner and
            // already using the swapped shader.
            ParticleSystemRenderer[] spawned = Object.FindObjectsByType<ParticleSystemRenderer>(FindObjectsSortMode.None)
                .Where(r => r.name == "Puff(Clone)").ToArray();
            Assert.Single(spawned);
            Assert.True(spawned[0].transform.position == new Vector3(1f, 2f, 3f));
            Assert.Equal("SmokeParticleSimpleURP", spawned[0].sharedMaterial.shader.name);
        }

        /// <summary>
        /// Builds a material whose shader carries the given name and render queue.
        /// </summary>
        private static Material Material(string name, string shader, int queue) =>
            new Material(new Shader { name = shader, renderQueue = queue }) { name = name };

        [Fact]
        public void SkyMaterial_IsInstalledAndTheSeedComesFromTheHost()
        {
            Set(Plugin.SkyVariant, "Vanilla+");
            SkyboxController.Reset();
            // Buffered RPCs are cleared so the single seed RPC can be counted.
            PhotonNetwork.BufferedRpcs.Clear();
            Load("Level_1");
            Frames();
            Assert.Equal(("Skybox2", "Lit Clouds Sky (Clean) Plus"), (RenderSettings.skybox.name, RenderSettings.skybox.shader.name));
            Assert.Same(RenderSettings.skybox, AmbienceManager.instance.skyboxMaterial);
            Assert.NotNull(Manager.GetComponent<SkyboxSeedRpcReceiver>());
            // The master buffers the seed RPC, so clients that join later also receive it through
            // Photon.
            Assert.Equal("RPCA_SyncSkyboxSeed", Assert.Single(PhotonNetwork.BufferedRpcs).MethodName);

            // A client that is not the master takes the seed the host sends; the master keeps its own.
            Set(Plugin.SkyVariant, "Expanded");
            SkyboxController.Reset();
            PhotonNetwork.IsMasterClient = false;
            // The finally block restores master status, so a failing assert here cannot leak into
            // later tests.
            try
            {
                Load("Level_1");
                Frames();
                // On day 1 a seed of 0.7 gives phase 0.7 directly.
                PhotonView.Get(Manager).RPC("RPCA_SyncSkyboxSeed", RpcTarget.All, 0.7f);
                Manager.dayCount = 1;
                Manager.UpdateCycle();
                Assert.Equal(0.7f, RenderSettings.skybox.GetFloat("_MoonPhase"), 3);
            }
            finally
            {
                PhotonNetwork.IsMasterClient = true;
            }
            // Back as master, the incoming 0.2 is ignored and the phase stays at 0.7.
            PhotonView.Get(Manager).RPC("RPCA_SyncSkyboxSeed", RpcTarget.All, 0.2f);
            Manager.UpdateCycle();
            Assert.Equal(0.7f, RenderSettings.skybox.GetFloat("_MoonPhase"), 3);
        }

        [Fact]
        public void NightSky_SetsPhaseSunStarsAndAlpineAuroraAndHalo()
        {
            Set(Plugin.SkyVariant, "Expanded");
            SkyboxController.Reset();
            SkyboxController.SetLevelSeedFromHost(0.3f);
            Load("Level_1");
            Frames();
            Material sky = RenderSettings.skybox;

            Manager.dayCount = 3; // phase 0.5: the last step
            At(0f);
            // Phase 0.5 is 0.3 plus two tenths on day 3.
            Assert.Equal((0.5f, 0.999f, 1f, 2f, 0.01f), (sky.GetFloat("_MoonPhase"), sky.GetFloat("_SunSize"),
                sky.GetFloat("_MoonTerminator"), sky.GetFloat("_StarBrightness"), sky.GetFloat("_Star2Brightness")), new Close());
            Assert.Equal(0.5f, sky.GetFloat("_MoonIntensity"), 3);
            Assert.Equal((0f, 0f), (sky.GetFloat("_AuroraStrength"), sky.GetFloat("_HaloStrength")));

            Manager.newProfile = Game.Profile("AlpineProfile");
            Manager.dayCount = 5; // phase 0.7 folds to 0.3
            At(12f);
            Assert.Equal((0.6f, 5f, 0.03f, 0.99f), (sky.GetFloat("_MoonTerminator"), sky.GetFloat("_StarBrightness"),
                sky.GetFloat("_Star2Brightness"), sky.GetFloat("_SunSize")), new Close());
            Assert.Equal((0.03f, 0.1f), (sky.GetFloat("_AuroraStrength"), sky.GetFloat("_HaloStrength")), new Close());

            Manager.dayCount = 8; // phase 1.0 wraps to 0, the new moon: brightest stars, strong aurora
            At(14.4f); // alpha 0.8
            Assert.Equal((15f, 4f), (sky.GetFloat("_StarBrightness"), sky.GetFloat("_AuroraStrength")), new Close());
            // Worked numbers: at alpha 0.8 the fraction past 0.7490196 is ≈ 0.0510 / 0.2510 ≈
            // 0.203, so the halo is 0.3 × 0.797 + 0.1 × 0.203 ≈ 0.259.
            Assert.Equal(0.3f * (1f - (0.8f - 0.7490196f) / (1f - 0.7490196f)) + 0.1f * ((0.8f - 0.7490196f) / (1f - 0.7490196f)),
                sky.GetFloat("_HaloStrength"), 3);

            SkyboxController.SetLevelSeedFromHost(0f);
            Manager.dayCount = 0; // seed 0 on day 0 wraps to 0.9
            At(0f);
            // 0 plus (0 − 1) × 0.1 gives −0.1, which wraps to 0.9.
            Assert.Equal(0.9f, sky.GetFloat("_MoonPhase"), 3);
        }
    }
}
