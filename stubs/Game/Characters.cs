// Stand-in for the game's characters (Character, Humanoid, Player) and the acts Munin listens to.
// Each patched method is a real method, kept from inlining so that a patch takes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name;
    public bool m_boss;
    public int m_bossOrder;
    public string m_defeatSetGlobalKey;
    protected bool m_dead;

    public bool IsDead() { return m_dead; }
}

public class Humanoid : Character
{
    // The item leaves the ground; a player comes to know it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Pickup(GameObject go)
    {
        var drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null || IsDead()) return false;
        if (this is Player player)
        {
            player.m_knownMaterial.Add(drop.m_itemData.m_shared.m_name);
            if (drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                player.m_trophies.Add(Utils.GetPrefabName(go));
        }
        UnityEngine.Object.Destroy(go);
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    // The biome's name token, the item's shared name and the trophy's prefab name.
    public HashSet<string> m_knownBiome = new HashSet<string>();
    public HashSet<string> m_knownMaterial = new HashSet<string>();
    public HashSet<string> m_trophies = new HashSet<string>();
    public Heightmap.Biome m_currentBiome;
    public bool m_sleeping;
    public bool m_teleporting;
    public IDoodadController m_doodadController;

    public Heightmap.Biome GetCurrentBiome() { return m_currentBiome; }
    public bool IsTeleporting() { return m_teleporting; }

    // A teleport lasts until the next frame.
    private void Update() { m_teleporting = false; }

    // The character stands in the world as the local player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { m_localPlayer = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownBiome(BiomeSector biome) { m_knownBiome.Add(BiomeSector.GetBiomeName(biome.Biome)); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlacePiece(Piece piece, Vector3 pos, bool cheated)
    {
        UnityEngine.Object.Instantiate(piece.gameObject, pos, Quaternion.identity).GetComponent<Piece>().m_placedByPlayer = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() { m_dead = true; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSleeping(bool sleep) { m_sleeping = sleep; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartDoodadControl(IDoodadController shipControl) { m_doodadController = shipControl; }

    // A night has passed: a new day begins.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SurvivedOneDay() { EnvMan.instance.m_day++; }
}

public static class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16,
        AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

public class BiomeSector
{
    public Heightmap.Biome Biome;

    public static string GetBiomeName(Heightmap.Biome biome) { return "$biome_" + biome.ToString().ToLowerInvariant(); }
}

public interface IDoodadController { }

public class ShipControlls : IDoodadController { }

public class TeleportWorld
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(Player player) { player.m_teleporting = true; }
}

public enum PlayerStatType { DistanceWalk, DistanceRun, DistanceSail, DistanceAir }

public static class Achievements
{
    public static bool m_worldCheats;

    public static bool CanGetAchievements(bool cheated) { return !cheated && !m_worldCheats; }
}
