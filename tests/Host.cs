using System;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide: the plug-in is loaded once, and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeldeBex.Munin.Tests
{
    // The plug-in loaded as the start loads it, over the stand-in world.
    internal static class Host
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "munin-tests-" + Guid.NewGuid().ToString("N"));

        static Host()
        {
            Paths.ConfigPath = Dir;
            StandInWorld.Start("Testworld", 5, "Tester", 9);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Frame();
        }

        public static void Frame() { Engine.Frame(2f); }

        // A character who knows nothing yet, with a new journal that has begun.
        public static Player Fresh()
        {
            Achievements.m_worldCheats = false;
            var player = StandInWorld.Spawn();
            player.m_knownBiome.Clear();
            player.m_knownMaterial.Clear();
            player.m_trophies.Clear();
            ZoneSystem.instance.m_globalKeys.Clear();
            JournalWindow.SetOpen(false);
            Menu.instance.m_visible = false;
            Assert.True(MuninControl.ReloadForTest(true));
            Frame();
            return player;
        }

        public static bool Pickup(Player player, string prefab)
        {
            var item = ObjectDB.instance.GetItemPrefab(prefab);
            return player.Pickup(UnityEngine.Object.Instantiate(item, player.transform.position, Quaternion.identity));
        }

        public static void Press(KeyCode key)
        {
            Input.Press(key);
            Frame();
        }
    }
}
