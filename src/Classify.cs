using System;
using System.Collections.Generic;

namespace PeldeBex.Munin
{
    // WHAT gets remembered: which pickups and kills are worth a line.
    internal static class Classify
    {
        // The game's smelted metals. Raw ores and scrap are known by their names' endings.
        private static readonly HashSet<string> Metals = new HashSet<string>(StringComparer.Ordinal)
        {
            "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "Flametal"
        };

        // Only a boss's trophy is remembered; any other trophy is not.
        public static string PickupKind(string prefab, bool isTrophy, ICollection<string> bossTrophies)
        {
            if (string.IsNullOrEmpty(prefab)) return null;
            if (isTrophy) return bossTrophies != null && bossTrophies.Contains(prefab) ? "trophy" : null;
            if (prefab.EndsWith("Ore", StringComparison.Ordinal) || prefab.EndsWith("Scrap", StringComparison.Ordinal))
                return "ore";
            return Metals.Contains(prefab) ? "metal" : null;
        }

        // A boss has a number; a creature marked as a boss without one is a miniboss.
        public static string KillKind(int bossNumber, bool markedBoss)
        {
            if (bossNumber > 0) return "boss";
            return markedBoss ? "miniboss" : null;
        }

        // The known biomes may hold the biome's name token or its localised name.
        public static bool KnowsBiome(ICollection<string> known, string key, string localized)
        {
            if (known == null) return false;
            return (!string.IsNullOrEmpty(key) && known.Contains(key))
                || (!string.IsNullOrEmpty(localized) && known.Contains(localized));
        }
    }
}
