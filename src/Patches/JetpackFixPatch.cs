/*
 * Gives a jetpack a blue point light just below its thruster, switched on by the ActivateJetpack
 * postfix and off by the ForceStopJetpack postfix. The light is looked up by name under the
 * particle transform, or under the jetpack itself when there are no particles, so it is created
 * once and reused after that. When the item-light setting is off, any existing light is switched
 * off and no new one is made.
 */
using UnityEngine;
using Peak;
using HarmonyLib;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
	[HarmonyPatch(typeof(Jetpack))]
	static class JetpackFixPatch
	{
		private const string LightName = "JetpackThrusterLight";
		static readonly Color BlueColor = new Color(0.30f, 0.60f, 1.00f, 1f);
		static readonly Vector3 ThrusterOffset = new Vector3(0f, -0.4f, 0f);
		private const float LightIntensity = 8.0f;
		private const float LightRange = 3f;

		[HarmonyPatch("ActivateJetpack")]
		[HarmonyPostfix]
		private static void ActivatePostfix(Jetpack __instance)
		{
			SetLightState(__instance, true);
		}

		[HarmonyPatch("ForceStopJetpack")]
		[HarmonyPostfix]
		private static void StopPostfix(Jetpack __instance)
		{
			SetLightState(__instance, false);
		}

		private static void SetLightState(Jetpack instance, bool isActive)
		{
			// Verificar configuração: se Light do Item estiver desativado, desliga a luz existente e sai.
			if (!Plugin.ItemLight.Value)
			{
				TryDisableExistingLight(instance);
				return;
			}

			Light light = GetOrCreateLight(instance);
			if (light == null) return;

			// For example, activating gives enabled with intensity 8, and stopping gives disabled
			// with intensity 0.
			light.enabled = isActive;
			light.intensity = isActive ? LightIntensity : 0f;
		}

		private static Light GetOrCreateLight(Jetpack instance)
		{
			// TryDisableExistingLight chooses the parent the same way; if the two differed, Find
			// would miss the light.
			Transform parent = instance.jetpackParticles != null ? instance.jetpackParticles.transform : instance.transform;
			Transform existing = parent.Find(LightName);

			if (existing != null)
			{
				Light l = existing.GetComponent<Light>();
				if (l != null) return l;
			}

			// Cria a luz
			GameObject lightObj = new GameObject(LightName);
			lightObj.transform.SetParent(parent, false);
			lightObj.transform.localPosition = ThrusterOffset;

			Light light = lightObj.AddComponent<Light>();
			light.type = LightType.Point;
			light.color = BlueColor;
			// Starts dark and disabled; SetLightState sets the real state right after this
			// returns.
			light.intensity = 0f;
			light.range = LightRange;
			light.shadows = LightShadows.None;
			light.shadowStrength = 0.85f;
			light.enabled = false;

			// Configuração URP
			var urpData = lightObj.AddComponent<UniversalAdditionalLightData>();
			urpData.usePipelineSettings = true;
			urpData.softShadowQuality = SoftShadowQuality.Low;

			return light;
		}

		private static void TryDisableExistingLight(Jetpack instance)
		{
			Transform parent = instance.jetpackParticles != null ? instance.jetpackParticles.transform : instance.transform;
			Transform existing = parent.Find(LightName);
			if (existing == null) return;
			
			Light light = existing.GetComponent<Light>();
			if (light != null)
			{
				light.enabled = false;
				light.intensity = 0f;
			}
		}
	}
}
