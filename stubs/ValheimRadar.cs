// Stand-in for ValheimRadar, another mod, which can't be had here: a plug-in that keeps a minimap pin
// for each creature, named with its name and a star for every star. The pin is "shown" as a log line.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ValheimRadar
{
    [BepInPlugin("HampusToft.ValheimRadar", "ValheimRadar", "1.0.0")]
    public class RadarPlugin : BaseUnityPlugin
    {
        // A creature's pin follows its level.
        private void Awake()
        {
            PinManager.Log = Logger;
            new Harmony("HampusToft.ValheimRadar").Patch(AccessTools.Method(typeof(Character), nameof(Character.SetLevel)),
                postfix: new HarmonyMethod(typeof(PinManager), nameof(PinManager.UpdatePin)));
        }
    }

    public static class PinManager
    {
        internal static ManualLogSource Log;
        public static readonly Dictionary<Character, string> Pins = new Dictionary<Character, string>();

        public static void UpdatePin(Character __instance)
        {
            ApplyPinName(__instance, (Utils.GetPrefabName(__instance.gameObject) + " " + new string('★', __instance.GetLevel() - 1)).TrimEnd());
        }

        public static void ApplyPinName(Character character, string name)
        {
            Pins[character] = name;
            Log.LogInfo("pin: " + name);
        }
    }
}
