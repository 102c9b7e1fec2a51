/*
 * After a flare enables its visuals, scans the whole scene for flare smoke particle systems and
 * gives each one a point light with soft shadows and a FlareLightFlicker. That component sits on
 * the smoke object itself and marks smoke that already has a light, so later calls never add a
 * second one.
 */
using HarmonyLib;
using Peak.Afflictions;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TechnicalTweaks.Patches
{
	[HarmonyPatch(typeof(Flare), "EnableFlareVisuals")]
	internal static class Flare_EnableFlareVisuals_Patch
	{
		[HarmonyPostfix]
		private static void Postfix(Flare __instance)
		{
			if (!Plugin.ItemLight.Value)
				return;

			// Searches the entire scene rather than just this flare, so smoke from other flares
			// also gets a light, but every new light takes this flare's colour.
			ParticleSystem[] allParticleSystems = Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None);
			foreach (ParticleSystem ps in allParticleSystems)
			{
				if (!ps.gameObject.name.Contains("Particle System") || ps.transform.parent == null ||
				    !ps.transform.parent.name.Contains("VFX_FlareSmoke")) continue;
				GameObject smokeObj = ps.gameObject;

				// Ja a luz não foi criada para essa fumaça, cria!
				if (smokeObj.GetComponent<FlareLightFlicker>() != null) continue;

				GameObject lightGo = new GameObject("FlareLightSource");
				lightGo.transform.SetParent(smokeObj.transform, false);

				Light newLight = lightGo.AddComponent<Light>();
				var addLightData = lightGo.AddComponent<UniversalAdditionalLightData>();

				newLight.type = LightType.Point;
				newLight.intensity = 8f;
				newLight.range = 16f;
				newLight.shadows = LightShadows.Soft;

				if (__instance.flareColor != Color.clear)
					newLight.color = __instance.flareColor;

				// Inicializa o desligado ou ligado baseado no Particle System
				newLight.enabled = ps.isEmitting;

				FlareLightFlicker flicker = smokeObj.AddComponent<FlareLightFlicker>();
				flicker.Init(newLight, ps, 12f);
			}
		}
	}
}
