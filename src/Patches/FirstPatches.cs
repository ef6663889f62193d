/*
 * Harmony patches on player and game methods, each filtering the call and handing it to
 * MuninControl. Every forwarding call is wrapped so an exception goes to MuninControl.Fault with a
 * label naming the hook. All lists the ten patch classes for Plugin to apply as one group.
 * PickedUp, Woke and UsedPortal read state in a Prefix before the original runs and compare it in
 * the Postfix afterwards.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace PeldeBex.Munin.Patches
{
    // The game calls Munin listens to for firsts and milestones.
    internal static class FirstPatches
    {
        /// <summary>
        /// A new array is built on each read; a patch class left out of it is not part of what
        /// Plugin passes to PatchGroup.Apply.
        /// </summary>
        public static Type[] All
        {
            get
            {
                return new[]
                {
                    typeof(BiomeEntered), typeof(PickedUp), typeof(Placed), typeof(KillRegistered),
                    typeof(Died), typeof(Woke), typeof(TookHelm), typeof(UsedPortal),
                    typeof(Morning), typeof(Stat)
                };
            }
        }

        // Biome: every biome the player comes to know.
        [HarmonyPatch(typeof(Player), "AddKnownBiome")]
        internal static class BiomeEntered
        {
            /// <summary>
            /// Unlike most hooks here, this one makes no local-player check and forwards whatever
            /// player the original ran on.
            /// </summary>
            private static void Postfix(Player __instance, BiomeSector biome)
            {
                try { if (biome != null) MuninControl.OnBiome(__instance, biome.Biome); }
                catch (Exception ex) { MuninControl.Fault("the biome hook", ex); }
            }
        }

        // Pickups by the local player, with the item's prefab name.
        [HarmonyPatch(typeof(Humanoid), "Pickup")]
        internal static class PickedUp
        {
            /// <summary>
            /// The __state slot already carries the item data, so the name goes through this field;
            /// each Prefix call overwrites it and the following Postfix reads it.
            /// </summary>
            private static string PrefabName; // set by the prefix — a static, never __state

            private static void Prefix(GameObject go, out ItemDrop.ItemData __state)
            {
                // The out parameter must be assigned on every path, including when the try throws
                // early.
                __state = null;
                try
                {
                    var drop = go != null ? go.GetComponent<ItemDrop>() : null;
                    if (drop != null) __state = drop.m_itemData;
                    // An item without a drop prefab takes its name from the picked-up object,
                    // read before the original runs.
                    PrefabName = __state != null && __state.m_dropPrefab == null
                        ? Utils.GetPrefabName(go) : null;
                }
                catch (Exception) { __state = null; }
            }

            private static void Postfix(Humanoid __instance, bool __result, ItemDrop.ItemData __state)
            {
                try
                {
                    // A false __result means the original did not pick the item up; a null __state
                    // means the object had no ItemDrop.
                    if (!__result || __state == null) return;
                    var player = __instance as Player;
                    if (player == null || player != Player.m_localPlayer) return;
                    // An item with a drop prefab is named by that prefab; otherwise the name read
                    // from the object in the Prefix is used.
                    string prefab = __state.m_dropPrefab != null ? __state.m_dropPrefab.name : PrefabName;
                    MuninControl.OnPickup(player, prefab, __state);
                }
                catch (Exception ex) { MuninControl.Fault("the pickup hook", ex); }
            }
        }

        // Building: every placed piece.
        [HarmonyPatch(typeof(Player), "PlacePiece")]
        internal static class Placed
        {
            private static void Postfix(Player __instance, Piece piece, Vector3 pos, bool cheated)
            {
                try { MuninControl.OnPlaced(__instance, piece, pos, cheated); }
                catch (Exception ex) { MuninControl.Fault("the building hook", ex); }
            }
        }

        // Bosses: the kill the game registers.
        [HarmonyPatch(typeof(Game), "RPC_RegisterKill")]
        internal static class KillRegistered
        {
            /// <summary>
            /// There is no __instance here; Harmony matches enemyName, bossNumber and cheatsUsed to
            /// the original's parameters by name.
            /// </summary>
            private static void Postfix(string enemyName, int bossNumber, bool cheatsUsed)
            {
                try { MuninControl.OnKill(enemyName, bossNumber, cheatsUsed); }
                catch (Exception ex) { MuninControl.Fault("the kill hook", ex); }
            }
        }

        /// <summary>
        /// Every player death reaches OnDeath; no local-player filter is applied here.
        /// </summary>
        [HarmonyPatch(typeof(Player), "OnDeath")]
        internal static class Died
        {
            private static void Postfix(Player __instance)
            {
                try { MuninControl.OnDeath(__instance); }
                catch (Exception ex) { MuninControl.Fault("the death hook", ex); }
            }
        }

        // Sleep: the local player waking up after having slept.
        [HarmonyPatch(typeof(Player), "SetSleeping")]
        internal static class Woke
        {
            private static void Prefix(Player __instance, out bool __state)
            {
                // Records whether the player was already asleep; the Postfix fires only on a
                // change from sleeping (true) to awake (sleep false).
                __state = __instance != null && __instance.m_sleeping;
            }

            private static void Postfix(Player __instance, bool sleep, bool __state)
            {
                try
                {
                    if (__state && !sleep && __instance == Player.m_localPlayer) MuninControl.OnWake(__instance);
                }
                catch (Exception ex) { MuninControl.Fault("the sleep hook", ex); }
            }
        }

        // Ships: StartDoodadControl is what grabbing a steering wheel runs.
        [HarmonyPatch(typeof(Player), "StartDoodadControl")]
        internal static class TookHelm
        {
            private static void Postfix(Player __instance, IDoodadController shipControl)
            {
                try
                {
                    // Other doodad controllers are ignored; only ShipControlls on the local player
                    // counts.
                    if (shipControl is ShipControlls && __instance == Player.m_localPlayer) MuninControl.OnHelm(__instance);
                }
                catch (Exception ex) { MuninControl.Fault("the ship hook", ex); }
            }
        }

        // Portals: a Teleport call that starts the local player teleporting.
        [HarmonyPatch(typeof(TeleportWorld), "Teleport")]
        internal static class UsedPortal
        {
            private static void Prefix(Player player, out bool __state)
            {
                // Records whether a teleport was already under way, so the Postfix counts only a
                // call that moves the player from not teleporting to teleporting.
                __state = player != null && player.IsTeleporting();
            }

            private static void Postfix(Player player, bool __state)
            {
                try
                {
                    if (!__state && player != null && player == Player.m_localPlayer && player.IsTeleporting())
                        MuninControl.OnPortal(player);
                }
                catch (Exception ex) { MuninControl.Fault("the portal hook", ex); }
            }
        }

        // Day: the local player survived a day.
        [HarmonyPatch(typeof(Player), "SurvivedOneDay")]
        internal static class Morning
        {
            private static void Postfix(Player __instance)
            {
                try { if (__instance == Player.m_localPlayer) MuninControl.OnMorning(__instance); }
                catch (Exception ex) { MuninControl.Fault("the morning hook", ex); }
            }
        }

        // Distance: only the stats of the current game's player profile count.
        [HarmonyPatch(typeof(PlayerProfile), "IncrementStat")]
        internal static class Stat
        {
            /// <summary>
            /// As a Prefix it sees the stat before the original adds amount, and passes amount and
            /// cheated through unchanged.
            /// </summary>
            private static void Prefix(PlayerProfile __instance, PlayerStatType stat, float amount, bool cheated)
            {
                try
                {
                    // Walk, run, sail and air distance pass; OnStat drops air. Every other stat
                    // returns at once.
                    if (stat != PlayerStatType.DistanceWalk && stat != PlayerStatType.DistanceRun
                        && stat != PlayerStatType.DistanceSail && stat != PlayerStatType.DistanceAir) return;
                    // Increments on any profile other than the current game's are ignored.
                    if (Game.instance != null && __instance == Game.instance.GetPlayerProfile())
                        MuninControl.OnStat(stat, amount, cheated);
                }
                catch (Exception ex) { MuninControl.Fault("the distance hook", ex); }
            }
        }
    }
}
