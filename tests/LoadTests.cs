/*
 * These tests check what loading the plug-in left behind and how later config changes are read.
 * They cover the bound config sections, the entry count and some defaults, the game methods
 * patched under Plugin.Guid, and the ready and warning lines in WorldTest.LoadLog. They also check
 * that the creature list and the tint bands are parsed again when their values change.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace WolfStars.Tests
{
    public class LoadTests : WorldTest
    {
        private static readonly string[] Creatures = { "Wolf", "Boar", "Lox", "Hen", "Asksvin", "Deer", "Neck", "Bjorn", "Hare" };

        [Fact]
        public void LoadingBindsTheConfigPatchesTheGameAndLogsReady()
        {
            string[] sections = { "Creatures", "Drops", "Looks", "Breeding", "ButcherKnife", "ValheimRadar", "Names", "Eggs", "Tames" };
            // The sections are compared as sorted distinct sets, made of the nine fixed sections
            // plus one per default creature.
            Assert.Equal(sections.Concat(Creatures).OrderBy(s => s), Config.Values.Select(e => e.Section).Distinct().OrderBy(s => s));
            // This count changes whenever any setting is added or removed.
            Assert.Equal(112, Config.Values.Count);
            Assert.Equal(1, Entry<int>("Hen", "MaxDropStars").Value);
            Assert.Equal(3, Entry<int>("Wolf", "MaxDropStars").Value);
            Assert.Equal("Fur", Entry<string>("Bjorn", "TintStyle").Value);
            Assert.Equal("Glow", Entry<string>("Wolf", "TintStyle").Value);
            Assert.Equal(30, Plugin.nameLength.Value);

            string[] targets =
            {
                "TextInput.RequestText", "Character.SetLevel", "Character.Damage", "EggGrow.CanGrow", "WearNTear.Damage",
                "CharacterDrop.GenerateDropList", "Procreation.Procreate", "Procreation.Awake", "LevelEffects.SetupLevelVisualization",
                "ZNetScene.Awake", "Terminal.InitTerminal", "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "Inventory.Load",
                "ItemDrop.LoadFromZDO", "ItemDrop.SetQuality", "PinManager.ApplyPinName", "Collector.FindDrawer"
            };
            // Only patches owned by this plug-in's Harmony ID count, so patches made by
            // ValheimRadar cannot satisfy a target.
            var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid))
                .Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            // The targets only need to be a subset, so further patches are allowed.
            Assert.All(targets, t => Assert.Contains(t, patched));
            // The creature names appear in the same order as the Creatures array.
            Assert.Contains("[wolfstars] ready 1.8.18 for " + string.Join(",", Creatures), LoadLog);
        }

        [Fact]
        public void CreaturesAndTintsAreReReadWhenChanged()
        {
            // The list is comma-separated and tolerates spaces. MiniTroll resolves to Troll, and a
            // name with no prefix resolves to itself.
            Plugin.extraCreatures.Value = "Troll, Ulv";
            Assert.Equal("Troll", Plugin.BaseName("MiniTroll"));
            Assert.Equal("Ulv", Plugin.BaseName("Ulv"));
            Entry<bool>("Creatures", "Wolf").Value = false;
            // A creature turned off in the Creatures section no longer resolves at all.
            Assert.Null(Plugin.BaseName("Wolf"));

            // Bands are written as key:r,g,b and separated by semicolons. An unparsable band is
            // skipped with a warning, and the bands around it still load.
            string log = Capture(() => Plugin.tints.Value = "3:0.5,0,0; 6:x,0,0; 8:0,0.5,0");
            Assert.Contains("[Warning:WolfStars] [wolfstars] skipped bad tint band: 6:x,0,0", log);
            // Level 7 falls in band 3 because it is below 8. Level 2 is below the first band, so
            // it gets no tint.
            Assert.True(Plugin.TintFor(7, out Color tint));
            Assert.Equal(new Color(0.5f, 0f, 0f), tint);
            Assert.False(Plugin.TintFor(2, out tint));
        }

        [Fact]
        public void ControlBreedingBesideBreedingTweaksIsWarnedOf()
        {
            // This warning comes from the one-time load, where the config file had ControlBreeding
            // set to true and BreedingTweaks was loaded alongside.
            Assert.Contains("[Warning:WolfStars] [wolfstars] [Breeding] ControlBreeding is on while BreedingTweaks is installed", LoadLog);
        }
    }
}
