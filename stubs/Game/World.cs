// Stand-in for the game's world and session (Game, PlayerProfile, ZNet, EnvMan, WorldGenerator,
// ZoneSystem, ZNetScene, ObjectDB, Localization, Utils) on small state.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Game
{
    public static Game instance;
    public PlayerProfile m_playerProfile;

    public PlayerProfile GetPlayerProfile() { return m_playerProfile; }

    // The world keeps a boss's defeat as its global key.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RegisterKill(string enemyName, int bossNumber, bool cheatsUsed)
    {
        foreach (var go in ZNetScene.instance.m_prefabs)
        {
            var c = go.GetComponent<Character>();
            if (c != null && c.m_name == enemyName && !string.IsNullOrEmpty(c.m_defeatSetGlobalKey))
                ZoneSystem.instance.SetGlobalKey(c.m_defeatSetGlobalKey);
        }
    }
}

public class PlayerProfile
{
    public string m_playerName;
    public long m_playerID;
    public readonly Dictionary<PlayerStatType, float> m_stats = new Dictionary<PlayerStatType, float>();

    public string GetName() { return m_playerName; }
    public long GetPlayerID() { return m_playerID; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStat(PlayerStatType stat, float amount, bool cheated)
    {
        m_stats.TryGetValue(stat, out float value);
        m_stats[stat] = value + amount;
    }
}

// The network layer of a world session; destroying it ends the session.
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public string m_worldName;
    public long m_worldUid;

    public string GetWorldName() { return m_worldName; }
    public long GetWorldUID() { return m_worldUid; }

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class ZNetView : MonoBehaviour { }

public class EnvMan
{
    public static EnvMan instance;
    public int m_day = 1;

    public int GetDay() { return m_day; }
}

// The biomes lie in rings of 1,000 m around the world's centre, with ocean beyond.
public class WorldGenerator
{
    public static WorldGenerator instance;

    private static readonly Heightmap.Biome[] Rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth
    };

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        int ring = (int)(System.Math.Sqrt(point.x * point.x + point.z * point.z) / 1000.0);
        return ring < Rings.Length ? Rings[ring] : Heightmap.Biome.Ocean;
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance;
    public readonly HashSet<string> m_globalKeys = new HashSet<string>();

    public bool GetGlobalKey(string name) { return m_globalKeys.Contains(name); }
    public void SetGlobalKey(string name) { m_globalKeys.Add(name); }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) { return m_prefabs.Find((p) => p.name == name); }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public readonly List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) { return m_items.Find((p) => p.name == name); }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    public string m_language = "English";

    public string GetSelectedLanguage() { return m_language; }

    // Every $token with a word is replaced; one without is left as it is.
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$\w+", (m) => m_words.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
    }
}

public static class Utils
{
    // A copy's name without "(Clone)".
    public static string GetPrefabName(GameObject go)
    {
        int cut = go.name.IndexOf('(');
        return (cut >= 0 ? go.name.Substring(0, cut) : go.name).Trim();
    }
}
