/*
 * When an AmbienceManager starts on a level scene with the Vanilla+ or Expanded sky option, this
 * loads the matching material and shader from the asset bundle, installs the result as both scene
 * and global skybox, and records it for SkyboxController. It first attaches the seed receiver to
 * the DayNightManager object, then rolls the level seed, which the host broadcasts.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TechnicalTweaks
{
    // Vanilla+ and Expanded only. Replaces the scene skyboxMaterial and RenderSettings.skybox.
    [HarmonyPatch(typeof(AmbienceManager), "Start")]
    static class AmbienceManager_SkyboxOverride
    {
        [HarmonyPostfix]
        static void Postfix(AmbienceManager __instance)
        {
            if (Plugin.IsShuttingDown) return;

            string variant = Plugin.SkyVariant.Value;
            if (variant != "Vanilla+" && variant != "Expanded") return;

            if (!AssetBundleRegistry.IsLoaded) return;

            var scene = SceneManager.GetActiveScene();
            if (string.IsNullOrEmpty(scene.name) || !scene.name.StartsWith(ProfileLoaderConsts.ScenePrefix)) return;

            var dnm = DayNightManager.instance;
            // The receiver is added once and must sit on the object whose PhotonView RollLevelSeed
            // sends through; refreshing the RPC cache lets PUN find the new component's PunRPC
            // method.
            if (dnm != null && dnm.GetComponent<SkyboxSeedRpcReceiver>() == null)
            {
                dnm.gameObject.AddComponent<SkyboxSeedRpcReceiver>();
                var pv = PhotonView.Get(dnm);
                if (pv != null) pv.RefreshRpcMonoBehaviourCache();
            }

            bool expanded = variant == "Expanded";
            string matName    = expanded ? SkyboxLoaderConsts.ExpandedMaterial : SkyboxLoaderConsts.VanillaPlusMaterial;
            string shaderName = expanded ? SkyboxLoaderConsts.ExpandedShader : SkyboxLoaderConsts.VanillaPlusShader;

            var mat = AssetBundleRegistry.GetMaterial(matName);
            if (mat == null)
            {
                if (SkyboxLoaderConsts.DebugMode)
                    Plugin.Log.LogWarning($"[SkyboxLoader] Material '{matName}' not found in bundle.");
                return;
            }

            var shader = AssetBundleRegistry.GetShader(shaderName);
            if (shader == null)
            {
                if (SkyboxLoaderConsts.DebugMode)
                    Plugin.Log.LogWarning($"[SkyboxLoader] Shader '{shaderName}' not found.");
                return;
            }

            mat.shader = shader;

            // All four references point at one material, so the per-update writes from
            // SkyboxController show in the rendered sky.
            SkyboxController._persistentSkyboxMat = mat;
            SkyboxController._skyboxMat = mat;
            __instance.skyboxMaterial = mat;
            RenderSettings.skybox = mat;

            // Called for both variants, although only the Expanded path in SkyboxController reads
            // the seed.
            SkyboxController.RollLevelSeed(dnm);
            if (SkyboxLoaderConsts.DebugMode)
                Plugin.Log.LogInfo($"[SkyboxLoader] Assigned '{matName}' ({variant})");
        }
    }

    internal class SkyboxSeedRpcReceiver : MonoBehaviour
    {
        [PunRPC]
        public void RPCA_SyncSkyboxSeed(float seed)
        {
            // The host keeps the seed it rolled itself.
            if (PhotonNetwork.IsMasterClient) return;
            SkyboxController.SetLevelSeedFromHost(seed);
            if (SkyboxControllerConsts.DebugMode)
                Plugin.Log.LogInfo($"[SkyboxController] Received host seed {seed:F3}");
        }
    }
}
