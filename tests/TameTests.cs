/*
 * These tests check how tamed creatures change combat and naming. A butcher knife kills a tame or
 * multiplies the damage, a tame's hits on a build piece are dropped, and renaming a tame through
 * TextInput allows longer names. Hits carry 10 damage and a known attacker. Damage is measured as
 * the health lost, so each expected number can be compared with the plain 10.
 */
using Xunit;

namespace WolfStars.Tests
{
    public class TameTests : WorldTest
    {
        /// <summary>
        /// This is a bare TextReceiver, used to check that text requests not made for a tame keep
        /// their own limit.
        /// </summary>
        private class Sign : TextReceiver
        {
            public string Text = "";
            public string GetText() { return Text; }
            public void SetText(string text) { Text = text; }
        }

        private static Character Wolf(bool tamed)
        {
            var wolf = Spawn<Character>("Wolf", 600f);
            wolf.SetLevel(5);
            // The level is set before taming, so the wolf is already level 5 when it becomes a
            // tame.
            wolf.SetTamed(tamed);
            return wolf;
        }

        private static HitData Hit(Character attacker)
        {
            var hit = new HitData();
            hit.m_damage.m_damage = 10f;
            hit.SetAttacker(attacker);
            return hit;
        }

        // The health a hit of 10 takes off the target.
        private static float Damage(Character target, Character attacker)
        {
            float before = target.GetHealth();
            target.Damage(Hit(attacker));
            return before - target.GetHealth();
        }

        [Fact]
        public void TheButcherKnifeKillsOrScalesOnTames()
        {
            Player player = Player.m_localPlayer;
            player.EquipItem(ObjectDB.instance.GetItemPrefab("KnifeButcher").GetComponent<ItemDrop>().m_itemData.Clone());
            Character tame = Wolf(true);
            // Two tames are hit, but the log line appears once.
            string log = Capture(() => { Damage(tame, player); Damage(Wolf(true), player); });
            // One hit from the knife brings the tame's health to zero or below.
            Assert.True(tame.GetHealth() <= 0f);
            Assert.Equal(1, Lines(log, "[wolfstars] butcher knife on Wolf level 5 (max health 400): damage 10 -> 810"));

            Plugin.butcherOneHit.Value = false;
            // Without the one-hit kill the knife still scales its hit to 100, and to 20 once
            // butcherStars is off.
            Assert.Equal(100f, Damage(Wolf(true), player));
            Plugin.butcherStars.Value = false;
            Assert.Equal(20f, Damage(Wolf(true), player));
            // An untamed target, a non-player attacker or a different item in hand each leave the
            // hit at its plain 10.
            Assert.Equal(10f, Damage(Wolf(false), player));
            Assert.Equal(10f, Damage(Wolf(true), Wolf(false)));
            player.EquipItem(ObjectDB.instance.GetItemPrefab("DragonEgg").GetComponent<ItemDrop>().m_itemData.Clone());
            Assert.Equal(10f, Damage(Wolf(true), player));
        }

        [Fact]
        public void TamesDoNoDamageToBuildPieces()
        {
            var wall = Spawn<WearNTear>("wood_wall", 610f);
            string log = Capture(() => { wall.Damage(Hit(Wolf(true))); wall.Damage(Hit(Wolf(true))); });
            // Both tame hits are dropped, so the wall keeps its full 400, and the ignore line is
            // logged once.
            Assert.Equal(400f, wall.m_health);
            Assert.Equal(1, Lines(log, "[wolfstars] tame hit on a build piece ignored: Wolf -> wood_wall (10 damage)"));
            wall.Damage(Hit(Player.m_localPlayer));
            wall.Damage(Hit(Wolf(false)));
            // Hits from the player and from an untamed wolf each take 10.
            Assert.Equal(380f, wall.m_health);
        }

        [Fact]
        public void TameNamesMayBeLong()
        {
            string typed = new string('a', 25);
            var tame = Spawn<Tameable>("Wolf", 620f);
            tame.Rename();
            TextInput.instance.OnEnter(typed);
            // A 25-character name stays whole because it is under the default name length of 30.
            Assert.Equal(typed, tame.GetText());

            var sign = new Sign();
            TextInput.instance.RequestText(sign, "$sign", 20);
            TextInput.instance.OnEnter(typed);
            // The sign's own limit of 20 still truncates its text.
            Assert.Equal(20, sign.Text.Length);

            Plugin.longNames.Value = false;
            tame.Rename();
            TextInput.instance.OnEnter(typed);
            // With longNames off, a tame's name is cut to 10 characters.
            Assert.Equal(10, tame.GetText().Length);
        }
    }
}
