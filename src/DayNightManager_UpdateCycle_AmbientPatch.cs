/*
 * Runs on every UpdateCycle in a Level_ scene when the darker-ambient option is on, first the
 * ambient blend and then the moon override. New moon counts only with the Expanded sky variant.
 * Alpha falls back to 1 when there is no profile, which keeps the moon untouched.
 */
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks
{
    /// <summary>
    /// Postfix on <see cref="DayNightManager.UpdateCycle"/> that drives the per-biome
    /// ambient darkness adjustment.
    /// </summary>
    [HarmonyPatch(typeof(DayNightManager), "UpdateCycle")]
    internal static class DayNightManager_UpdateCycle_AmbientPatch
    {
        [HarmonyPostfix]
        private static void Postfix(DayNightManager __instance)
        {
            if (Plugin.IsShuttingDown) return;

            if (!Plugin.DarkerAmbient.Value) return;

            Scene scene = SceneManager.GetActiveScene();
            if (string.IsNullOrEmpty(scene.name)
                || !scene.name.StartsWith("Level_")) return;

            // The && short-circuits, so IsNewMoon is called only for the Expanded variant.
            bool isNewMoon = Plugin.SkyVariant.Value == "Expanded"
                          && SkyboxController.IsNewMoon(__instance);

            float alpha = __instance.newProfile != null
                ? __instance.newProfile.sunGradient.Evaluate(__instance.timeOfDayNormalized).a
                : 1.0f;

            AmbientDarknessCore.Apply(__instance, isNewMoon);
            AmbientDarknessCore.ApplyNewMoonExtras(__instance, isNewMoon, alpha);
        }
    }
}
