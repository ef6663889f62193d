using System;
using HarmonyLib;
using UnityEngine;

namespace PeldeBex.Munin.Patches
{
    // The start and the end of a world session.
    internal static class JournalPatches
    {
        public static Type[] All
        {
            // A new array is built on every read.
            get { return new[] { typeof(Spawned), typeof(WorldEnd) }; }
        }

        // The local player has spawned in the world.
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        internal static class Spawned
        {
            private static void Postfix(Player __instance)
            {
                try
                {
                    // OnSpawned runs for every Player instance, and only the local one counts.
                    if (__instance == Player.m_localPlayer) MuninControl.OnSpawned(__instance);
                }
                catch (Exception ex) { MuninControl.Fault("spawn", ex); }
            }
        }

        // The network layer goes away when the world is left.
        [HarmonyPatch(typeof(ZNet), "OnDestroy")]
        internal static class WorldEnd
        {
            /// <summary>
            /// This is a prefix, so Munin acts before ZNet's own OnDestroy runs.
            /// </summary>
            private static void Prefix()
            {
                try { MuninControl.OnWorldEnd(); }
                catch (Exception ex) { MuninControl.Fault("world end", ex); }
            }
        }
    }
}
