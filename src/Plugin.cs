/*
 * BepInEx entry point: Awake builds the mod info, config and logging, and Start decides whether
 * Munin runs at all. Start applies four patch groups in order; the journal group is required, and
 * the others only log an error when they fail. Only after that does it initialise MuninControl and
 * set _active, which gates Update, OnGUI and OnDestroy, so nothing runs when Start returned early.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using PeldeBex.Core;
using PeldeBex.Munin.Patches;

namespace PeldeBex.Munin
{
    // Munin: a saga of your world. Remembers what happened — firsts, milestones, how you died —
    // as one-line days, and tells it back in a window on a key and on saga signs.
    //
    // Clients only: on a headless server there are no patches.
    [BepInPlugin("com.garletor.peldebex.munin", "PeldeBex Munin", "0.1.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so patches and other types can reach the mod's info, config and patch groups
        /// through Plugin.
        /// </summary>
        internal static ModInfo Mod;
        internal static ModConfig Cfg;
        internal static PatchGroup Journal;
        internal static PatchGroup Firsts;
        internal static PatchGroup Window;
        internal static PatchGroup Signs;

        /// <summary>
        /// False when Start returned early, which keeps MuninControl and the window from being
        /// ticked, drawn or shut down.
        /// </summary>
        private bool _active;

        private void Awake()
        {
            Mod = new ModInfo("com.garletor.peldebex.munin", "PeldeBex Munin", "0.1.0");
            Cfg = new ModConfig(Config);
            // A delegate is passed rather than the current value, so whenever Log calls it the
            // present DebugLogging setting is read.
            Log.Init(Logger, () => Cfg.DebugLogging.Value);
        }

        private void Start()
        {
            if (!Cfg.Enabled.Value)
            {
                Log.Info("Disabled in config. No patches, no journal.");
                return;
            }
            // Batch mode or a null graphics device is taken as a headless process, and no group is
            // patched.
            if (Application.isBatchMode || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            {
                Log.Info("Headless server. Nothing to remember.");
                return;
            }

            Journal = PatchGroup.Apply(Mod, "the journal", JournalPatches.All);
            // Returning here skips the other groups, MuninControl.Init and setting _active.
            if (!Journal.Applied)
            {
                Log.Error("The journal could not be patched in. Munin stays off and writes nothing.");
                return;
            }
            Firsts = PatchGroup.Apply(Mod, "the record of firsts", FirstPatches.All);
            if (!Firsts.Applied)
                Log.Error("The game calls Munin listens to could not be patched. The journal opens but nothing new is written.");
            Window = PatchGroup.Apply(Mod, "the journal window", WindowPatches.All);
            if (!Window.Applied)
                Log.Error("The input patches for the journal window could not be applied, so the window stays shut. [saga] signs still work.");
            Signs = PatchGroup.Apply(Mod, "saga signs", SignPatches.All);
            if (!Signs.Applied)
                Log.Error("Signs could not be patched. [saga] signs show their tag.");

            MuninControl.Init();
            _active = true;
            Log.Info(Mod.Name + " " + Mod.Version + " loaded. Journal key " + Cfg.JournalKey.Value
                     + ", announce " + (Cfg.Announce.Value ? "on" : "off") + ".");
        }

        private void Update()
        {
            if (!_active) return;
            // Unscaled time keeps advancing even when the game's time scale is changed.
            try { MuninControl.Tick(Time.unscaledTime); }
            catch (Exception ex) { MuninControl.Fault("update", ex); }
        }

        private void OnGUI()
        {
            if (_active) JournalWindow.OnGui();
        }

        private void OnDestroy()
        {
            if (_active) MuninControl.Shutdown();
        }
    }
}
