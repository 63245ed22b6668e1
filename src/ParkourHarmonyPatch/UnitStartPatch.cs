/*
 * Harmony postfix on Unit.Start that gives each unit's GameObject one ParkourModScriptBehaviour
 * and skips units that already have one.
 */
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using ParkourScripts;

namespace ParkourHarmonyPatch
{
    [HarmonyPatch(typeof(Unit), "Start")]
    public static class UnitStartPatch
    {
        static void Postfix(Unit __instance)
        {
            if (__instance == null) return;
            if (__instance.GetComponent<ParkourModScriptBehaviour>() == null)
                __instance.gameObject.AddComponent<ParkourModScriptBehaviour>();
        }
    }
}
