using System;
using System.Linq;
using HarmonyLib;

namespace PeldeBex.Core
{
    // Patch classes that stand or fall together: one that fails takes the whole group back out.
    public sealed class PatchGroup
    {
        public bool Applied { get; private set; }

        public static PatchGroup Apply(ModInfo mod, string group, Type[] patchClasses)
        {
            var harmony = new Harmony(mod.Guid);
            try
            {
                foreach (Type type in patchClasses) harmony.CreateClassProcessor(type).Patch();
                return new PatchGroup { Applied = true };
            }
            catch (Exception ex)
            {
                Log.Error("Could not patch " + group + ": " + ex.Message
                    + (ex.InnerException != null ? " " + ex.InnerException.Message : ""));
                TakeBack(harmony, patchClasses);
                return new PatchGroup { Applied = false };
            }
        }

        // The mod's other groups share its GUID, so only patches made by this group's classes go.
        private static void TakeBack(Harmony harmony, Type[] patchClasses)
        {
            foreach (var original in harmony.GetPatchedMethods().ToList())
            {
                var info = Harmony.GetPatchInfo(original);
                foreach (var patch in info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                {
                    if (patch.owner == harmony.Id && patchClasses.Contains(patch.PatchMethod.DeclaringType))
                        harmony.Unpatch(original, patch.PatchMethod);
                }
            }
        }
    }
}
