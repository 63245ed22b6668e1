/*
 * Entry point of a BepInEx plugin. On Awake it applies every Harmony patch in this assembly, then
 * creates a persistent GameObject that carries ConstTimeApplyBehaviour, so time control survives
 * scene loads. The static Log, LogWarning and LogError helpers add the modName prefix to each
 * message, and the other scripts share them. All three print only when enableDebug is true, so by
 * default they print nothing.
 */
using BepInEx;
using UnityEngine;
using System.Reflection;
using HarmonyLib;
using ParkourScripts;

namespace Parkour
{
    [BepInPlugin("CaltaRia.Parkour", "Parkour", "1.0.4")]
    class Loader : BaseUnityPlugin
    {
        public static bool enableDebug = false;
        public static string modName = "Parkour";
        private void Awake()
        {
            try
            {
                Debug.Log(string.Format("Loading {0}!", modName));
                ApplyHarmony();
                // ApplyHarmony catches its own exceptions and returns normally, so the
                // time-control object is still created when patching fails.
                GameObject timeControlObject = new GameObject("ConstTimeApplierObject");
                DontDestroyOnLoad(timeControlObject);
                timeControlObject.AddComponent<ConstTimeApplyBehaviour>();
                Debug.Log(modName + " Successfully loaded!");
            }
            catch (System.Exception e)
            {
                Loader.LogError("Fatal error, mod loading failed: " + e);
                Loader.LogWarning("Please contact CaltaRia or try reloading the game for proper installation...");
            }
        }

        private void ApplyHarmony()
        {
            try
            {
                // The Harmony instance id is modName, and PatchAll scans this assembly for
                // [HarmonyPatch] classes such as UnitStartPatch.
                Harmony harmony = new Harmony(modName);
                harmony.PatchAll(Assembly.GetExecutingAssembly());
                Log("Harmony patched successfully!");
            }
            catch (System.Exception e)
            {
                Loader.LogError("Harmony patch failed: " + e);
                Loader.LogWarning("Please contact CaltaRia or try reloading the game for proper installation...");
            }
        }

        public static void Log(string message)
        {
            if (enableDebug)
                Debug.Log(modName + " [Log] : " + message);
        }

        public static void LogWarning(string message)
        {
            if (enableDebug)
                Debug.LogWarning(modName + " [Warn] : " + message);
        }

        public static void LogError(string message)
        {
            if (enableDebug)
                Debug.LogError(modName + " [Error] :" + message);
        }
    }
}
