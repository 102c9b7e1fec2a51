using BepInEx;
using HarmonyLib;
using TechnicalTweaks;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Photon.Pun;
using System.Linq;
using UnityEngine.SceneManagement;

#nullable enable

#region Fixed Airport

namespace TechnicalTweaks.Patches
{
    [HarmonyPatch(typeof(DayNightManager), "Start")]
    internal static class Airport_Start
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            string? sceneName = SceneManager.GetActiveScene().name;

            if (string.IsNullOrEmpty(sceneName))
                return;

            if (!sceneName.Contains("Airport"))
                return;

            AirportFix();
        }

        private static void AirportFix()
        {
            GameObject? Light_1 = GameObject.Find("Map/BL_Airport/Lights/Light (24)");
            GameObject? Light_2 = GameObject.Find("Map/BL_Airport/Lights/Light (25)");

            if (Light_1 == null || Light_2 == null)
                return;

            Light_1.transform.rotation = Quaternion.Euler(300, 90, 0);
            Light_1.transform.localRotation = Quaternion.Euler(300, 90, 0);

            Light_2.transform.rotation = Quaternion.Euler(300, 90, 270);
            Light_2.transform.localRotation = Quaternion.Euler(300, 90, 0);

            GameObject Light_1_1 = new GameObject("Light");
            Light_1_1.transform.SetParent(Light_1.transform, true);
            Light_1_1.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
            Light_1_1.transform.localRotation = Quaternion.Euler(0, 180, 0);

            GameObject Light_2_1 = new GameObject("Light");
            Light_2_1.transform.SetParent(Light_2.transform, true);
            Light_2_1.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
            Light_2_1.transform.localRotation = Quaternion.Euler(0, 180, 0);

            // ----- Light 1 -----
            Light usl_1 = Light_1_1.gameObject.AddComponent<Light>();
            UniversalAdditionalLightData usl_comp_1 = Light_1_1.gameObject.AddComponent<UniversalAdditionalLightData>();

            usl_1.color = new Color(1f, 0.7f, 0.3f, 1f);
            usl_1.type = LightType.Spot;
            usl_1.innerSpotAngle = 25f;
            usl_1.spotAngle = 45f;
            usl_1.range = 15f;
            usl_1.intensity = 6f;
            usl_1.enabled = true;
            usl_1.shadows = LightShadows.Soft;

            usl_comp_1.usePipelineSettings = true;
            usl_comp_1.enabled = true;
            usl_comp_1.softShadowQuality = SoftShadowQuality.UsePipelineSettings;

            // ----- Light 2 -----
            Light usl_2 = Light_2_1.gameObject.AddComponent<Light>();
            UniversalAdditionalLightData usl_comp_2 = Light_2_1.gameObject.AddComponent<UniversalAdditionalLightData>();

            usl_2.color = new Color(1f, 0.7f, 0.3f, 1f);
            usl_2.type = LightType.Spot;
            usl_2.innerSpotAngle = 25f;
            usl_2.spotAngle = 45f;
            usl_2.range = 15f;
            usl_2.intensity = 6f;
            usl_2.enabled = true;
            usl_2.shadows = LightShadows.Soft;

            usl_comp_2.usePipelineSettings = true;
            usl_comp_2.enabled = true;
            usl_comp_2.softShadowQuality = SoftShadowQuality.UsePipelineSettings;
        }
    }
}
#endregion
