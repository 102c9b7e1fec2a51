/*
 * Restores lantern lighting. A prefix on Awake replaces a non-positive lightIntensity with 10.
 * When the item-light setting is on, a postfix on every Update raises an active, near-dark light
 * back to 10, turns on soft shadows once, and makes sure URP light data exists and follows the
 * pipeline settings.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
	[HarmonyPatch(typeof(Lantern))]
	static class LanternFixPatch
	{
		private const float DefaultLanternIntensity = 10f;

		[HarmonyPatch("Awake")]
		[HarmonyPrefix]
		static void FixFaerieLanternOnAwake(Lantern __instance)
		{
			if (__instance.lightIntensity <= 0f)
			{
				__instance.lightIntensity = DefaultLanternIntensity;
			}
		}

		[HarmonyPatch("Update")]
		[HarmonyPostfix]
		static void FixFaerieLanternAndUpdateLight(Lantern __instance)
		{
			if (!Plugin.ItemLight.Value) return;

			if (__instance.lanternLight == null) return;

			Light light = __instance.lanternLight;

			if (light.gameObject.activeSelf && light.intensity <= 0.01f)
			{
				__instance.lightIntensity = DefaultLanternIntensity;
				light.intensity = DefaultLanternIntensity;
			}

			// No shadows marks a light that isn't set up yet, so these values are written once
			// rather than every frame.
			if (light.shadows == LightShadows.None)
			{
				light.shadows = LightShadows.Soft;
				light.shadowStrength = 0.85f;
				light.shadowBias = 0.05f;
				light.shadowNormalBias = 0.4f;
				light.range = 16f;
			}

			UniversalAdditionalLightData urpData = light.GetComponent<UniversalAdditionalLightData>();
			if (urpData == null)
			{
				urpData = light.gameObject.AddComponent<UniversalAdditionalLightData>();
			}

			if (urpData != null && !urpData.usePipelineSettings)
			{
				urpData.usePipelineSettings = true;
				urpData.softShadowQuality = SoftShadowQuality.Low;
			}
		}
	}
}
