using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace WolfStars;

// Raise the max quality of egg prefabs so they can grow and hatch up to the configured level.
// This is applied to ObjectDB's item list on load and to the copy made while a world is loaded.
[HarmonyPatch]
internal static class EggQualityPatch
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        // Both loads need the raise, because the in-game copy is filled from another database.
        yield return AccessTools.Method(typeof(ObjectDB), "Awake");       // world/default DB load
        yield return AccessTools.Method(typeof(ObjectDB), "CopyOtherDB"); // real DB -> in-game copy
    }

    // run last, so it also covers mods that change egg prefabs in their own ObjectDB patches
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(ObjectDB __instance)
    {
        if (!Plugin.eggFix.Value || __instance == null || __instance.m_items == null)
            return;
        int limit = Plugin.eggMaxQuality.Value;
        List<string> changed = new();
        foreach (var item in __instance.m_items)
        {
            // Non-egg items and excluded names are left untouched.
            if (item == null || item.GetComponent<EggGrow>() == null || Plugin.EggExcluded(item.name))
                continue;
            var drop = item.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                continue;
            var shared = drop.m_itemData.m_shared;
            // Only raises the limit; eggs already above it keep their higher value.
            if (shared.m_maxQuality < limit)
            {
                changed.Add($"{item.name} {shared.m_maxQuality}->{limit}");
                shared.m_maxQuality = limit;
            }
        }
        if (changed.Count > 0)
            Plugin.Log.LogInfo("[wolfstars] egg max quality raised: " + string.Join(", ", changed));
    }
}

// Quality 0 eggs are raised to quality 1
internal static class ZeroEggs
{
    /// <summary>
    /// Results are cached by drop prefab name. An exclusion change after the first lookup of a name
    /// is not seen by IsEgg.
    /// </summary>
    private static readonly Dictionary<string, bool> isEgg = new();

    internal static bool IsEgg(ItemDrop.ItemData item)
    {
        var drop = item?.m_dropPrefab;
        if (drop == null)
            return false;
        if (!isEgg.TryGetValue(drop.name, out bool egg))
        {
            // Items without a drop prefab count as non-eggs and are never raised.
            egg = drop.GetComponent<EggGrow>() != null && !Plugin.EggExcluded(drop.name);
            isEgg[drop.name] = egg;
        }
        return egg;
    }

    internal static void Fix(ItemDrop.ItemData item)
    {
        if (Plugin.zeroEggFix.Value && item != null && item.m_quality < 1 && IsEgg(item))
            item.m_quality = 1;
    }

    // eggs inside inventories
    [HarmonyPatch]
    private static class InventoryLoadPatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            // Both Load overloads are patched so every inventory load path is covered.
            yield return AccessTools.Method(typeof(Inventory), "Load", new[] { typeof(ZPackage) });
            yield return AccessTools.Method(typeof(Inventory), "Load", new[] { typeof(ZPackage), typeof(bool) });
        }

        private static void Postfix(Inventory __instance)
        {
            // The setting is checked once here instead of only per item.
            if (!Plugin.zeroEggFix.Value)
                return;
            foreach (var item in __instance.GetAllItems())
                Fix(item);
        }
    }

    // items outside inventories (world drops)
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.LoadFromZDO))]
    private static class DropLoadPatch
    {
        /// <summary>
        /// Runs after the saved quality was read into itemData, so the loaded value is the one
        /// corrected.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData itemData) => Fix(itemData);
    }

    // the quality setter (covers newly set qualities):
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.SetQuality))]
    private static class SetQualityPatch
    {
        private static void Prefix(ItemDrop __instance, ref int quality)
        {
            // Changing the ref argument before the setter runs means an egg never stores a quality
            // below 1. The instance is mapped to its prefab name so exclusions match.
            if (Plugin.zeroEggFix.Value && quality < 1 && __instance != null &&
                __instance.GetComponent<EggGrow>() != null && !Plugin.EggExcluded(Utils.GetPrefabName(__instance.gameObject)))
                quality = 1;
        }
    }
}
