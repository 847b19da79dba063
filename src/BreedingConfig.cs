using HarmonyLib;
using UnityEngine;

namespace WolfStars;

// Breeding level control: each birth rolls a chance to give the offspring one level above the
// parent (capped by the configured max level).
[HarmonyPatch(typeof(Procreation), nameof(Procreation.Procreate))]
internal static class BreedLevelPatch
{
    // raise the minimum offspring level for this birth only; the finalizer restores it
    private static void Prefix(Procreation __instance, Character ___m_character, out int __state)
    {
        // -1 marks "nothing changed", so the finalizer only restores a value this prefix actually
        // overwrote.
        __state = -1;
        if (!Plugin.controlBreeding.Value || ___m_character == null)
            return;

        int parentLevel = ___m_character.GetLevel();
        if (parentLevel >= Plugin.breedMaxLevel.Value)
            return;
        // The chance is a percentage: with 25, rolls from 0 to just under 25 pass, about one birth
        // in four.
        if (UnityEngine.Random.value * 100f >= Plugin.breedLevelUpChance.Value)
            return; // offspring keeps vanilla's level

        __state = __instance.m_minOffspringLevel;
        // Only raises the minimum and never lowers one that is already higher.
        if (parentLevel + 1 > __instance.m_minOffspringLevel)
            __instance.m_minOffspringLevel = parentLevel + 1;
    }

    /// <summary>
    /// A finalizer also runs when Procreate throws, so the minimum is always put back.
    /// </summary>
    private static void Finalizer(Procreation __instance, int __state)
    {
        if (__state >= 0)
            __instance.m_minOffspringLevel = __state;
    }
}

// override the maximum number of creatures allowed for breeding
[HarmonyPatch(typeof(Procreation), nameof(Procreation.Awake))]
internal static class BreedCountPatch
{
    private static void Postfix(Procreation __instance)
    {
        // A value of 0 or below keeps the game's own limit.
        if (Plugin.controlBreeding.Value && Plugin.breedMaxCreatures.Value > 0)
            __instance.m_maxCreatures = Plugin.breedMaxCreatures.Value;
    }
}
