/*
 * Game patches, each switched by a Plugin setting: longer names for tames, a star cap in SetLevel,
 * harder hits on tames with tamed-only weapons, an incubation wait for eggs, no build damage from
 * tames, and a level cap for loot rolls. The patches share no state; the only lasting state is
 * one-time log flags and per-prefab sets. DropsPatch lowers the level field before
 * GenerateDropList and restores it in its finalizer.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WolfStars
{
    [HarmonyPatch(typeof(TextInput), nameof(TextInput.RequestText))]
    internal static class TameNamePatch
    {
        private static void Prefix(TextReceiver __0, ref int __2)
        {
            // __0 is the text receiver and __2 the length limit, by position; the limit is only
            // raised, and only for Tameable receivers.
            if (Plugin.longNames.Value && __0 is Tameable && __2 < Plugin.nameLength.Value)
                __2 = Plugin.nameLength.Value;
        }
    }

    [HarmonyPatch(typeof(Character), "SetLevel")]
    internal static class MaxStarsPatch
    {
        private static void Prefix(Character __instance, ref int level)
        {
            if (!Plugin.limitStars.Value || !Plugin.Applies(__instance)) return;
            // Level is stars plus one, so a cap of 2 stars gives level 3, and a requested level 5
            // becomes 3.
            var max = Plugin.MaxStarsFor(Utils.GetPrefabName(__instance.gameObject)) + 1;
            if (level > max) level = max;
        }
    }

    // A tamed-only weapon in the local player's hands hits a tame harder:
    //  - butcherOneHit: the hit does at least twice the tame's max health plus 10
    //  - otherwise: a flat multiplier (butcherMult), optionally times the tame's level
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class ButcherPatch
    {
        /// <summary>
        /// Logs only the first boosted hit per session.
        /// </summary>
        private static bool reported;

        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null || __instance.IsPlayer() || !__instance.IsTamed()) return;
            var player = Player.m_localPlayer;
            if (player == null || hit.GetAttacker() != player) return;
            var weapon = player.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared == null || !weapon.m_shared.m_tamedOnly) return;

            var before = hit.GetTotalDamage();
            if (Plugin.butcherOneHit.Value)
            {
                // Comfortably more than the tame's whole health; a larger hit is kept.
                var minimum = __instance.GetMaxHealth() * 2f + 10f;
                // Only the base damage field is raised; a tame with 100 max health gets at least
                // 210.
                if (hit.m_damage.m_damage < minimum) hit.m_damage.m_damage = minimum;
            }
            else
            {
                float mult = Plugin.butcherMult.Value;
                // Example: butcherMult 2 on a level 3 tame gives 6; a level below 1 counts as 1.
                if (Plugin.butcherStars.Value) mult *= Mathf.Max(1, __instance.GetLevel());
                if (mult != 1f) hit.ApplyModifier(mult);
            }

            if (!reported)
            {
                reported = true;
                Plugin.Log.LogInfo("[wolfstars] butcher knife on " + Utils.GetPrefabName(__instance.gameObject) +
                    " level " + __instance.GetLevel() + " " +
                    string.Format("(max health {0:0}): damage {1:0} -> {2:0}",
                        __instance.GetMaxHealth(), before, hit.GetTotalDamage()));
            }
        }
    }

    // An egg that may grow still waits until incubationDelay seconds have passed since its spawn time.
    // 0 turns the delay off; excluded eggs are not held back.
    [HarmonyPatch(typeof(EggGrow), "CanGrow")]
    internal static class IncubationDelayPatch
    {
        /// <summary>
        /// One log line per egg prefab per session.
        /// </summary>
        private static readonly HashSet<string> reported = new HashSet<string>();

        private static void Postfix(EggGrow __instance, ref bool __result)
        {
            int delay = Plugin.incubationDelay.Value;
            // A true result can only turn false; a delay of 0 or less disables the patch.
            if (!__result || delay <= 0 || __instance == null) return;
            var nview = __instance.GetComponent<ZNetView>();
            var zdo = nview != null && nview.IsValid() ? nview.GetZDO() : null;
            if (zdo == null || ZNet.instance == null) return;
            string prefab = Utils.GetPrefabName(__instance.gameObject);
            if (Plugin.EggExcluded(prefab)) return;
            long spawned = zdo.GetLong(ZDOVars.s_spawnTime, 0L);
            // A spawn time of 0 means none was recorded, and the egg is not held back.
            if (spawned == 0) return;
            // The spawn time is stored as DateTime ticks. With a 600 s delay, an egg 120 s old
            // keeps waiting.
            double grounded = (ZNet.instance.GetTime() - new System.DateTime(spawned)).TotalSeconds;
            if (grounded >= delay) return;
            __result = false;
            if (reported.Add(prefab))
                Plugin.Log.LogInfo("[wolfstars] incubation delay: " + prefab + " waits until " + delay + " s on the ground (now " +
                    string.Format("{0:0}", grounded) + " s)");
        }
    }

    // With tameNoStructureDamage on, hits by tamed creatures do no damage to build pieces.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
    internal static class TameStructurePatch
    {
        private static bool reported;

        private static bool Prefix(WearNTear __instance, HitData hit)
        {
            if (!Plugin.tameNoStructureDamage.Value || hit == null) return true;
            var attacker = hit.GetAttacker();
            // Any attacker that is not a tamed creature lets Damage run normally; for tames,
            // returning false skips it, so the piece takes no damage.
            if (attacker == null || attacker.IsPlayer() || !attacker.IsTamed()) return true;
            if (!reported)
            {
                reported = true;
                Plugin.Log.LogInfo("[wolfstars] tame hit on a build piece ignored: " +
                    Utils.GetPrefabName(attacker.gameObject) + " -> " +
                    Utils.GetPrefabName(__instance.gameObject) +
                    string.Format(" ({0:0} damage)", hit.GetTotalDamage()));
            }
            return false;
        }
    }

    // Loot is rolled as if the character had at most the configured drop stars; its level is put back
    // afterwards.
    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    internal static class DropsPatch
    {
        private static void Prefix(CharacterDrop __instance, out int __state)
        {
            __state = 0;
            var character = __instance.GetComponent<Character>();
            Plugin.ReportUncovered(character, "drops");
            if (!Plugin.AppliesDrops(character)) return;
            var maxLevel = Plugin.DropStarsFor(Utils.GetPrefabName(character.gameObject)) + 1;
            // The field is written directly, so SetLevel and its star cap are not triggered. With
            // 1 drop star the cap is level 2: a level 3 creature rolls as level 2 and __state
            // keeps 3.
            var level = levelRef(character);
            if (level <= maxLevel) return;
            __state = level;
            levelRef(character) = maxLevel;
            // GenerateDropList can run many times; log each prefab once per session.
            var name = Utils.GetPrefabName(character.gameObject);
            if (cappedOnce.Add(name))
                Plugin.Log.LogInfo(string.Format("[wolfstars] drops capped: {0} level {1} ({2} stars) rolls drops as level {3} ({4} stars)",
                    name, level, level - 1, maxLevel, maxLevel - 1));
        }

        /// <summary>
        /// A finalizer, so the saved level is restored even if GenerateDropList throws; __state 0
        /// means the level was not changed.
        /// </summary>
        private static void Finalizer(CharacterDrop __instance, int __state)
        {
            if (__state == 0) return;
            var character = __instance.GetComponent<Character>();
            if (character != null) levelRef(character) = __state;
        }

        private static readonly HashSet<string> cappedOnce = new HashSet<string>();
        private static readonly AccessTools.FieldRef<Character, int> levelRef = AccessTools.FieldRefAccess<Character, int>("m_level");
    }
}
