// Stand-in for Valheim (assembly_valheim), the game, which can't be had here: plain versions of the
// game classes that WolfStars patches and calls, with only the members that it and the other
// stand-ins use. The game's prefabs and its start are in StandInGame.cs.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public float m_health = 100f;
    private int m_level = 1;
    private bool m_tamed;
    private float m_damageTaken;

    private void Awake() { s_characters.Add(this); }

    public static List<Character> GetAllCharacters() { return s_characters; }

    public virtual bool IsPlayer() { return false; }
    public bool IsTamed() { return m_tamed; }
    public void SetTamed(bool tamed) { m_tamed = tamed; }

    public int GetLevel() { return m_level; }

    // Stores the level and shows its look.
    public void SetLevel(int level)
    {
        m_level = level;
        LevelEffects effects = gameObject.GetComponentInChildren<LevelEffects>(true);
        if (effects != null) effects.SetupLevelVisualization(level);
    }

    // Tames have level x the health.
    public float GetMaxHealth() { return m_health * m_level; }
    public float GetHealth() { return GetMaxHealth() - m_damageTaken; }

    public void Damage(HitData hit) { m_damageTaken += hit.GetTotalDamage(); }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;

    public Inventory GetInventory() { return m_inventory; }

    public void EquipItem(ItemDrop.ItemData item)
    {
        item.m_equipped = true;
        m_rightItem = item;
    }

    public ItemDrop.ItemData GetCurrentWeapon() { return m_rightItem; }

    // Shown on the screen in the game; here a line on standard output.
    public void Message(MessageHud.MessageType type, string msg) { Console.WriteLine("[{0}] {1}", type, msg); }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public override bool IsPlayer() { return true; }
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class Tameable : MonoBehaviour, TextReceiver
{
    private string m_name = "";

    public string GetText() { return m_name; }
    public void SetText(string text) { m_name = text; }

    // The rename box for this tame, with the game's limit.
    public void Rename() { TextInput.instance.RequestText(this, "$hud_rename", 10); }
}

// The game's text box: it takes at most charLimit characters and hands the text to its receiver.
public class TextInput
{
    public static readonly TextInput instance = new TextInput();
    private TextReceiver m_queuedReceiver;
    private int m_charLimit;

    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        m_queuedReceiver = receiver;
        m_charLimit = charLimit;
    }

    // The player types text and presses enter.
    public void OnEnter(string text)
    {
        m_queuedReceiver.SetText(text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
        m_queuedReceiver = null;
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage;
    }

    public DamageTypes m_damage;
    private Character m_attacker;

    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public Character GetAttacker() { return m_attacker; }
    public float GetTotalDamage() { return m_damage.m_damage; }
    public void ApplyModifier(float multiplier) { m_damage.m_damage *= multiplier; }
}

// A build piece.
public class WearNTear : MonoBehaviour
{
    public float m_health = 400f;

    public void Damage(HitData hit) { m_health -= hit.GetTotalDamage(); }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amount = 1;
    }

    public List<Drop> m_drops = new List<Drop>();

    // The drops, doubled for every star of the character's level.
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        int level = GetComponent<Character>().GetLevel();
        var list = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop drop in m_drops)
            list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, (int)(drop.m_amount * Math.Pow(2, level - 1))));
        return list;
    }
}

public class LevelEffects : MonoBehaviour
{
    [Serializable]
    public class LevelSetup
    {
        public float m_scale = 1f;
        public float m_hue;
        public float m_saturation;
        public float m_value;
        public bool m_setEmissiveColor;
        public Color m_emissiveColor;
        public GameObject m_enableObject;
    }

    public Renderer m_mainRender;
    public List<LevelSetup> m_levelSetups = new List<LevelSetup>();

    // Level 2 and up take the setup at index level - 2, where there is one: its size, and a new
    // material for the main renderer with its colours.
    public void SetupLevelVisualization(int level)
    {
        if (level <= 1 || m_levelSetups.Count < level - 1) return;
        LevelSetup setup = m_levelSetups[level - 2];
        transform.localScale = new Vector3(setup.m_scale, setup.m_scale, setup.m_scale);
        if (m_mainRender == null) return;
        var material = new Material(m_mainRender.sharedMaterial) { hue = setup.m_hue, saturation = setup.m_saturation, value = setup.m_value };
        if (setup.m_setEmissiveColor) material.emissionColor = setup.m_emissiveColor;
        m_mainRender.sharedMaterial = material;
    }
}

public class Procreation : MonoBehaviour
{
    public GameObject m_offspring;
    public int m_minOffspringLevel;
    public int m_maxCreatures = 4;
    public float m_totalCheckRange = 10f;
    private Character m_character;

    public void Awake() { m_character = GetComponent<Character>(); }

    // While fewer than m_maxCreatures of its kind are near, the offspring is spawned at the higher of
    // m_minOffspringLevel and the parent's level; an item offspring (an egg) gets it as its quality.
    public GameObject Procreate()
    {
        string kind = Utils.GetPrefabName(gameObject);
        int near = 0;
        foreach (Character c in Character.GetAllCharacters())
            if (Utils.GetPrefabName(c.gameObject) == kind && Vector3.Distance(c.transform.position, transform.position) <= m_totalCheckRange)
                near++;
        if (near >= m_maxCreatures) return null;
        int level = Math.Max(m_minOffspringLevel, m_character.GetLevel());
        GameObject child = UnityEngine.Object.Instantiate(m_offspring);
        child.transform.position = transform.position;
        Character character = child.GetComponent<Character>();
        if (character != null) character.SetLevel(level);
        ItemDrop item = child.GetComponent<ItemDrop>();
        if (item != null) item.SetQuality(level);
        return child;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    // Registers the game's prefabs by name.
    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in StandInGame.All) m_namedPrefabs[prefab.name] = prefab;
    }

    public GameObject GetPrefab(string name)
    {
        m_namedPrefabs.TryGetValue(name, out GameObject prefab);
        return prefab;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in StandInGame.All)
            if (prefab.GetComponent<ItemDrop>() != null) m_items.Add(prefab);
        UpdateRegisters();
    }

    // The in-game copy of the item list, made when a world loads.
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        foreach (GameObject item in m_items) item.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
    }

    public GameObject GetItemPrefab(string name) { return m_items.Find(item => item.name == name); }
}

public class ItemDrop : MonoBehaviour
{
    public class SharedData
    {
        public string m_name;
        public int m_maxQuality = 1;
        public bool m_tamedOnly;
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        public ItemData Clone() { return (ItemData)MemberwiseClone(); }
    }

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (ObjectDB.instance != null) m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
    }

    // A dropped item's stack and quality, as saved in its ZDO.
    public static void LoadFromZDO(ItemData itemData, ZDO zdo)
    {
        itemData.m_stack = zdo.GetInt("stack", itemData.m_stack);
        itemData.m_quality = zdo.GetInt("quality", itemData.m_quality);
    }

    public void SetQuality(int quality) { m_itemData.m_quality = quality; }
}

[Serializable]
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public void AddItem(ItemDrop.ItemData item) { m_inventory.Add(item); }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public void Load(ZPackage pkg) { Load(pkg, false); }

    // A saved inventory: a count, then each item's prefab, stack and quality. keepItems adds them to
    // the items already held.
    public void Load(ZPackage pkg, bool keepItems)
    {
        if (!keepItems) m_inventory.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--)
        {
            ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(pkg.ReadString()).GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = pkg.ReadInt();
            item.m_quality = pkg.ReadInt();
            m_inventory.Add(item);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(string data) { m_writer.Write(data); }
    public void SetPos(int pos) { m_stream.Position = pos; }
    public int ReadInt() { return m_reader.ReadInt32(); }
    public string ReadString() { return m_reader.ReadString(); }
}

// Marks an item as an egg that hatches.
public class EggGrow : MonoBehaviour
{
    // Whether the egg may warm up now. The stand-in has no fires or roofs, so it always may.
    public bool CanGrow() { return true; }
}

public class ZNet
{
    public static ZNet instance;
    private double m_netTime;

    public DateTime GetTime() { return new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond)); }
    public void SetNetTime(double time) { m_netTime = time; }
}

public class ZDO
{
    private readonly Dictionary<string, long> m_values = new Dictionary<string, long>();

    public long GetLong(string name, long defaultValue) { return m_values.TryGetValue(name, out long v) ? v : defaultValue; }
    public int GetInt(string name, int defaultValue) { return (int)GetLong(name, defaultValue); }
    public void Set(string name, long value) { m_values[name] = value; }
    public void Set(string name, int value) { m_values[name] = value; }
}

public static class ZDOVars
{
    public static readonly string s_spawnTime = "spawntime";
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    // A spawned object gets its ZDO, stamped with the world's time.
    private void Awake()
    {
        m_zdo = new ZDO();
        if (ZNet.instance != null) m_zdo.Set(ZDOVars.s_spawnTime, ZNet.instance.GetTime().Ticks);
    }

    public bool IsValid() { return m_zdo != null; }
    public ZDO GetZDO() { return m_zdo; }
}

public class ConsoleEventArgs
{
    public ConsoleEventArgs(string line, Terminal context) { Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries); Context = context; }

    public string[] Args { get; }
    public Terminal Context { get; }

    public int TryParameterInt(int parameterIndex, int defaultValue = 1)
    {
        return parameterIndex < Args.Length && int.TryParse(Args[parameterIndex], out int value) ? value : defaultValue;
    }
}

// The game's console.
public class Terminal
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command; Description = description; Action = action; IsCheat = isCheat;
            commands[command.ToLowerInvariant()] = this;
        }

        public string Command { get; }
        public string Description { get; }
        public ConsoleEvent Action { get; }
        public bool IsCheat { get; }
    }

    private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    private static bool m_terminalInitialized;

    // Run when the console starts; mods add their commands after it.
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("help", "shows the commands", args =>
        {
            foreach (ConsoleCommand c in commands.Values) args.Context.AddString(c.Command + " " + c.Description);
        });
    }

    // A typed line runs the command named by its first word.
    public void TryRunCommand(string line)
    {
        var args = new ConsoleEventArgs(line, this);
        if (args.Args.Length > 0 && commands.TryGetValue(args.Args[0].ToLowerInvariant(), out ConsoleCommand command))
            command.Action(args);
    }

    public void AddString(string text) { Console.WriteLine(text); }
}

public static class Utils
{
    // The prefab's name without the "(Clone)" that spawning adds.
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}
