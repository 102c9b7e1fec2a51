/*
 * Groups static settings for several features into separate holder classes: a DebugMode flag for
 * each, all starting false, plus skybox material names, shader names and a runtime name suffix.
 * The DebugMode flags are plain static fields, not constants, so code can change them while
 * running.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

namespace TechnicalTweaks;

public static class DayNightManager_Start_AngleOffsetZ_Consts
{
	public static bool DebugMode   = false;
}

public static class PlayerLightRemovalConsts
{
	public static bool DebugMode   = false;
}

public static class SkyboxLoaderConsts
{
	public static bool DebugMode   = false;
	public const string VanillaPlusMaterial = "Skybox2";
	public const string ExpandedMaterial = "Skybox3";
	public const string VanillaPlusShader = "Lit Clouds Sky (Clean) Plus";
	public const string ExpandedShader = "Lit Clouds Sky (Clean) Halo";
	public const string RuntimeSuffix = "_Runtime";
}

public static class MutationsConsts
{
	public static bool   DebugMode = false;
}
