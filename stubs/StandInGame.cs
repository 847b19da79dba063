// Stand-in for Valheim's world: the game's prefabs that WolfStars' jobs meet, a few lines each, and
// the start of a world, shared by the example and the tests.
using System.Collections.Generic;
using UnityEngine;

public static class StandInGame
{
    public static readonly List<GameObject> All = new List<GameObject>();

    static StandInGame()
    {
        GameObject wolf = Creature("Wolf", 80f, "WolfPelt", 1f, 4000);
        wolf.AddComponent<Procreation>().m_offspring = Creature("Wolf_cub", 20f, "WolfPelt", 1f);
        StarLooks(wolf);
        StarLooks(Creature("Boar", 20f, "LeatherScraps", 1f, 2000));
        GameObject hen = Creature("Hen", 10f, "Feather", 2f, 800);
        StarLooks(hen);
        GameObject egg = Item("ChickenEgg", "$item_chicken_egg").gameObject;
        egg.AddComponent<EggGrow>();
        hen.AddComponent<Procreation>().m_offspring = egg;
        StarLooks(Creature("Bjorn", 600f, "BjornHide", 1f, 3000, 1200, 900));   // one fur material over several meshes
        Creature("Lox", 1000f, "LoxMeat", 1f, 2500, 9000, 600);                 // no star looks
        Creature("Chicken", 5f, "Feather", 1f);                                   // the hen's baby
        StarLooks(Creature("Greydwarf", 40f, "Resin", 1f, 1500));                 // not a WolfStars creature
        Item("DragonEgg", "$item_dragonegg").gameObject.AddComponent<EggGrow>();
        Item("KnifeButcher", "$item_knife_butcher").m_itemData.m_shared.m_tamedOnly = true;
        Registered("wood_wall").AddComponent<WearNTear>();
        GameObject player = Registered("Player");
        player.AddComponent<ZNetView>();
        player.AddComponent<Player>();
    }

    // A world starts: its ZNet, ZNetScene and ObjectDB wake, then the console starts.
    public static void Start()
    {
        ZNet.instance = new ZNet();
        var main = new GameObject("_GameMain");
        main.AddComponent<ZNetScene>();
        main.AddComponent<ObjectDB>();
        Terminal.InitTerminal();
    }

    public static GameObject Spawn(string prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab));
        go.transform.position = position;
        return go;
    }

    private static GameObject Prefab(string name, Transform parent)
    {
        var go = new GameObject(name) { isPrefab = true };
        go.transform.SetParent(parent);
        return go;
    }

    private static GameObject Registered(string name)
    {
        GameObject go = Prefab(name, null);
        All.Add(go);
        return go;
    }

    // A tameable creature with one drop; its body, when it has one, is skinned meshes with these
    // vertex counts under a "Visual" child of that model size, all on one fur material.
    private static GameObject Creature(string name, float health, string drop, float modelSize, params int[] meshes)
    {
        GameObject go = Registered(name);
        go.AddComponent<ZNetView>();
        go.AddComponent<Character>().m_health = health;
        go.AddComponent<Tameable>();
        go.AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = Prefab(drop, null) });
        if (meshes.Length > 0)
        {
            Transform visual = Prefab("Visual", go.transform).transform;
            visual.localScale = new Vector3(modelSize, modelSize, modelSize);
            var fur = new Material(name + "_fur");
            for (int i = 0; i < meshes.Length; i++)
            {
                var body = Prefab(name + "_body" + i, visual).AddComponent<SkinnedMeshRenderer>();
                body.sharedMaterial = fur;
                body.sharedMesh = new Mesh { name = body.name, vertexCount = meshes[i] };
            }
        }
        return go;
    }

    // The game's two star looks: bigger, then bigger and bluish with a glow.
    private static void StarLooks(GameObject creature)
    {
        Transform visual = creature.transform.Find("Visual");
        var effects = visual.gameObject.AddComponent<LevelEffects>();
        effects.m_mainRender = visual.gameObject.GetComponentInChildren<Renderer>(true);
        effects.m_levelSetups.Add(new LevelEffects.LevelSetup { m_scale = 1.1f, m_hue = -0.05f, m_saturation = 0.1f, m_value = 0.05f });
        effects.m_levelSetups.Add(new LevelEffects.LevelSetup
        {
            m_scale = 1.2f, m_hue = -0.1f, m_saturation = 0.2f, m_value = 0.1f,
            m_setEmissiveColor = true, m_emissiveColor = new Color(0.1f, 0.1f, 0.3f)
        });
    }

    private static ItemDrop Item(string name, string sharedName)
    {
        GameObject go = Registered(name);
        go.AddComponent<ZNetView>();
        var drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = sharedName;
        return drop;
    }
}
