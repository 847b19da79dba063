/*
 * Shortens long runs of stars in pin names from the Radar mod when it is loaded; TryPatch adds a
 * prefix to its pin naming that rewrites the name argument through Shorten before Radar uses it.
 */
using System.Text;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace WolfStars
{
    // Runs of at least radarFrom stars in Radar's pin names are written as a count ("5x★");
    // shorter runs and all other text stay as Radar wrote them.
    internal static class RadarCompat
    {
        internal const string RadarGuid = "HampusToft.ValheimRadar";
        private const char Star = '★';

        internal static void TryPatch(Harmony harmony)
        {
            // Nothing is patched unless Radar is loaded.
            if (!Chainloader.PluginInfos.ContainsKey(RadarGuid)) return;
            var apply = AccessTools.Method("ValheimRadar.PinManager:ApplyPinName");
            if (apply == null)
            {
                Plugin.Log.LogWarning("[wolfstars] ValheimRadar found but PinManager.ApplyPinName is missing - radar stars left as they are");
                return;
            }
            harmony.Patch(apply, prefix: new HarmonyMethod(typeof(RadarCompat), nameof(Prefix)));
            Plugin.Log.LogInfo("[wolfstars] ValheimRadar found - long star runs on its pins are shortened");
        }

        private static void Prefix(ref string name)
        {
            if (!Plugin.radarAbbreviate.Value || string.IsNullOrEmpty(name) || name.IndexOf(Star) < 0) return;
            name = Shorten(name, Plugin.radarFrom.Value);
        }

        /// <summary>
        /// Example: with from 3, "Wolf ★★★★★" becomes "Wolf 5x★" while "★★" stays; with from at 1
        /// or below, even a single star becomes "1x★".
        /// </summary>
        internal static string Shorten(string text, int from)
        {
            var result = new StringBuilder(text.Length);
            var i = 0;
            while (i < text.Length)
            {
                if (text[i] != Star) { result.Append(text[i++]); continue; }
                var run = 0;
                for (; i < text.Length && text[i] == Star; i++) run++;
                if (run >= from) result.Append(run).Append('x').Append(Star);
                else result.Append(Star, run);
            }
            return result.ToString();
        }
    }

}
