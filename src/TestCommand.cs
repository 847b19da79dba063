/*
 * Registers a cheat console command that sets the level of the nearest creature Plugin.Applies
 * accepts, for checking star looks in game.
 */
using HarmonyLib;
using UnityEngine;

namespace WolfStars;

// Console command for testing: "wolfstars_level <level>" sets the level of the nearest WolfStars creature near you
[HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
internal static class TestCommand
{
    private static bool added;

    private static void Postfix()
    {
        // The flag registers the command only on the first InitTerminal call.
        if (added)
            return;
        added = true;

        new Terminal.ConsoleCommand("wolfstars_level", "[level] - set the level of the nearest WolfStars creature within 30 m (stars = level - 1)",
            args =>
            {
                Player player = Player.m_localPlayer;
                if (player == null)
                    return;
                // The level falls back to 1 when TryParameterInt cannot read argument 1, and
                // values below 1 are raised to 1 before SetLevel.
                int lvl = args.TryParameterInt(1, 1);

                Character target = null;
                // Starting at the 30 m limit means only creatures strictly closer are picked and
                // the closest one wins; players are skipped.
                float best = 30f;
                foreach (var c in Character.GetAllCharacters())
                {
                    if (c == null || c.IsPlayer() || !Plugin.Applies(c))
                        continue;
                    float d = Vector3.Distance(c.transform.position, player.transform.position);
                    if (d < best)
                    {
                        best = d;
                        target = c;
                    }
                }

                if (target == null)
                {
                    args.Context.AddString("no WolfStars creature within 30 m");
                    return;
                }
                target.SetLevel(Mathf.Max(1, lvl));
                // The reported level is read back from the creature after SetLevel.
                args.Context.AddString($"{Utils.GetPrefabName(target.gameObject)} set to level {target.GetLevel()} ({target.GetLevel() - 1} stars)");
            }, isCheat: true);
    }
}
