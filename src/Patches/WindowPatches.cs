using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace PeldeBex.Munin.Patches
{
    // The input patches for the journal window: the game does not see keys while it is open.
    internal static class WindowPatches
    {
        public static Type[] All
        {
            get { return new[] { typeof(GameInput) }; }
        }

        // The game's key and button reads answer false while the window blocks, so a key that
        // closes the journal does not also act in the game. Munin's own reads raise Bypass.
        [HarmonyPatch]
        internal static class GameInput
        {
            private static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(ZInput), "GetKeyDown");
                yield return AccessTools.Method(typeof(ZInput), "GetKey");
                yield return AccessTools.Method(typeof(ZInput), "GetButtonDown");
                yield return AccessTools.Method(typeof(ZInput), "GetButton");
            }

            private static bool Prefix(ref bool __result)
            {
                try
                {
                    if (JournalWindow.Blocking && MuninInput.Bypass == 0)
                    {
                        __result = false;
                        return false;
                    }
                }
                catch (Exception ex) { MuninControl.Fault("the input hook", ex); }
                return true;
            }
        }
    }
}
