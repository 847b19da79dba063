/*
 * Makes drawers from the Betr Valheim mod keep eggs of only one quality, reaching the drawer and
 * quick-stack types by reflection and storing each drawer's quality as an int in its ZDO. Ready
 * resolves the drawer members once, and each patch that invokes them checks it in Prepare.
 * Deposits either go through Store, which checks Accepts and then calls Remember, or are refused
 * in a prefix and remembered in a postfix. Collection passes the dropped egg to the FindDrawer
 * postfix through TryStorePatch.current. DropContents and DropFor share dropQuality and
 * templatePatched, which the DropContents finalizer restores and clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WolfStars
{
    // Quality eggs in Betr Valheim drawers.
    // A drawer keeps eggs of exactly one quality: depositing, quick stack, drop collection, hover/name
    // and drops all treat the quality as part of what is stored. Drawers hold any amount of a prefab,
    // so distinguishing qualities needs one remembered number per drawer, kept in the drawer's ZDO.
    internal static class BetrEggs
    {
        /// <summary>
        /// ZDO int key for the drawer's egg quality; QualityOf reads a missing key as 1.
        /// </summary>
        private const string QualityKey = "wolfstars_egg_q";

        // The Betr types may be missing - look them up once.
        private static bool looked, ready;
        /// <summary>
        /// Reflected drawer members, filled by the first Ready call and left null if the drawer
        /// type is not found.
        /// </summary>
        private static MethodInfo zdoOf, deposit, countOf, nameOf, freeOf;
        /// <summary>
        /// Optional: it stays null without QuickStack, and only IntoDrawersPatch reads it, checking
        /// for null in its Prepare.
        /// </summary>
        private static FieldInfo quickDrawers;

        /// <summary>
        /// Quality of the drawer whose DropContents is running, and 0 at other times; DropFor
        /// leaves the prefab alone unless this is above 1.
        /// </summary>
        private static int dropQuality;
        /// <summary>
        /// Shared prefab whose quality was overwritten during the current DropContents, with its
        /// earlier quality in templateQuality; both are restored by the DropContents finalizer.
        /// </summary>
        private static ItemDrop templatePatched;
        private static int templateQuality;

        /// <summary>
        /// Returns null when the type or the method is missing, so a Prepare built on it skips the
        /// patch instead of failing.
        /// </summary>
        private static MethodInfo M(string type, string name, params Type[] args)
        {
            var t = AccessTools.TypeByName(type);
            return t == null ? null : AccessTools.Method(t, name, args);
        }

        /// <summary>
        /// Only the first call looks anything up; later calls return the cached answer, including
        /// false. The five drawer members are required, while the QuickStack field is optional.
        /// </summary>
        private static bool Ready()
        {
            if (looked) return ready;
            looked = true;
            var drawer = AccessTools.TypeByName("BetrValheim.Drawers.Drawer");
            // looked is already set, so a missing drawer type is never looked up again and ready
            // stays false.
            if (drawer == null) return false;
            zdoOf    = AccessTools.Method(drawer, "Zdo");
            deposit  = AccessTools.Method(drawer, "Deposit", new[] { typeof(string), typeof(int) });
            countOf  = AccessTools.PropertyGetter(drawer, "Count");
            nameOf   = AccessTools.PropertyGetter(drawer, "ItemName");
            freeOf   = AccessTools.PropertyGetter(drawer, "FreeSpace");
            var quick = AccessTools.TypeByName("BetrValheim.Storage.QuickStack");
            quickDrawers = quick == null ? null : AccessTools.Field(quick, "Drawers");
            ready = zdoOf != null && deposit != null && countOf != null && nameOf != null && freeOf != null;
            return ready;
        }

        // --- quality memory -------------------------------------------------------

        internal static bool Egg(ItemDrop.ItemData item)
        {
            // Null items and a disabled drawerEggs setting both count as not an egg.
            return Plugin.drawerEggs.Value && item != null && ZeroEggs.IsEgg(item);
        }

        // An egg prefab that may go into a drawer: grows into something, and not an excluded one.
        private static bool EggPrefab(string prefab)
        {
            if (!Plugin.drawerEggs.Value || string.IsNullOrEmpty(prefab)) return false;
            // Without a loaded ObjectDB no prefab qualifies; a qualifying prefab also needs an
            // EggGrow component.
            var egg = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            return egg != null && egg.GetComponent<EggGrow>() != null && !Plugin.EggExcluded(prefab);
        }

        private static ZDO Zdo(object drawer)
        {
            // The four wrappers cast the reflected results directly to the types this class
            // expects.
            return (ZDO)zdoOf.Invoke(drawer, null);
        }

        private static int Count(object drawer)
        {
            return (int)countOf.Invoke(drawer, null);
        }

        private static string Name(object drawer)
        {
            return (string)nameOf.Invoke(drawer, null);
        }

        private static int Free(object drawer)
        {
            return (int)freeOf.Invoke(drawer, null);
        }

        internal static int QualityOf(object drawer)
        {
            var zdo = Zdo(drawer);
            // No ZDO or no key gives 1, and stored values below 1 are raised to 1, so a stored 0
            // reads as 1.
            return zdo == null ? 1 : Mathf.Max(1, zdo.GetInt(QualityKey, 1));
        }

        // True when the drawer is empty or already holds this quality.
        private static bool Accepts(object drawer, int quality)
        {
            // An empty drawer takes any quality, so quality left from earlier contents blocks
            // nothing; an item quality of 0 is compared as 1.
            return Count(drawer) <= 0 || QualityOf(drawer) == Mathf.Max(1, quality);
        }

        private static void Remember(object drawer, int quality)
        {
            var zdo = Zdo(drawer);
            // Without a ZDO nothing is remembered, and QualityOf then reports 1.
            if (zdo != null) zdo.Set(QualityKey, Mathf.Max(1, quality));
        }

        /// <summary>
        /// Deposits up to amount and removes only what Deposit reports as stored. For example, with
        /// amount 20 and 12 stored, 12 leave the inventory and 8 stay. The quality is remembered
        /// only when something went in.
        /// </summary>
        private static int Store(object drawer, Inventory inv, ItemDrop.ItemData item, string prefab, int amount)
        {
            if (amount <= 0 || !Accepts(drawer, item.m_quality)) return 0;
            // The quality is read before RemoveItem changes the stack.
            var quality = item.m_quality;
            var stored = (int)deposit.Invoke(drawer, new object[] { prefab, amount });
            if (stored > 0)
            {
                Remember(drawer, quality);
                inv?.RemoveItem(item, stored);
            }
            return stored;
        }

        // --- a drawer in reach of a dropped egg -----------------------------------

        // The drawer Collector found for a dropped egg is dropped again when it keeps another quality.
        internal static void PatchFindDrawer(Harmony harmony)
        {
            var collector = AccessTools.TypeByName("BetrValheim.Collect.Collector");
            var find = collector == null ? null : AccessTools.FirstMethod(collector, m => m.Name == "FindDrawer");
            // FindDrawer is matched by name alone; without it, or without the reflected drawer
            // members, nothing is patched.
            if (find == null || !Ready()) return;
            try
            {
                // Applied by hand so that a failure is logged and the rest of the mod still loads.
                harmony.Patch(find, postfix: new HarmonyMethod(typeof(BetrEggs), nameof(FindDrawerPostfix)));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("[wolfstars] could not patch BetrValheim FindDrawer (" + e.Message +
                    ") - an egg next to a drawer of another quality stays on the ground");
            }
        }

        /// <summary>
        /// current is set only inside Collector.TryStore, so FindDrawer calls made elsewhere are
        /// left unchanged; a null result makes the collector find no drawer.
        /// </summary>
        private static void FindDrawerPostfix(ref object __result)
        {
            var drop = TryStorePatch.current;
            if (__result == null || drop == null || !Egg(drop.m_itemData)) return;
            if (!Accepts(__result, drop.m_itemData.m_quality)) __result = null; // stays on the ground
        }

        // --- tooltip and name ----------------------------------------------------

        [HarmonyPatch]
        private static class HoverPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "GetHoverText"); }
            /// <summary>
            /// The patch is applied only when the target exists and the drawer members resolved.
            /// </summary>
            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            private static void Postfix(object __instance, ref string __result)
            {
                // Only non-empty drawers whose item is an allowed egg prefab are changed; quality
                // 1 adds nothing, so a drawer of quality 3 shows an extra yellow line reading
                // quality 3.
                if (__result == null || Count(__instance) <= 0 || !EggPrefab(Name(__instance))) return;
                var quality = QualityOf(__instance);
                if (quality > 1) __result = __result + string.Format("\n<color=yellow>quality {0}</color>", quality);
            }
        }

        /// <summary>
        /// The same rules as the tooltip apply to the hover name, which gets a short suffix such as
        /// " (quality 3)".
        /// </summary>
        [HarmonyPatch]
        private static class HoverNamePatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "GetHoverName"); }
            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            private static void Postfix(object __instance, ref string __result)
            {
                if (__result == null || Count(__instance) <= 0 || !EggPrefab(Name(__instance))) return;
                var quality = QualityOf(__instance);
                if (quality > 1) __result = __result + string.Format(" (quality {0})", quality);
            }
        }

        // --- drops from the drawer -----------------------------------------------

        // Eggs dropped from the drawer carry the drawer's quality.
        [HarmonyPatch]
        private static class DropContentsPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "DropContents"); }
            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            private static void Prefix(object __instance)
            {
                // An empty drawer records 0, which stops DropFor from changing anything.
                dropQuality = Count(__instance) > 0 ? QualityOf(__instance) : 0;
            }

            /// <summary>
            /// A finalizer also runs when DropContents throws, so the shared prefab always gets its
            /// quality back and the state is cleared.
            /// </summary>
            private static void Finalizer()
            {
                if (templatePatched != null) templatePatched.m_itemData.m_quality = templateQuality;
                templatePatched = null;
                dropQuality = 0;
            }
        }

        // DropFor returns the shared prefab - its quality is set only while DropContents runs.
        [HarmonyPatch]
        private static class DropForPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "DropFor", new[] { typeof(string) }); }
            private static bool Prepare() { return TargetMethod() != null; }

            private static void Postfix(ItemDrop __result)
            {
                // Only the first egg prefab in a DropContents call is changed; changing it a
                // second time would save the drawer's quality as the original quality.
                if (dropQuality <= 1 || __result == null || templatePatched != null || !EggPrefab(Utils.GetPrefabName(__result.gameObject))) return;
                templatePatched = __result;
                templateQuality = __result.m_itemData.m_quality;
                // The prefab is shared, so anything spawned from it before the finalizer runs
                // carries the drawer's quality.
                __result.m_itemData.m_quality = dropQuality;
            }
        }

        // --- storing from a player inventory ------------------------------------

        [HarmonyPatch]
        private static class UseItemPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "UseItem", new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) }); }
            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            /// <summary>
            /// Non-eggs keep __state 0 and run normally. An egg of another quality shows a message,
            /// reports false and skips the original UseItem.
            /// </summary>
            private static bool Prefix(object __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result, out int __state)
            {
                __state = 0;
                if (!Egg(item)) return true;
                __state = Mathf.Max(1, item.m_quality);
                if (Accepts(__instance, __state)) return true;
                if (user != null)
                    user.Message(MessageHud.MessageType.Center, string.Format("This drawer holds quality {0} eggs", QualityOf(__instance)));
                __result = false;
                return false;
            }

            private static void Postfix(object __instance, bool __result, int __state)
            {
                // The quality is remembered only when the original UseItem succeeded.
                if (__state > 0 && __result) Remember(__instance, __state);
            }
        }

        [HarmonyPatch]
        private static class DepositFromPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Drawers.Drawer", "DepositFrom", new[] { typeof(Inventory), typeof(string) }); }
            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            // Every stack of the prefab is stored on its own, so the drawer's quality is checked per stack.
            private static bool Prefix(object __instance, Inventory inventory, string prefabName, ref int __result)
            {
                // Non-egg prefabs and a null inventory leave the original method to run.
                if (inventory == null || !EggPrefab(prefabName)) return true;
                var total = 0;
                // The loop runs over a copy because Store removes items from the inventory as it
                // goes.
                foreach (var stack in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
                {
                    if (stack.m_equipped || stack.m_dropPrefab == null || stack.m_dropPrefab.name != prefabName) continue;
                    // Stacks are checked against the drawer one at a time. With an empty drawer, a
                    // first stack of quality 2 sets quality 2, and a later stack of quality 1 then
                    // stores 0 and stays in the inventory.
                    total += Store(__instance, inventory, stack, prefabName, stack.m_stack);
                }
                __result = total;
                // The original DepositFrom is skipped, and the sum stored is returned in its
                // place.
                return false;
            }
        }

        [HarmonyPatch]
        private static class IntoDrawersPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Storage.QuickStack", "IntoDrawers", new[] { typeof(Inventory), typeof(ItemDrop.ItemData) }); }
            private static bool Prepare() { return TargetMethod() != null && Ready() && quickDrawers != null; }

            /// <summary>
            /// An egg stack is spread over the quick-stack drawers in list order until none is
            /// left, and the original method is skipped.
            /// </summary>
            private static bool Prefix(Inventory source, ItemDrop.ItemData item, ref int __result)
            {
                if (!Egg(item) || item.m_dropPrefab == null) return true;
                var prefab = item.m_dropPrefab.name;
                var remaining = item.m_stack;
                var stored = 0;
                // If the field does not hold an IList, nothing is stored and the result is 0.
                var all = quickDrawers.GetValue(null) as IList;
                if (all != null)
                    foreach (var drawer in all)
                    {
                        if (remaining <= 0) break;
                        var unity = drawer as UnityEngine.Object;
                        // This uses Unity's overloaded null test, so destroyed drawers and entries
                        // that are not Unity objects are skipped.
                        if (unity == null) continue;
                        // Only drawers named for this prefab and with free space are tried; Store
                        // then refuses those of another quality.
                        if (Name(drawer) != prefab || Free(drawer) <= 0) continue;
                        var done = Store(drawer, source, item, prefab, remaining);
                        // remaining is counted here instead of reread from the item. For example,
                        // a stack of 30 with drawers taking 10 and then 20 reaches 0 and the loop
                        // stops.
                        remaining -= done;
                        stored += done;
                    }
                __result = stored;
                return false;
            }
        }

        // Quick stack never takes eggs back out of drawers.
        [HarmonyPatch]
        private static class FromDrawersPatch
        {
            private static MethodBase TargetMethod() { return M("BetrValheim.Storage.QuickStack", "FromDrawers", new[] { typeof(ItemDrop.ItemData), typeof(int) }); }
            private static bool Prepare() { return TargetMethod() != null; }

            /// <summary>
            /// __0 is the first argument. Eggs are reported as 0 taken out and the original is
            /// skipped; other items run normally.
            /// </summary>
            private static bool Prefix(ItemDrop.ItemData __0, ref int __result)
            {
                if (!Egg(__0)) return true;
                __result = 0;
                return false;
            }
        }

        // --- pickups --------------------------------------------------------------

        [HarmonyPatch]
        private static class TryStorePatch
        {
            // Remember the item being stored, so FindDrawer can check drawers by quality.
            internal static ItemDrop current;

            private static MethodBase TargetMethod() { return M("BetrValheim.Collect.Collector", "TryStore", new[] { typeof(ItemDrop) }); }
            private static bool Prepare() { return TargetMethod() != null; }

            /// <summary>
            /// The finalizer clears current even when TryStore throws, so a stale egg cannot affect
            /// later FindDrawer calls.
            /// </summary>
            private static void Prefix(ItemDrop drop) { current = drop; }
            private static void Finalizer() { current = null; }
        }

        [HarmonyPatch]
        private static class StoreInDrawerPatch
        {
            private static MethodBase TargetMethod()
            {
                var t = AccessTools.TypeByName("BetrValheim.Collect.Collector");
                return t == null ? null : AccessTools.FirstMethod(t, m => m.Name == "StoreInDrawer");
            }

            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            /// <summary>
            /// __0 is the drawer and __1 the dropped item, matched by position. A drawer of another
            /// quality returns false and skips the original.
            /// </summary>
            private static bool Prefix(object __0, ItemDrop __1, ref bool __result, out int __state)
            {
                __state = 0;
                if (__0 == null || __1 == null || !Egg(__1.m_itemData)) return true;
                __state = Mathf.Max(1, __1.m_itemData.m_quality);
                if (Accepts(__0, __state)) return true;
                __result = false; // a drawer of another quality - the egg stays on the ground
                return false;
            }

            private static void Postfix(object __0, bool __result, int __state)
            {
                // The quality is remembered only when the original StoreInDrawer reports success.
                if (__state > 0 && __result && __0 != null) Remember(__0, __state);
            }
        }
        [HarmonyPatch]
        private static class GiveToPatch
        {
            private static MethodBase TargetMethod()
            {
                var t = AccessTools.TypeByName("BetrValheim.Drawers.Drawer");
                return t == null ? null : AccessTools.FirstMethod(t, m => m.Name == "GiveTo");
            }

            private static bool Prepare() { return TargetMethod() != null && Ready(); }

            /// <summary>
            /// For the duration of GiveTo, the given egg temporarily takes the drawer's quality,
            /// and __state keeps its own quality.
            /// </summary>
            private static void Prefix(object __instance, ItemDrop __1, out int __state)
            {
                __state = 0;
                if (__1 == null || !EggPrefab(Utils.GetPrefabName(__1.gameObject))) return;
                __state = __1.m_itemData.m_quality;
                __1.m_itemData.m_quality = QualityOf(__instance);
            }

            private static void Finalizer(ItemDrop __1, int __state)
            {
                // Runs even when GiveTo throws, putting back the quality saved in __state.
                if (__state > 0 && __1 != null) __1.m_itemData.m_quality = __state;
            }
        }

        // --- chests ---------------------------------------------------------------

        // With separateEggs on, a chest that holds this egg only in other qualities does not suit it.
        [HarmonyPatch]
        private static class SuitsPatch
        {
            private static MethodBase TargetMethod()
            {
                var t = AccessTools.TypeByName("BetrValheim.Storage.ChestRules");
                return t == null ? null : AccessTools.FirstMethod(t, m => m.Name == "Suits");
            }

            private static bool Prepare() { return TargetMethod() != null; }

            /// <summary>
            /// This can only turn true into false. Any stack of the same name and quality keeps
            /// true, and an egg the chest lacks entirely still suits. A chest holding only quality
            /// 1 of this egg rejects a quality 2 one.
            /// </summary>
            private static void Postfix(Inventory inventory, ItemDrop.ItemData item, ref bool __result)
            {
                if (!__result || !Plugin.separateEggs.Value || inventory == null || item == null || !ZeroEggs.IsEgg(item)) return;
                var other = false;
                foreach (var stack in inventory.GetAllItems())
                {
                    if (stack.m_shared.m_name != item.m_shared.m_name) continue;
                    if (stack.m_quality == item.m_quality) return;
                    other = true;
                }
                if (other) __result = false;
            }
        }
    }
}
