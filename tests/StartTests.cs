/*
 * Tests that start the plugin and check its startup log and written config, the stairs option, the
 * first Z angle offset key after loading Level_1, what Quit leaves behind, and the player light
 * option.
 */
using System.IO;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace TechnicalTweaks.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void Load_WritesDefaultsReadsEditedValuesAndAppliesThePatches()
        {
            Assert.Contains("[Info   :Lighting Tweaks] [LightingTweaks] Loaded. Debug=OFF, Bundle=loaded, SkyVariant=Vanilla", StartLog);
            string config = File.ReadAllText(ConfigFile);
            Assert.Contains("Item Lights = true", config);
            Assert.Contains("Remove Player Light = false", config);
            // The edited file asked for a sky variant outside the list and for the stairs.
            Assert.Contains("Variants = Vanilla", config);
            Assert.True(Plugin.CitadelStairs.Value);

            Load("Level_1");
            Frames();
            // The first key reads 20 while the patches are active, against 10 after Quit, so this
            // value shows whether they apply.
            Assert.Equal(20f, Manager.angleOffsetZ.keys[0].value);
        }

        [Fact]
        public void Quit_UnhooksTheSkyAndStandsThePatchesAside()
        {
            Set(Plugin.SkyVariant, "Expanded");
            Load("Level_1");
            Frames();
            Material sky = RenderSettings.skybox;
            Assert.Equal("Skybox3", sky.name);

            try
            {
                // Once Quit runs, the skybox references are cleared and a reload of Level_1 gets
                // the unpatched 10.
                PlayerLoop.Quit();
                Assert.True(Plugin.IsShuttingDown);
                Assert.Null(RenderSettings.skybox);
                Assert.Null(AmbienceManager.instance.skyboxMaterial);

                Load("Level_1");
                Frames();
                Assert.Equal(10f, Manager.angleOffsetZ.keys[0].value);
            }
            finally
            {
                // Resets the flag that Quit raised, so it does not carry into other tests.
                Plugin.IsShuttingDown = false;
            }
        }

        [Fact]
        public void PlayerLight_IsSwitchedOffWhenTheOptionIsOn()
        {
            Set(Plugin.RemovePlayerLight, true);
            Load("Level_1");
            GameObject spare = Make("Player/Spare Light");
            spare.AddComponent<Light>();
            // GetComponentsInChildren is called with includeInactive true, so lights on inactive
            // objects are counted as well.
            spare.SetActive(false);
            Frames();
            Assert.All(Character.localCharacter.GetComponentsInChildren<Light>(true), l => Assert.False(l.enabled));

            Set(Plugin.RemovePlayerLight, false);
            Load("Level_1");
            Frames();
            Assert.True(Character.localCharacter.GetComponentsInChildren<Light>(true)[0].enabled);
        }
    }
}
