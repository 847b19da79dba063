/*
 * Tests for how the WolfStars plug-in changes breeding and eggs, each working in a world from
 * WorldTest and steering the plug-in through its static config entries before each check. The
 * breeding test reads offspring level and egg quality from Procreate, the egg tests go through
 * ObjectDB's load, Inventory.Load, ItemDrop.LoadFromZDO, SetQuality and EggGrow.CanGrow, and the
 * hatch-delay test moves ZNet's time between spawn and check.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WolfStars.Tests
{
    public class BreedingEggTests : WorldTest
    {
        // The offspring of a level-5 parent; the Procreation's own minimum is put back afterwards.
        private static GameObject Born(string parent, float x)
        {
            var procreation = Spawn<Procreation>(parent, x);
            procreation.GetComponent<Character>().SetLevel(5);
            GameObject child = procreation.Procreate();
            // Procreate must leave the Procreation's minimum as it found it, so a raised level
            // doesn't stick to later births.
            Assert.Equal(0, procreation.m_minOffspringLevel);
            return child;
        }

        private static int Level(GameObject cub) { return cub.GetComponent<Character>().GetLevel(); }

        [Fact]
        public void ControlledBreedingLevelsUpAndRaisesTheCrowdLimit()
        {
            Plugin.controlBreeding.Value = true;
            Plugin.breedLevelUpChance.Value = 100f;
            // A level-5 wolf with a sure level-up gives a level-6 cub, and the hen's egg carries
            // the same 6 as its quality.
            Assert.Equal(6, Level(Born("Wolf", 300f)));
            Assert.Equal(6, Born("Hen", 320f).GetComponent<ItemDrop>().m_itemData.m_quality);
            Plugin.breedMaxLevel.Value = 5;
            // Parents sit 20 apart, beyond the 10 m crowd check, so earlier births never count
            // against later ones.
            Assert.Equal(5, Level(Born("Wolf", 340f)));
            Plugin.breedMaxLevel.Value = 20;
            Plugin.breedLevelUpChance.Value = 0f;
            Assert.Equal(5, Level(Born("Wolf", 360f)));
            Plugin.breedLevelUpChance.Value = 100f;
            Plugin.controlBreeding.Value = false;
            Assert.Equal(5, Level(Born("Wolf", 380f)));

            for (int i = 0; i < 5; i++) Spawn<Character>("Wolf", 400f + i);
            // Wolves at 400 to 404 plus this parent make 6 near, at least the Procreation's limit
            // of 4, so no offspring comes.
            Assert.Null(Spawn<Procreation>("Wolf", 400f).Procreate());
            Plugin.controlBreeding.Value = true;
            Plugin.breedMaxCreatures.Value = 10;
            // Now 7 wolves are near, under the configured 10.
            Assert.NotNull(Spawn<Procreation>("Wolf", 400f).Procreate());
        }

        [Fact]
        public void HatchingItemsGetTheMaxEggQuality()
        {
            ItemDrop.SharedData egg = ObjectDB.instance.GetItemPrefab("ChickenEgg").GetComponent<ItemDrop>().m_itemData.m_shared;
            ItemDrop.SharedData dragon = ObjectDB.instance.GetItemPrefab("DragonEgg").GetComponent<ItemDrop>().m_itemData.m_shared;
            egg.m_maxQuality = 1;
            string log = Capture(() => new GameObject("ObjectDB").AddComponent<ObjectDB>());
            Assert.Contains("[wolfstars] egg max quality raised: ChickenEgg 1->25", log);
            Assert.Equal(25, egg.m_maxQuality);
            Plugin.eggMaxQuality.Value = 30;
            // CopyOtherDB applies the new setting again, and DragonEgg stays at 1.
            ObjectDB.instance.CopyOtherDB(ObjectDB.instance);
            Assert.Equal(30, egg.m_maxQuality);
            Assert.Equal(1, dragon.m_maxQuality);
        }

        [Fact]
        public void ZeroQualityEggsBecomeQualityOne()
        {
            var saved = new ZPackage();
            saved.Write(2);
            // Each saved item is prefab, stack and quality; a quality of 0 becomes 1 for the egg
            // only.
            saved.Write("ChickenEgg"); saved.Write(3); saved.Write(0);
            saved.Write("KnifeButcher"); saved.Write(1); saved.Write(0);
            saved.SetPos(0);
            var inventory = new Inventory();
            inventory.Load(saved);
            Assert.Equal(new[] { 1, 0 }, inventory.GetAllItems().Select(i => i.m_quality));

            var egg = Spawn<ItemDrop>("ChickenEgg", 500f);
            ZDO zdo = egg.GetComponent<ZNetView>().GetZDO();
            zdo.Set("quality", 0);
            ItemDrop.LoadFromZDO(egg.m_itemData, zdo);
            Assert.Equal(1, egg.m_itemData.m_quality);
            egg.SetQuality(0);
            Assert.Equal(1, egg.m_itemData.m_quality);
            var knife = Spawn<ItemDrop>("KnifeButcher", 500f);
            knife.SetQuality(0);
            Assert.Equal(0, knife.m_itemData.m_quality);
        }

        [Fact]
        public void EggsWaitOnTheGroundBeforeTheyGrow()
        {
            ZNet.instance.SetNetTime(1000.0);
            var egg = Spawn<EggGrow>("ChickenEgg", 510f);
            var dragon = Spawn<EggGrow>("DragonEgg", 510f);
            // Ten seconds after its spawn stamp, the chicken egg is still waiting while the dragon
            // egg may grow.
            ZNet.instance.SetNetTime(1010.0);
            Assert.False(egg.CanGrow());
            Assert.True(dragon.CanGrow());
            Plugin.incubationDelay.Value = 0;
            Assert.True(egg.CanGrow());
            Plugin.incubationDelay.Value = 60;
            // At 61 s past the spawn stamp, the 60 s delay has run out.
            ZNet.instance.SetNetTime(1061.0);
            Assert.True(egg.CanGrow());
        }
    }
}
