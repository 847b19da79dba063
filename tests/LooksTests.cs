/*
 * These tests check the star looks applied through LevelEffects: added level setups, growth, the
 * tint on the material, the Lox's added setups, the wolfstars_level console command and the report
 * on uncovered tames. A creature is spawned, given a level and its LevelEffects inspected. Config
 * changes made between spawns apply only to creatures leveled after the change.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WolfStars.Tests
{
    public class LooksTests : WorldTest
    {
        /// <summary>
        /// includeInactive is set to true so that a LevelEffects on an inactive child is still
        /// found.
        /// </summary>
        private static LevelEffects Looks(Character c) { return c.gameObject.GetComponentInChildren<LevelEffects>(true); }

        private static LevelEffects Leveled(string prefab, int level, float x)
        {
            var c = Spawn<Character>(prefab, x);
            c.SetLevel(level);
            return Looks(c);
        }

        [Fact]
        public void StarsPastTheGamesLooksGrowAndTakeTheirBandsColour()
        {
            LevelEffects wolf = Leveled("Wolf", 10, 100f);
            // Level 10 needs nine setups. The Wolf's first two are 1.1 and 1.2, and each later one
            // adds 0.05 up to the 1.5 ceiling. Rounding hides float error.
            Assert.Equal(new[] { 1.1, 1.2, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.5 }, wolf.m_levelSetups.Select(s => Math.Round(s.m_scale, 3)));
            // The transform takes the scale of the last setup.
            Assert.Equal(1.5f, wolf.transform.localScale.x);
            Material fur = wolf.m_mainRender.sharedMaterial;
            Assert.Equal(new Color(0.085f, 0.07f, 0f), fur.emissionColor); // the 9-star band
            // Natural fur leaves the hue at 0. Turning it off shifts the hue to -0.1, as checked
            // below.
            Assert.Equal(0f, fur.hue);

            Entry<bool>("Wolf", "GrowWithStars").Value = false;
            Plugin.glowStrength.Value = 2f;
            Plugin.naturalFur.Value = false;
            wolf = Leveled("Wolf", 5, 101f);
            // With growth off, the added setups repeat the last scale, 1.2.
            Assert.Equal(new[] { 1.1f, 1.2f, 1.2f, 1.2f }, wolf.m_levelSetups.Select(s => s.m_scale));
            Assert.Equal(new Color(0.04f, 0.06f, 0.16f), wolf.m_mainRender.sharedMaterial.emissionColor); // the 3-star band, doubled
            Assert.Equal(-0.1f, wolf.m_mainRender.sharedMaterial.hue);

            Material bear = Leveled("Bjorn", 12, 102f).m_mainRender.sharedMaterial; // TintStyle Fur, the 11-star band
            Assert.Equal(1 / 54.0 - 0.07, bear.hue, 4); // the band's hue, less the fur's 0.07
            // The Fur style sets saturation and leaves the emission black instead of glowing.
            Assert.Equal(0.4f, bear.saturation);
            Assert.Equal(Color.black, bear.emissionColor);
        }

        [Fact]
        public void ModelSizeIsKeptAndEveryPartIsTinted()
        {
            // KeepModelSize changes the Hen's scale at level 3 from 2.4 to the bare setup value of
            // 1.2.
            Assert.Equal(2.4f, Leveled("Hen", 3, 110f).transform.localScale.x, 3);
            Plugin.keepModelSize.Value = false;
            Assert.Equal(1.2f, Leveled("Hen", 3, 111f).transform.localScale.x, 3);

            var bear = Spawn<Character>("Bjorn", 112f);
            Renderer[] parts = bear.GetComponentsInChildren<Renderer>(true);
            // parts[1]'s material is taken before leveling so it can be compared afterwards.
            Material before = parts[1].sharedMaterial;
            bear.SetLevel(3);
            Assert.NotSame(before, parts[0].sharedMaterial);
            // With tintAllParts on, every renderer is given the one tinted material.
            Assert.All(parts, part => Assert.Same(parts[0].sharedMaterial, part.sharedMaterial));

            Plugin.tintAllParts.Value = false;
            parts = Leveled("Bjorn", 3, 113f).GetComponentsInChildren<Renderer>(true);
            // With it off, a second bear's parts[1] keeps the same shared material the first bear
            // had before leveling.
            Assert.Same(before, parts[1].sharedMaterial);
        }

        [Fact]
        public void TheLoxGetsStarLooksAdded()
        {
            // The Lox prefab itself, through its Visual child, carries the added LevelEffects from
            // load onwards.
            LevelEffects prefab = ZNetScene.instance.GetPrefab("Lox").transform.Find("Visual").GetComponent<LevelEffects>();
            Assert.Equal("Lox_body1", prefab.m_mainRender.name); // the most vertices
            Assert.Equal(new[] { 1.1f, 1.2f }, prefab.m_levelSetups.Select(s => s.m_scale));
            Assert.Equal(1.2f, Leveled("Lox", 3, 120f).transform.localScale.x);
        }

        [Fact]
        public void ConsoleCommandSetsTheNearestCreaturesLevel()
        {
            var console = new Terminal();
            Player.m_localPlayer.transform.position = new Vector3(5000f, 0f, 0f);
            var wolf = Spawn<Character>("Wolf", 5010f);
            // The nearer Greydwarf is skipped because only listed creatures are eligible.
            Spawn<Character>("Greydwarf", 5001f); // nearer, but not a WolfStars creature
            // Level 12 means 11 stars.
            Assert.Contains("Wolf set to level 12 (11 stars)", Capture(() => console.TryRunCommand("wolfstars_level 12")));
            Assert.Equal(12, wolf.GetLevel());

            // The Wolf at 5010 is now 31 m away, outside the 30 m search.
            Player.m_localPlayer.transform.position = new Vector3(5041f, 0f, 0f);
            Assert.Contains("no WolfStars creature within 30 m", Capture(() => console.TryRunCommand("wolfstars_level 12")));
        }

        [Fact]
        public void AnUnlistedTameIsReportedOnce()
        {
            var tame = Spawn<Character>("Greydwarf", 130f);
            tame.SetTamed(true);
            string log = Capture(() => { tame.SetLevel(2); tame.SetLevel(3); });
            // Only the first SetLevel reports, naming level 2, and no other report line appears.
            Assert.Equal(1, Lines(log, "tame not covered (looks): prefab 'Greydwarf', level 2"));
            Assert.Equal(1, Lines(log, "tame not covered"));
        }
    }
}
