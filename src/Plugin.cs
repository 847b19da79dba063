/*
 * Registers the plugin's settings with BepInEx, turns them into lookup tables, and answers
 * per-creature questions for the Harmony patches applied at startup. Awake binds a section for
 * each known creature plus the global sections. It hooks SettingChanged so that ParseCreatures and
 * ParseTints rebuild creatureSet and tintList whenever their settings change, then patches the
 * assembly. The static helpers resolve a prefab name through BaseName, or DropName for drops,
 * against creatureSet before reading that creature's own entries, and fall back to the global
 * [Looks] or [Drops] values when the name has no section. Both tables are replaced whole rather
 * than edited in place, so readers only hold a finished set or list.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace WolfStars
{
    /// <summary>
    /// The soft dependencies make BepInEx load this plugin after those two when they are installed,
    /// without failing when they are absent.
    /// </summary>
    [BepInPlugin(Guid, "WolfStars", Version)]
    [BepInDependency("HampusToft.ValheimRadar", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dezzycode.valheim.betrvalheim", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id in Awake.
        /// </summary>
        public const string Guid = "wick.wolfstars";
        public const string Version = "1.8.18";

        /// <summary>
        /// Assigned first thing in Awake, because ParseTints can log a warning during the initial
        /// parse further down.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Each name gets an on/off toggle in [Creatures] and its own config section named after
        /// it; the strings are matched against prefab names.
        /// </summary>
        private static readonly string[] KnownCreatures = { "Wolf", "Boar", "Lox", "Hen", "Asksvin", "Deer", "Neck", "Bjorn", "Hare" };
        /// <summary>
        /// Parsed by ParseTints into bands of 'fromStars:R,G,B' separated by ';'.
        /// </summary>
        private const string DefaultTints =
            "3:0.02,0.03,0.08; 5:0,0.065,0.065; 7:0.02,0.08,0.01; 9:0.085,0.07,0; " +
            "11:0.1,0.02,0.01; 13:0.085,0,0.08; 15:0.05,0.01,0.1; 17:0.07,0.07,0.085; 19:0.32,0.12,0";

        /// <summary>
        /// Static so that patch classes can read the settings without a plugin instance; all of
        /// them are bound in Awake before any patch is applied.
        /// </summary>
        internal static ConfigEntry<string> extraCreatures, tints;
        internal static ConfigEntry<int> maxDropStars;
        internal static ConfigEntry<float> scalePerStar, maxScale, glowStrength;
        internal static ConfigEntry<bool> naturalFur, limitStars, butcherStars, butcherOneHit, keepModelSize, tintAllParts;
        internal static ConfigEntry<bool> addMissingLooks;
        internal static ConfigEntry<string> eggExclude;
        internal static ConfigEntry<float> butcherMult;
        internal static ConfigEntry<bool> radarAbbreviate, longNames, eggFix, zeroEggFix, controlBreeding, separateEggs, drawerEggs, tameNoStructureDamage, babyDrops;
        internal static ConfigEntry<int> nameLength, eggMaxQuality, breedMaxLevel, breedMaxCreatures, incubationDelay;
        internal static ConfigEntry<float> breedLevelUpChance;
        internal static ConfigEntry<int> radarFrom;
        /// <summary>
        /// Keyed by known creature name; ParseCreatures reads every toggle to decide which known
        /// creatures enter creatureSet.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<bool>> toggles = new Dictionary<string, ConfigEntry<bool>>();

        /// <summary>
        /// Holds the entries of one known creature's own section. Only KnownCreatures get one, so
        /// ExtraCreatures names never have an instance here.
        /// </summary>
        private class CreatureEntries
        {
            public ConfigEntry<bool> grow;
            public ConfigEntry<float> perStar, max;
            public ConfigEntry<int> dropStars, maxStars;
            public ConfigEntry<string> tintStyle;
            public ConfigEntry<float> furHue, furSaturation;
        }

        /// <summary>
        /// Case-insensitive, so a lookup still finds the section when a prefab name differs only in
        /// letter case.
        /// </summary>
        private static readonly Dictionary<string, CreatureEntries> creatureEntries = new Dictionary<string, CreatureEntries>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Hen, Lox and Bjorn default to a cap of 1 star; every other known creature defaults to 3.
        /// </summary>
        private static int DefaultDropStars(string name)
            { return name == "Hen" || name == "Lox" || name == "Bjorn" ? 1 : 3; }
        /// <summary>
        /// Starts empty and case-sensitive; ParseCreatures in Awake replaces it with a
        /// case-insensitive set before the patches are applied.
        /// </summary>
        private static HashSet<string> creatureSet = new HashSet<string>();
        /// <summary>
        /// Sorted by ascending star count, which TintFor relies on to stop at the first band above
        /// the level.
        /// </summary>
        private static List<KeyValuePair<int, Color>> tintList = new List<KeyValuePair<int, Color>>();

        /// <summary>
        /// The order matters: settings are bound, then parsed, and only then are the patches
        /// applied, so no patch can run against an empty creatureSet or tintList.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            foreach (string c in KnownCreatures)
            {
                ConfigEntry<bool> tog = Config.Bind("Creatures", c, true, "Apply WolfStars looks and drop cap to " + c + ".");
                // Switching a creature on or off rebuilds creatureSet at once; the creature's
                // section stays bound either way.
                tog.SettingChanged += delegate { ParseCreatures(); };
                toggles[c] = tog;
                // Every known creature gets its entries whether or not its toggle is on, so the
                // lookups below still find them for a switched-off creature.
                CreatureEntries entries = creatureEntries[c] = new CreatureEntries();
                entries.grow = Config.Bind(c, "GrowWithStars", true, "true = " + c + " gets bigger with every star above 2; false = it stays at the game's 2-star size (colours and the drop cap still apply).");
                entries.perStar = Config.Bind(c, "ScalePerStar", 0.05f, "Extra size per star above 2 for " + c + " (0.05 = +5%), added to its 2-star size.");
                entries.max = Config.Bind(c, "MaxScale", 1.5f, "Largest size for " + c + ", as a multiple of a 0-star " + c + ".");
                // Range 0 to 30; 0 makes every starred creature drop like a 0-star one.
                entries.dropStars = Config.Bind(c, "MaxDropStars", DefaultDropStars(c), new ConfigDescription("A " + c + " with more stars than this drops like one with exactly this many (3 stars = 8x the 0-star drops, 2 = 4x, 0 = like a 0-star).", new AcceptableValueRange<int>(0, 30)));
                entries.maxStars = Config.Bind(c, "MaxStars", 19, new ConfigDescription("Highest star count a " + c + " can get when [Breeding] LimitStars is on (19 = level 20). Only lowers levels - raising the limit is the breeding mod's job.", new AcceptableValueRange<int>(0, 100)));
                entries.tintStyle = Config.Bind(c, "TintStyle", DefaultStyle(c), new ConfigDescription("How " + c + "'s star colour is shown: Glow = a faint glow in the [Looks] Tints colour (needs fur that can glow - wolf, boar); Fur = the fur itself is shifted towards that colour (for fur that can't glow - the bear).", new AcceptableValueList<string>("Glow", "Fur")));
                entries.furHue = Config.Bind(c, "FurHue", 0.07f, new ConfigDescription("TintStyle Fur only: " + c + "'s own fur hue (0-1; 0.07 = brown). Used to work out how far to turn the hue to reach each band's colour.", new AcceptableValueRange<float>(0f, 1f)));
                entries.furSaturation = Config.Bind(c, "FurSaturation", 0.4f, new ConfigDescription("TintStyle Fur only: extra colour strength for " + c + "'s tinted fur (0 = only the hue turns, 1 = very vivid).", new AcceptableValueRange<float>(-1f, 1f)));
            }
            // Names listed here have no section of their own and use the global [Drops] and
            // [Looks] values.
            extraCreatures = Config.Bind("Creatures", "ExtraCreatures", "", "More prefab names to include (comma separated), e.g. creatures from other mods.");
            maxDropStars = Config.Bind("Drops", "MaxDropStars", 3, new ConfigDescription("Creatures with more stars than this drop like one with exactly this many (3 stars = 8x the 0-star drops). Vanilla doubles drops with every star. Used for ExtraCreatures - the listed creatures have their own MaxDropStars in their [<name>] section.", new AcceptableValueRange<int>(0, 30)));
            babyDrops = Config.Bind("Drops", "BabiesLikeAdults", true, "true = the game's babies (chick, wolf cub, piglet, lox calf, asksvin hatchling) drop with their adult's MaxDropStars cap. They are born at their parent's level, so a 9-star hen's chick otherwise drops 512x. Their looks are not changed.");
            scalePerStar = Config.Bind("Looks", "ScalePerStar", 0.05f, "Extra size per star above 2 (0.05 = +5%), added to the 2-star size. Used for ExtraCreatures - the listed creatures have their own [<name>] sections.");
            maxScale = Config.Bind("Looks", "MaxScale", 1.5f, "Largest size, as a multiple of a 0-star creature. Used for ExtraCreatures - the listed creatures have their own [<name>] sections.");
            tints = Config.Bind("Looks", "Tints", DefaultTints, "Colour bands as 'fromStars:R,G,B' separated by ';' - each band glows that colour from that many stars until the next band starts. The glow lights the whole body evenly, so keep values low (0.1-0.2 tints, 0.3+ looks painted). Default: 3 blue, 5 teal, 7 green, 9 yellow, 11 red, 13 magenta, 15 purple, 17 silver, 19 orange (level 20).");
            glowStrength = Config.Bind("Looks", "GlowStrength", 1f, "Multiplies every Tints colour - 0.5 = half as strong, 1.5 = half again stronger. Takes effect on the next game start.");
            naturalFur = Config.Bind("Looks", "NaturalFurUnderTints", true, "true = tinted creatures keep their plain fur colour so the tint reads cleanly; false = they keep the game's bluish 2-star fur under the tint.");
            keepModelSize = Config.Bind("Looks", "KeepModelSize", true, "true = creatures whose model is built at a size other than 1 (the hen: 2x) keep that size when they get stars. The game's star sizes replace the model size, so a 1-star hen shrinks to about half.");
            addMissingLooks = Config.Bind("Looks", "AddMissingLooks", true, "true = listed creatures the game gave no star looks at all (the lox) get them added, so they grow and get star colours like the others. Takes effect on the next game start.");
            tintAllParts = Config.Bind("Looks", "TintAllParts", true, "true = creatures whose body is split into several meshes (the bear) get the star colour on every part, not only the one the game picks.");
            limitStars = Config.Bind("Breeding", "LimitStars", false, "true = no listed creature can get more stars than its own MaxStars setting (applies when a level is set: births, growing up, spawns). Leave false when another mod (e.g. BreedingTweaks) handles max levels.");
            butcherMult = Config.Bind("ButcherKnife", "DamageMultiplier", 2f, "Butcher knife damage against tamed creatures, as a multiple of normal (1 = vanilla).");
            butcherStars = Config.Bind("ButcherKnife", "ScaleWithStars", true, "true = the butcher knife also multiplies its damage by the tame's level, so a high-star tame takes as many hits as a 0-star one (tames have level x the health).");
            butcherOneHit = Config.Bind("ButcherKnife", "OneHitKill", true, "true = every butcher knife hit kills the tame outright (the knife only hurts tamed creatures anyway); DamageMultiplier and ScaleWithStars are then not used.");
            radarAbbreviate = Config.Bind("ValheimRadar", "AbbreviateStars", true, "When ValheimRadar is installed: show many stars on its minimap pins as '19x★' instead of 19 star characters - the same way BetterUI shows them above the creature.");
            radarFrom = Config.Bind("ValheimRadar", "AbbreviateFrom", 5, new ConfigDescription("Star count from which radar pins switch to the short '<n>x★' form (5 = like BetterUI).", new AcceptableValueRange<int>(2, 100)));
            longNames = Config.Bind("Names", "LongTameNames", true, "true = the rename box for tamed creatures accepts names up to NameLength characters (vanilla: 10). Applies to every tame, not just the listed creatures.");
            nameLength = Config.Bind("Names", "NameLength", 30, new ConfigDescription("Longest tame name you can type when LongTameNames is on.", new AcceptableValueRange<int>(10, 100)));
            controlBreeding = Config.Bind("Breeding", "ControlBreeding", false, "true = WolfStars does what BreedingTweaks does, for anyone using WolfStars on its own: a newborn can get one level more than its parent (LevelUpChance) up to MaxLevel, and MaxCreatures can raise how many animals breed in one area. Leave false when BreedingTweaks (or another breeding mod) is installed.");
            breedLevelUpChance = Config.Bind("Breeding", "LevelUpChance", 5f, new ConfigDescription("Percent chance that a newborn (or laid egg) is one level higher than its parent (vanilla: 0).", new AcceptableValueRange<float>(0f, 100f)));
            breedMaxLevel = Config.Bind("Breeding", "MaxLevel", 20, new ConfigDescription("Highest level breeding can reach through LevelUpChance (level 20 = 19 stars; vanilla parents top out at level 3).", new AcceptableValueRange<int>(1, 100)));
            breedMaxCreatures = Config.Bind("Breeding", "MaxCreatures", 0, new ConfigDescription("Animals of a kind nearby before they stop breeding. 0 = keep the game's own value (about 4 for most animals).", new AcceptableValueRange<int>(0, 100)));
            eggFix = Config.Bind("Eggs", "FixHighStarEggs", true, "true = eggs laid by high-star animals still work in recipes. An egg's quality is the parent's level, and crafting only counts an ingredient up to the item's max quality - so with breeding past 2 stars the eggs stop counting. This raises the max quality of every egg item (anything that hatches).");
            eggMaxQuality = Config.Bind("Eggs", "MaxEggQuality", 25, new ConfigDescription("Max quality given to egg items - keep it at or above the highest creature level (BreedingTweaks' Max Creature Level, default here 20).", new AcceptableValueRange<int>(3, 100)));
            zeroEggFix = Config.Bind("Eggs", "FixZeroQualityEggs", true, "true = plain eggs stored with quality 0 count as normal (quality 1) eggs. The recipe list counts them, but crafting only accepts quality 1 and up, so they could never be used. They are corrected whenever an inventory, chest or dropped egg loads, and new eggs never get quality 0.");
            separateEggs = Config.Bind("Eggs", "ChestsKeepQualities", true, "With BetrValheim: its auto-collect only puts an egg into a chest that already holds that egg at the same quality (an egg's quality = the stars it hatches with). Put a quality-2 egg in a chest and it collects only quality-2 eggs.");
            drawerEggs = Config.Bind("Eggs", "DrawersKeepQualities", false, "With BetrValheim: each drawer remembers the quality of the eggs in it - an empty drawer takes any quality, a filled one only the same - and eggs taken out keep it. false = BetrValheim's own drawers, which keep no quality: starred eggs put in come out as plain quality-1 eggs.");
            tameNoStructureDamage = Config.Bind("Tames", "NoStructureDamage", true, "true = tamed creatures do no damage to build pieces (walls, floors, ships...) - e.g. a swing at an enemy that also catches a wall, or a lox stomping next to the base. Applies to every tame, not just the listed creatures. Enemies, players and wild creatures are not affected.");
            incubationDelay = Config.Bind("Eggs", "IncubationDelaySeconds", 60, new ConfigDescription("Seconds an egg must lie on the ground before it can start warming up (vanilla: 0). Gives BetrValheim's auto-collect time to put freshly laid eggs into a chest before they start to hatch; an egg you drop to hatch on purpose just starts this much later. Counted from when the egg was dropped or laid, also across restarts.", new AcceptableValueRange<int>(0, 3600)));
            eggExclude = Config.Bind("Eggs", "ExcludeItems", "DragonEgg", "Hatching items the [Eggs] fixes leave alone, comma separated prefab names. DragonEgg only hatches because LetMeTameYou makes it, and is not bred from a parent.");
            // Unlike the known-creature toggles, these two are hooked only after all bindings
            // exist, since both parsers read several entries.
            extraCreatures.SettingChanged += delegate { ParseCreatures(); };
            tints.SettingChanged += delegate { ParseTints(); };
            // The initial parse fills creatureSet and tintList from the saved config before
            // anything reads them.
            ParseCreatures(); ParseTints();
            Harmony h = new Harmony(Guid);
            h.PatchAll(typeof(Plugin).Assembly);
            // RadarCompat and BetrEggs are called with the same Harmony instance, so their patches
            // appear in GetPatchedMethods below.
            RadarCompat.TryPatch(h);
            BetrEggs.PatchFindDrawer(h);
            List<string> betr = new List<string>();
            // Collects the patched methods whose declaring type is in the namespace checked here,
            // purely to log which of that plugin's methods were hooked.
            foreach (System.Reflection.MethodBase m in h.GetPatchedMethods())
                if (m.DeclaringType != null && m.DeclaringType.FullName.StartsWith("BetrValheim.", StringComparison.Ordinal))
                    betr.Add(m.DeclaringType.Name + "." + m.Name);
            if (betr.Count > 0) Logger.LogInfo("[wolfstars] BetrValheim egg handling on: " + string.Join(", ", betr.ToArray()));
            // Only warns, once for each loaded plugin whose name contains the checked text; it
            // switches nothing off, so both sets of breeding changes stay active.
            if (controlBreeding.Value)
                foreach (BepInEx.PluginInfo info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values)
                    if (info.Metadata.Name.IndexOf("BreedingTweaks", StringComparison.OrdinalIgnoreCase) >= 0)
                        Logger.LogWarning("[wolfstars] [Breeding] ControlBreeding is on while " + info.Metadata.Name + " is installed - both change breeding; switch one of them off");
            // The creature list is printed in the set's own order, which is not the KnownCreatures
            // order.
            Logger.LogInfo("[wolfstars] ready " + Version + " for " + string.Join(",", new List<string>(creatureSet).ToArray()));
        }

        /// <summary>
        /// Bjorn and Lox default to shifting fur colour; every other creature defaults to a glow.
        /// </summary>
        private static string DefaultStyle(string name) { return name == "Bjorn" || name == "Lox" ? "Fur" : "Glow"; }
        /// <summary>
        /// Maps baby prefabs to their adult. It uses the default case-sensitive comparer, unlike
        /// creatureSet, and only DropName reads it.
        /// </summary>
        private static readonly Dictionary<string, string> Babies = new Dictionary<string, string>
        {
            { "Chicken", "Hen" }, { "Wolf_cub", "Wolf" }, { "Boar_piggy", "Boar" }, { "Lox_Calf", "Lox" }, { "Asksvin_hatchling", "Asksvin" }
        };

        /// <summary>
        /// Builds a new set from the enabled toggles plus the ExtraCreatures list, then swaps it
        /// in. Duplicates collapse, and blank items such as those from ",," or a trailing comma are
        /// skipped after trimming. A switched-off known creature can be listed again in
        /// ExtraCreatures; it then uses its own section's values.
        /// </summary>
        private static void ParseCreatures()
        {
            HashSet<string> s = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, ConfigEntry<bool>> kv in toggles)
                if (kv.Value.Value) s.Add(kv.Key);
            foreach (string item in extraCreatures.Value.Split(new char[] { ',' }, StringSplitOptions.None))
            {
                string t = item.Trim();
                if (t.Length > 0) s.Add(t);
            }
            creatureSet = s;
        }

        /// <summary>
        /// Parts with no single ':' separator, without exactly three colour components, or with a
        /// non-integer star count are skipped silently, as is an empty part after a trailing ';'.
        /// Only colour values that fail to parse are logged. For example, "3:0.02,0.03,0.08"
        /// becomes star key 3 with that colour. GlowStrength is not applied here.
        /// </summary>
        private static void ParseTints()
        {
            List<KeyValuePair<int, Color>> list = new List<KeyValuePair<int, Color>>();
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            foreach (string part in tints.Value.Split(new char[] { ';' }, StringSplitOptions.None))
            {
                string[] kv = part.Split(new char[] { ':' });
                if (kv.Length != 2) continue;
                string[] rgb = kv[1].Split(new char[] { ',' });
                int stars;
                if (rgb.Length != 3 || !int.TryParse(kv[0].Trim(), out stars)) continue;
                float r, g, b;
                // Invariant culture keeps '.' as the decimal point whatever the system locale is,
                // since ',' already separates the components.
                if (!float.TryParse(rgb[0].Trim(), System.Globalization.NumberStyles.Float, inv, out r) ||
                    !float.TryParse(rgb[1].Trim(), System.Globalization.NumberStyles.Float, inv, out g) ||
                    !float.TryParse(rgb[2].Trim(), System.Globalization.NumberStyles.Float, inv, out b)) { Log.LogWarning("[wolfstars] skipped bad tint band: " + part.Trim()); continue; }
                list.Add(new KeyValuePair<int, Color>(stars, new Color(r, g, b)));
            }
            // List.Sort is not stable, so two bands with the same star count can end up in either
            // order, and TintFor uses whichever sorts last.
            list.Sort(delegate(KeyValuePair<int, Color> a, KeyValuePair<int, Color> b) { return a.Key.CompareTo(b.Key); });
            tintList = list;
        }

        // Lookup by prefab name: Base and Mini variants map to the base creature.
        internal static string BaseName(string prefab)
        {
            // Null or empty names count as unmatched rather than throwing.
            if (string.IsNullOrEmpty(prefab)) return null;
            if (creatureSet.Contains(prefab)) return prefab;
            // "Mini" is matched case-sensitively and stripped, so "MiniWolf" resolves to "Wolf"
            // when Wolf is in creatureSet.
            if (prefab.StartsWith("Mini", StringComparison.Ordinal) && creatureSet.Contains(prefab.Substring(4))) return prefab.Substring(4);
            return null;
        }

        /// <summary>
        /// Falls back to the raw prefab name, so a known creature that is switched off still uses
        /// its own MaxStars. Names without a section get 100, the top of the accepted range.
        /// </summary>
        internal static int MaxStarsFor(string prefab)
        {
            CreatureEntries e;
            return creatureEntries.TryGetValue(BaseName(prefab) ?? prefab, out e) ? e.maxStars.Value : 100;
        }

        /// <summary>
        /// Uses DropName, so a baby uses its adult's cap: a "Chicken" with babies on reads Hen's
        /// entry, which defaults to 1. Names without a section use the global [Drops] MaxDropStars.
        /// </summary>
        internal static int DropStarsFor(string prefab)
        {
            CreatureEntries e;
            return creatureEntries.TryGetValue(DropName(prefab) ?? prefab, out e) ? e.dropStars.Value : maxDropStars.Value;
        }

        // With BabiesLikeAdults on, a known baby of a listed creature maps to its adult.
        internal static string DropName(string prefab)
        {
            // The baby mapping is tried only when the name is not itself a listed creature, and
            // only while its adult is in creatureSet; "Wolf_cub" resolves to "Wolf" only if Wolf
            // is enabled.
            string b = BaseName(prefab);
            string adult;
            if (b == null && prefab != null && babyDrops.Value && Babies.TryGetValue(prefab, out adult) && creatureSet.Contains(adult)) return adult;
            return b;
        }

        internal static bool AppliesDrops(Component c)
        {
            // A null component gives false instead of reaching the prefab lookup.
            return c != null && DropName(Utils.GetPrefabName(c.gameObject)) != null;
        }

        // Size is per base creature, so a Mini variant uses the base creature's settings.
        // Creatures without their own section (ExtraCreatures entries) use the [Looks] values.
        internal static void SizeFor(string prefab, out bool grow, out float perStar, out float max)
        {
            // A Mini variant resolves to its base name and reads that section; ExtraCreatures
            // names always grow and use the global scale values.
            CreatureEntries e;
            if (creatureEntries.TryGetValue(BaseName(prefab) ?? prefab, out e)) { grow = e.grow.Value; perStar = e.perStar.Value; max = e.max.Value; return; }
            grow = true; perStar = scalePerStar.Value; max = maxScale.Value;
        }

        // TintStyle Fur: the hue turn from the creature's FurHue to the band colour's hue, and its
        // FurSaturation. Returns false when this creature is not styled "Fur".
        internal static bool FurTint(string prefab, Color band, out float hue, out float saturation)
        {
            // Both outputs are zeroed first because out parameters must be set on the false path
            // too.
            hue = saturation = 0f;
            CreatureEntries e;
            if (!creatureEntries.TryGetValue(BaseName(prefab) ?? prefab, out e) || e.tintStyle.Value != "Fur") return false;
            // Only the hue is used; the band colour's saturation and value are discarded.
            float h, s, v; Color.RGBToHSV(band, out h, out s, out v);
            // Wraps the difference into the range -0.5 to 0.5. For example, band hue 0.9 minus
            // FurHue 0.07 gives 0.83, which exceeds 0.5 and becomes -0.17, a short turn backwards
            // instead of a long one forwards.
            hue = h - e.furHue.Value; if (hue > 0.5f) hue -= 1f; if (hue < -0.5f) hue += 1f; // nearest direction
            saturation = e.furSaturation.Value;
            return true;
        }

        /// <summary>
        /// Returns the colour of the last band whose start is at or below the star count. With the
        /// default bands, 8 stars passes 3, 5 and 7 and stops at 9, giving band 7. Below 3 stars,
        /// or with no bands at all, it returns false and black.
        /// </summary>
        internal static bool TintFor(int stars, out Color color)
        {
            color = Color.black;
            bool any = false;
            foreach (KeyValuePair<int, Color> band in tintList)
            {
                if (band.Key > stars) break;
                color = band.Value; any = true;
            }
            return any;
        }

        // Every creature WolfStars recognises - the listed ones switched on in [Creatures],
        // plus anything in [Creatures] ExtraCreatures.
        internal static IEnumerable<string> CreatureNames() { return creatureSet; }

        // Applies() = listed creature; AppliesDrops() also matches the game's babies
        // (a chick drops with its hen's cap), so ONLY the drop patches use it.
        internal static bool Applies(Component c)
        {
            // Uses BaseName only, so baby prefabs never match here.
            return c != null && BaseName(Utils.GetPrefabName(c.gameObject)) != null;
        }

        // Named hatching items the egg fixes should leave alone.
        internal static bool EggExcluded(string prefab)
        {
            // The setting is split again on every call, so edits take effect immediately. Items
            // are trimmed and compared case-insensitively, and a null prefab never matches.
            foreach (string item in eggExclude.Value.Split(new char[] { ',' }, StringSplitOptions.None))
                if (string.Equals(item.Trim(), prefab, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Tame creatures that neither a listed creature nor a known baby match - logged once each,
        // so players who add a creature learn the prefab name to put in ExtraCreatures.
        private static readonly HashSet<string> reportedTames = new HashSet<string>();
        /// <summary>
        /// The where argument decides the test: "drops" uses AppliesDrops, so a covered baby is not
        /// reported there, while any other value uses Applies. Players, wild creatures and null are
        /// ignored.
        /// </summary>
        internal static void ReportUncovered(Character c, string where)
        {
            if (c == null || c.IsPlayer() || !c.IsTamed() || (where == "drops" ? AppliesDrops(c) : Applies(c))) return;
            string prefab = Utils.GetPrefabName(c.gameObject);
            // The set lives only in memory and compares case-sensitively, so each prefab is logged
            // at most once per game session.
            if (reportedTames.Add(prefab))
                Log.LogInfo(string.Format("[wolfstars] tame not covered ({0}): prefab '{1}', level {2} - add it to [Creatures] ExtraCreatures to include it", where, prefab, c.GetLevel()));
        }
    }
}
