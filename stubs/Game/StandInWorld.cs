// Stand-in for the game's scene: the world a session plays in, with a small content set that the
// start and the tests share, and the game's own steps of spawning and leaving.
using UnityEngine;

public static class StandInWorld
{
    private static string _world;
    private static long _worldUid;
    private static Player _last;
    // Prefabs are kept under an inactive object, so they never wake; their copies in the world do.
    private static GameObject _prefabs;

    public static void Start(string world, long worldUid, string character, long playerId)
    {
        _world = world;
        _worldUid = worldUid;
        _prefabs = new GameObject("prefabs");
        _prefabs.SetActive(false);

        Game.instance = new Game { m_playerProfile = new PlayerProfile { m_playerName = character, m_playerID = playerId } };
        EnvMan.instance = new EnvMan();
        WorldGenerator.instance = new WorldGenerator();
        ZoneSystem.instance = new ZoneSystem();
        MessageHud.instance = new MessageHud();
        ZNetScene.instance = new ZNetScene();
        ObjectDB.instance = new ObjectDB();
        Localization.instance = new Localization
        {
            m_words =
            {
                ["biome_meadows"] = "Meadows", ["biome_swamp"] = "Swamp", ["biome_mountain"] = "Mountain",
                ["biome_blackforest"] = "Black Forest", ["biome_plains"] = "Plains", ["biome_ashlands"] = "Ashlands",
                ["biome_deepnorth"] = "Deep North", ["biome_ocean"] = "Ocean", ["biome_mistlands"] = "Mistlands",
                ["item_copperore"] = "Copper ore", ["item_copper"] = "Copper", ["item_wood"] = "Wood",
                ["item_trophy_boar"] = "Boar trophy", ["item_trophy_hornlord"] = "Hornlord trophy",
                ["item_trophy_rootmother"] = "Rootmother trophy", ["enemy_hornlord"] = "Hornlord",
                ["enemy_rootmother"] = "Rootmother", ["enemy_bonewarden"] = "Bonewarden", ["piece_workbench"] = "Workbench"
            }
        };
        new GameObject("Menu").AddComponent<Menu>();

        Item("CopperOre", "$item_copperore", ItemDrop.ItemData.ItemType.Material);
        Item("Copper", "$item_copper", ItemDrop.ItemData.ItemType.Material);
        Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material);
        Item("TrophyBoar", "$item_trophy_boar", ItemDrop.ItemData.ItemType.Trophy);
        Boss("Hornlord", "$enemy_hornlord", 1, "defeated_hornlord", Item("TrophyHornlord", "$item_trophy_hornlord", ItemDrop.ItemData.ItemType.Trophy));
        Boss("Rootmother", "$enemy_rootmother", 2, "defeated_rootmother", Item("TrophyRootmother", "$item_trophy_rootmother", ItemDrop.ItemData.ItemType.Trophy));
        Boss("Bonewarden", "$enemy_bonewarden", 0, null, null);
        var bench = Prefab("piece_workbench");
        bench.AddComponent<Piece>();
        bench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        Prefab("woodwall").AddComponent<Piece>();
        Prefab("sfx_raven_kaw").AddComponent<ZSFX>();
    }

    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.parent = _prefabs.transform;
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type)
    {
        var go = Prefab(name);
        var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        ObjectDB.instance.m_items.Add(go);
        return go;
    }

    private static void Boss(string name, string token, int order, string defeatKey, GameObject trophy)
    {
        var go = Prefab(name);
        var boss = go.AddComponent<Character>();
        boss.m_name = token;
        boss.m_boss = true;
        boss.m_bossOrder = order;
        boss.m_defeatSetGlobalKey = defeatKey;
        if (trophy != null) go.AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = trophy });
    }

    // A session starts if none runs; a character who is dead or gone is replaced by a new one,
    // who keeps what the last one knew. Then the local player spawns.
    public static Player Spawn()
    {
        if (ZNet.instance == null)
        {
            var net = new GameObject("ZNet").AddComponent<ZNet>();
            net.m_worldName = _world;
            net.m_worldUid = _worldUid;
        }
        var player = Player.m_localPlayer;
        if (player == null || player.IsDead())
        {
            if (player != null) Object.Destroy(player.gameObject);
            player = new GameObject("Player").AddComponent<Player>();
            if (_last is not null)
            {
                player.m_knownBiome.UnionWith(_last.m_knownBiome);
                player.m_knownMaterial.UnionWith(_last.m_knownMaterial);
                player.m_trophies.UnionWith(_last.m_trophies);
            }
            _last = player;
        }
        player.OnSpawned();
        return player;
    }

    // The world ends: its network layer goes, and the character with it.
    public static void Leave()
    {
        if (ZNet.instance != null) Object.Destroy(ZNet.instance.gameObject);
        if (Player.m_localPlayer != null) Object.Destroy(Player.m_localPlayer.gameObject);
    }
}
