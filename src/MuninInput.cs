using UnityEngine;

namespace PeldeBex.Munin
{
    /// <summary>
    /// Key reads for the journal, through the game's own input. Bypass is raised while a read runs.
    /// </summary>
    internal static class MuninInput
    {
        /// <summary>
        /// A counter, not a flag, so nested reads keep it raised until the outermost read ends. The
        /// finally lowers it even when the read throws.
        /// </summary>
        internal static int Bypass;

        internal static bool KeyDown(KeyCode key)
        {
            if (key == KeyCode.None)
            {
                return false;
            }
            Bypass++;
            try
            {
                return ZInput.GetKeyDown(key, false);
            }
            finally
            {
                Bypass--;
            }
        }
    }
}
