using System;
using BepInEx.Logging;

namespace PeldeBex.Core
{
    // The maker's shared log: one source per mod, with detailed lines behind a switch.
    public static class Log
    {
        private static ManualLogSource _source;
        private static Func<bool> _debug;

        public static void Init(ManualLogSource source, Func<bool> debug)
        {
            _source = source;
            _debug = debug;
        }

        public static void Info(string message) { _source?.LogInfo(message); }
        public static void Warning(string message) { _source?.LogWarning(message); }
        public static void Error(string message) { _source?.LogError(message); }

        // The switch is asked on every call, so a change applies without a restart.
        public static void Debug(string message)
        {
            if (_debug != null && _debug()) _source?.LogDebug(message);
        }
    }
}
