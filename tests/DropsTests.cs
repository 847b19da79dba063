/*
 * These tests check how listed creatures' drops are capped when CharacterDrop.GenerateDropList
 * runs, and how Character.SetLevel clamps levels. They also check that a tame no setting covers is
 * reported. Each test starts from default settings, restored by the WorldTest constructor, and
 * changes config values partway through to compare the results before and after.
 */
using Xunit;

namespace WolfStars.Tests
{
    public class DropsTests : WorldTest
    {
        // How many of its one drop a creature of this level rolls; its level reads the same afterwards.
        private static int Drops(string prefab, int level, float x)
        {
            var c = Spawn<Character>(prefab, x);
            c.SetLevel(level);
            // Only the first entry's amount is read, so each prefab used here must yield at least
            // one drop entry.
            int amount = c.GetComponent<CharacterDrop>().GenerateDropList()[0].Value;
            // Rolling drops must not change the creature's level.
            Assert.Equal(level, c.GetLevel());
            return amount;
        }

        [Fact]
        public void DropsAreCappedAtMaxDropStars()
        {
            // Every expected count matches one drop doubled per counted star, with a level-10
            // creature having nine stars. The Wolf's default cap of 3 gives 8, the Hen's cap of 1
            // gives 2, and the unlisted Greydwarf keeps all nine, giving 512.
            Assert.Equal(8, Drops("Wolf", 10, 200f));
            Assert.Equal(2, Drops("Hen", 10, 201f));
            Assert.Equal(512, Drops("Greydwarf", 10, 202f));
            // Listing Greydwarf as an extra creature brings it under the global MaxDropStars, here
            // 2, so it drops 4.
            Plugin.extraCreatures.Value = "Greydwarf";
            Plugin.maxDropStars.Value = 2;
            Assert.Equal(4, Drops("Greydwarf", 10, 203f));
        }

        [Fact]
        public void BabiesDropLikeTheirAdults()
        {
            // A Chicken drops like a capped Hen (2) until baby drops are turned off, or until the
            // Hen itself is no longer covered.
            Assert.Equal(2, Drops("Chicken", 10, 210f));
            Plugin.babyDrops.Value = false;
            Assert.Equal(512, Drops("Chicken", 10, 211f));
            Plugin.babyDrops.Value = true;
            Entry<bool>("Creatures", "Hen").Value = false;
            Assert.Equal(512, Drops("Chicken", 10, 212f));
        }

        [Fact]
        public void LimitStarsCapsTheLevelOfListedCreatures()
        {
            var wolf = Spawn<Character>("Wolf", 220f);
            var other = Spawn<Character>("Greydwarf", 221f);
            wolf.SetLevel(30);
            Assert.Equal(30, wolf.GetLevel());
            Plugin.limitStars.Value = true;
            // The limit takes effect on the next SetLevel, so the level is set again after
            // limitStars is turned on.
            wolf.SetLevel(30);
            other.SetLevel(30);
            Assert.Equal(20, wolf.GetLevel());
            Assert.Equal(30, other.GetLevel());
        }

        [Fact]
        public void AnUncoveredTamesDropsAreReported()
        {
            // With baby drops off, the Chicken is covered by nothing, so the tame goes unreported
            // only if deduplication fails.
            Plugin.babyDrops.Value = false;
            var chick = Spawn<Character>("Chicken", 230f);
            chick.SetTamed(true);
            string log = Capture(() => { chick.GetComponent<CharacterDrop>().GenerateDropList(); chick.GetComponent<CharacterDrop>().GenerateDropList(); });
            // Two rolls produce one report line at the chick's starting level of 1.
            Assert.Equal(1, Lines(log, "tame not covered (drops): prefab 'Chicken', level 1"));
        }
    }
}
