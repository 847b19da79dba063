// Stand-in for BetrValheim, another mod, which can't be had here: its drawers, quick stack, the
// auto-collect of items on the ground and its chest rule, with only the members that WolfStars uses.
// Drawers keep no item quality of their own.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BetrValheim.Drawers
{
    // Holds any amount of one item prefab.
    public class Drawer : MonoBehaviour
    {
        public int m_capacity = 500;
        private string m_item;
        private int m_count;

        private void Awake() { Storage.QuickStack.Drawers.Add(this); }

        public ZDO Zdo() { return GetComponent<ZNetView>().GetZDO(); }

        public int Count { get { return m_count; } }
        public string ItemName { get { return m_item; } }
        public int FreeSpace { get { return m_capacity - m_count; } }

        // Stores up to the free space and returns how many.
        public int Deposit(string prefab, int amount)
        {
            if (m_count > 0 && m_item != prefab) return 0;
            int stored = Math.Min(amount, FreeSpace);
            m_item = prefab;
            m_count += stored;
            return stored;
        }

        public string GetHoverText() { return m_count > 0 ? GetHoverName() + " x" + m_count : "Empty drawer"; }
        public string GetHoverName() { return m_count > 0 ? m_item : "Drawer"; }

        public ItemDrop DropFor(string prefab) { return ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>(); }

        // Drops all it holds as copies of the item's prefab.
        public List<ItemDrop> DropContents()
        {
            var dropped = new List<ItemDrop>();
            if (m_count <= 0) return dropped;
            ItemDrop drop = UnityEngine.Object.Instantiate(DropFor(m_item).gameObject).GetComponent<ItemDrop>();
            drop.transform.position = transform.position;
            drop.m_itemData.m_stack = Take(m_count);
            dropped.Add(drop);
            return dropped;
        }

        // Stores the stack the user holds out.
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return StoreFrom(user.GetInventory(), item) > 0;
        }

        public int DepositFrom(Inventory inventory, string prefabName)
        {
            int total = 0;
            foreach (ItemDrop.ItemData stack in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
            {
                if (stack.m_equipped || stack.m_dropPrefab == null || stack.m_dropPrefab.name != prefabName) continue;
                total += StoreFrom(inventory, stack);
            }
            return total;
        }

        // Hands up to amount items out, with that ItemDrop's quality.
        public int GiveTo(Humanoid receiver, ItemDrop item, int amount)
        {
            ItemDrop.ItemData data = item.m_itemData.Clone();
            data.m_stack = Take(amount);
            if (data.m_stack > 0) receiver.GetInventory().AddItem(data);
            return data.m_stack;
        }

        // Stores what it can of an inventory's stack and takes that out of the inventory.
        internal int StoreFrom(Inventory inventory, ItemDrop.ItemData stack)
        {
            int stored = Deposit(stack.m_dropPrefab.name, stack.m_stack);
            inventory.RemoveItem(stack, stored);
            return stored;
        }

        internal int Take(int amount)
        {
            int taken = Math.Min(amount, m_count);
            m_count -= taken;
            return taken;
        }
    }
}

namespace BetrValheim.Storage
{
    using BetrValheim.Drawers;

    public static class QuickStack
    {
        // The drawers in the world.
        public static readonly List<Drawer> Drawers = new List<Drawer>();

        public static int IntoDrawers(Inventory source, ItemDrop.ItemData item)
        {
            int stored = 0;
            foreach (Drawer drawer in Drawers)
            {
                if (drawer.ItemName != item.m_dropPrefab.name || drawer.FreeSpace <= 0) continue;
                stored += drawer.StoreFrom(source, item);
                if (item.m_stack <= 0) break;
            }
            return stored;
        }

        // Tops the stack up with up to amount items taken out of the drawers that hold them.
        public static int FromDrawers(ItemDrop.ItemData item, int amount)
        {
            int taken = 0;
            foreach (Drawer drawer in Drawers)
            {
                if (drawer.ItemName == item.m_dropPrefab.name) taken += drawer.Take(amount - taken);
            }
            item.m_stack += taken;
            return taken;
        }
    }

    public static class ChestRules
    {
        // A chest suits an item that it already holds.
        public static bool Suits(Inventory inventory, ItemDrop.ItemData item)
        {
            return inventory.GetAllItems().Exists(stack => stack.m_shared.m_name == item.m_shared.m_name);
        }
    }
}

namespace BetrValheim.Collect
{
    using BetrValheim.Drawers;
    using BetrValheim.Storage;

    // Auto-collects items lying on the ground: into a drawer that holds them, else into a chest.
    public class Collector
    {
        public readonly List<Inventory> Chests = new List<Inventory>();

        public bool TryStore(ItemDrop drop)
        {
            Drawer drawer = FindDrawer(drop);
            if (drawer != null && StoreInDrawer(drawer, drop)) return true;
            foreach (Inventory chest in Chests)
            {
                if (!ChestRules.Suits(chest, drop.m_itemData)) continue;
                chest.AddItem(drop.m_itemData.Clone());
                drop.m_itemData.m_stack = 0;
                return true;
            }
            return false;
        }

        public Drawer FindDrawer(ItemDrop drop)
        {
            return QuickStack.Drawers.Find(d => d.ItemName == Utils.GetPrefabName(drop.gameObject) && d.FreeSpace > 0);
        }

        public bool StoreInDrawer(Drawer drawer, ItemDrop drop)
        {
            int stored = drawer.Deposit(Utils.GetPrefabName(drop.gameObject), drop.m_itemData.m_stack);
            drop.m_itemData.m_stack -= stored;
            return stored > 0;
        }
    }
}
