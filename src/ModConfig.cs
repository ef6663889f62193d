/*
 * Binds the mod's four settings into the General, Keys and Saga sections of the BepInEx config
 * file, each with a default and a description. Callers read each setting's Value; JournalWindow
 * reads JournalKey on every Tick.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PeldeBex.Munin
{
    /// <summary>
    /// The mod's settings in the BepInEx config file.
    /// </summary>
    internal sealed class ModConfig
    {
        public ConfigEntry<bool> Enabled;
        public ConfigEntry<bool> DebugLogging;
        public ConfigEntry<KeyCode> JournalKey;
        public ConfigEntry<bool> Announce;

        public ModConfig(ConfigFile file)
        {
            // The description says a change needs a restart, since the patches are applied once.
            Enabled = file.Bind("General", "Enabled", true,
                "Master switch. When false the mod applies no patches and keeps no journal. Needs a restart.");
            DebugLogging = file.Bind("General", "DebugLogging", false,
                "Write detailed lines to the BepInEx log.");

            JournalKey = file.Bind("Keys", "JournalKey", KeyCode.F10,
                "Opens and closes the journal window. Escape closes it too. KeyCode.None turns the key off.");

            Announce = file.Bind("Saga", "Announce", true,
                "When a new entry is written, the raven croaks and its line shows at the top left of the screen. When false entries are written silently.");
        }
    }
}
