using System;
using HarmonyLib;

namespace PeldeBex.Munin.Patches
{
    // Saga signs: signs that read [saga] show the journal's last lines.
    internal static class SignPatches
    {
        public static Type[] All
        {
            get { return new[] { typeof(Woken), typeof(TextShown), typeof(TextHandedOut) }; }
        }

        // Every sign is registered, so a new line reaches it later.
        [HarmonyPatch(typeof(Sign), "Awake")]
        internal static class Woken
        {
            private static void Postfix(Sign __instance)
            {
                try { SagaSigns.Register(__instance); }
                catch (Exception ex) { MuninControl.Fault("the sign hook", ex); }
            }
        }

        // The game has just shown the stored text; a tagged sign shows the saga instead.
        [HarmonyPatch(typeof(Sign), "UpdateText")]
        internal static class TextShown
        {
            private static void Postfix(Sign __instance)
            {
                try { SagaSigns.Apply(__instance); }
                catch (Exception ex) { MuninControl.Fault("the sign hook", ex); }
            }
        }

        // Editing or hovering a saga sign hands out its tag, not the lines it shows.
        [HarmonyPatch(typeof(Sign), "GetText")]
        internal static class TextHandedOut
        {
            private static bool Prefix(Sign __instance, ref string __result)
            {
                try
                {
                    string stored;
                    if (SagaSigns.TryStoredTag(__instance, out stored))
                    {
                        __result = stored;
                        return false;
                    }
                }
                catch (Exception ex) { MuninControl.Fault("the sign hook", ex); }
                return true;
            }
        }
    }
}
