/*
 * These tests check the plug-in's effects on other plug-ins. They cover ValheimRadar pin names and
 * the BetrValheim drawers, collector and quick stack, which are made to keep chicken eggs of
 * different quality apart. Helpers build drawers, stacks of eggs cloned from the ChickenEgg prefab
 * and eggs laid in the world. Each test sets drawerEggs or separateEggs as needed, while the
 * defaults turn the drawer handling off. The WorldTest constructor clears QuickStack.Drawers, so
 * each test sees only the drawers it creates.
 */
using System.Linq;
using BetrValheim.Collect;
using BetrValheim.Drawers;
using BetrValheim.Storage;
using UnityEngine;
using ValheimRadar;
using Xunit;

namespace WolfStars.Tests
{
    public class ModTests : WorldTest
    {
        [Fact]
        public void RadarPinsShortenLongStarRuns()
        {
            var wolf = Spawn<Character>("Wolf", 700f);
            wolf.SetLevel(8);
            // At level 8 the seven stars are shortened to a count. At level 4 the three stars are
            // written out.
            Assert.Equal("Wolf 7x★", PinManager.Pins[wolf]);
            wolf.SetLevel(4);
            Assert.Equal("Wolf ★★★", PinManager.Pins[wolf]);
            Plugin.radarAbbreviate.Value = false;
            wolf.SetLevel(8);
            Assert.Equal("Wolf ★★★★★★★", PinManager.Pins[wolf]);
        }

        private static Drawer NewDrawer()
        {
            var go = new GameObject("Drawer");
            go.AddComponent<ZNetView>();
            return go.AddComponent<Drawer>();
        }

        private static ItemDrop Template { get { return ObjectDB.instance.GetItemPrefab("ChickenEgg").GetComponent<ItemDrop>(); } }

        private static ItemDrop.ItemData Eggs(int quality, Inventory into)
        {
            ItemDrop.ItemData eggs = Template.m_itemData.Clone();
            eggs.m_quality = quality;
            // Every stack made here holds 5 eggs.
            eggs.m_stack = 5;
            into.AddItem(eggs);
            return eggs;
        }

        private static ItemDrop Laid(int quality)
        {
            var egg = Spawn<ItemDrop>("ChickenEgg", 800f);
            // This goes through the patched ItemDrop.SetQuality.
            egg.SetQuality(quality);
            return egg;
        }

        private static Drawer Filled(int quality)
        {
            Drawer drawer = NewDrawer();
            var chest = new Inventory();
            Eggs(quality, chest);
            drawer.DepositFrom(chest, "ChickenEgg");
            return drawer;
        }

        [Fact]
        public void DrawersKeepOneEggQuality()
        {
            Plugin.drawerEggs.Value = true;
            Player player = Player.m_localPlayer;
            Drawer used = NewDrawer();
            Assert.True(used.UseItem(player, Eggs(3, player.GetInventory())));
            // The first eggs put in fix the drawer's quality at 3.
            Assert.Equal(3, BetrEggs.QualityOf(used));
            string log = Capture(() => Assert.False(used.UseItem(player, Eggs(2, player.GetInventory()))));
            Assert.Contains("This drawer holds quality 3 eggs", log);
            ItemDrop low = Laid(2);
            // A laid egg of quality 2 finds no drawer to go into, so its single egg stays where it
            // is.
            Assert.False(new Collector().TryStore(low));
            Assert.Equal(1, low.m_itemData.m_stack);
            Assert.True(new Collector().TryStore(Laid(3)));
            // The 5 deposited eggs plus the collected egg give 6.
            Assert.Equal(6, used.Count);

            var chest = new Inventory();
            Eggs(3, chest);
            Eggs(2, chest);
            Drawer deposited = NewDrawer();
            // Only the first quality met, 3, is deposited. The quality-2 stack stays in the chest.
            Assert.Equal(5, deposited.DepositFrom(chest, "ChickenEgg"));
            Assert.Equal(3, BetrEggs.QualityOf(deposited));
            Assert.Equal(2, chest.GetAllItems().Single().m_quality);
            // Every registered drawer holds quality 3, so the quality-2 stack goes nowhere. A
            // fresh stack of quality 3 moves all 5 of its eggs.
            Assert.Equal(0, QuickStack.IntoDrawers(chest, chest.GetAllItems()[0]));
            Assert.Equal(5, QuickStack.IntoDrawers(chest, Eggs(3, chest)));

            Drawer empty = NewDrawer();
            // An empty drawer takes whatever quality arrives first.
            Assert.True(empty.UseItem(player, Eggs(2, player.GetInventory())));
            Assert.Equal(2, BetrEggs.QualityOf(empty));
        }

        [Fact]
        public void EggsLeaveADrawerWithItsQuality()
        {
            Plugin.drawerEggs.Value = true;
            Drawer drawer = Filled(3);
            Assert.Contains("quality 3", drawer.GetHoverText());
            Assert.EndsWith("(quality 3)", drawer.GetHoverName());
            // A quality-1 request gets nothing from a drawer holding quality 3.
            Assert.Equal(0, QuickStack.FromDrawers(Template.m_itemData.Clone(), 5));

            Inventory inventory = Player.m_localPlayer.GetInventory();
            Assert.Equal(2, drawer.GiveTo(Player.m_localPlayer, drawer.DropFor("ChickenEgg"), 2));
            // Eggs handed to the player keep the drawer's quality.
            Assert.Equal(3, inventory.GetAllItems().Last().m_quality);
            ItemDrop dropped = drawer.DropContents().Single();
            Assert.Equal(3, dropped.m_itemData.m_quality);
            // The 3 eggs that remain drop as one stack, still at quality 3.
            Assert.Equal(3, dropped.m_itemData.m_stack);
            Assert.Equal(1, Template.m_itemData.m_quality);
        }

        [Fact]
        public void WithoutQualitiesDrawersAreBetrValheimsOwn()
        {
            Drawer drawer = Filled(3);
            // With drawerEggs off, mixed qualities are accepted into one drawer and come out at
            // quality 1.
            Assert.True(drawer.UseItem(Player.m_localPlayer, Eggs(2, Player.m_localPlayer.GetInventory())));
            Assert.DoesNotContain("quality", drawer.GetHoverText());
            Assert.Equal(5, QuickStack.FromDrawers(Template.m_itemData.Clone(), 5));
            Assert.Equal(1, drawer.DropContents().Single().m_itemData.m_quality);
        }

        [Fact]
        public void ChestsCollectOnlyEggsOfAQualityTheyHold()
        {
            var collector = new Collector();
            collector.Chests.Add(new Inventory());
            collector.Chests.Add(new Inventory());
            Eggs(3, collector.Chests[0]);
            Eggs(2, collector.Chests[1]);
            // With separateEggs on, a laid egg goes to the chest that already holds its quality.
            Assert.True(collector.TryStore(Laid(2)));
            Assert.Equal(2, collector.Chests[1].GetAllItems().Count);
            Plugin.separateEggs.Value = false;
            // With it off, the first chest takes the egg regardless of its quality.
            Assert.True(collector.TryStore(Laid(2)));
            Assert.Equal(2, collector.Chests[0].GetAllItems().Count);
        }
    }
}
