using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using PeldeBex.Core;

namespace PeldeBex.Munin
{
    /// <summary>
    /// The journal, kept with the world and watching it: loading, saving, the hooks that record, and reading.
    /// </summary>
    public static class MuninControl
    {
        static JournalStore _store;
        static string _path;
        static string _character = "";
        static readonly GameNames Names = new GameNames();
        static bool _dirty;
        /// <summary>
        /// Also the length of Fault's quiet time between two logged failures.
        /// </summary>
        private const float CountSaveDelay = 30f;
        static float _saveAt;
        static float _nextBeginCheck;
        private const float BeginCheckEvery = 2f;

        // The save can be put aside for a test, so that the tests cannot see, move or delete a real one.
        static bool _suspendedForTest;
        static int _lastDeadPlayer;
        static float _nextFault;

        /// <summary>Bumped whenever what is read changes, so a reader can cache.</summary>
        public static int Version { get; private set; }

        public static string JournalPath => _path;
        public static string LastLoadNote { get; private set; } = "";
        public static string LastAnnounced { get; private set; } = "";
        public static string SoundSource { get; private set; } = "";
        public static bool IsLoaded => _store != null;
        public static bool HasBegun => _store != null && _store.HasBegun;
        public static int EntryCount => _store == null ? 0 : _store.Count;
        public static int AnnounceCount { get; private set; }
        public static int SoundCount { get; private set; }

        /// <summary>
        /// Counted whether or not anything is recorded. Kept only in memory, never saved, and not
        /// cleared when a world ends.
        /// </summary>
        static readonly Dictionary<string, int> HookCounts = new Dictionary<string, int>(StringComparer.Ordinal);

        internal static void Init()
        {
            _store = null;
            _path = null;
        }

        internal static void Shutdown()
        {
            try { SaveNow(); }
            catch (Exception ex) { Log.Warning("Could not save the journal on quit: " + ex.Message); }
            JournalWindow.SetOpen(false);
        }

        /// <summary>Logs a failure in a hook, rate-limited so a hook failing every frame leaves one line
        /// behind rather than a log full of them.</summary>
        internal static void Fault(string where, Exception ex)
        {
            if (Time.unscaledTime < _nextFault) return;
            // The same 30 seconds as the delayed save doubles as the quiet time here. At most one
            // fault line is written per 30 seconds, shared by every hook, so a second hook failing
            // in that window is not logged.
            _nextFault = Time.unscaledTime + CountSaveDelay;
            Log.Error("Munin failed in " + where + ": " + ex);
        }

        internal static void OnSpawned(Player player)
        {
            // Spawning lifts a test suspension, so a real journal is loaded again after a test.
            _suspendedForTest = false;
            EnsureLoaded(player);
        }

        internal static void OnWorldEnd()
        {
            SaveNow();
            JournalWindow.SetOpen(false);
            _store = null;
            _path = null;
            _character = "";
            _suspendedForTest = false;
            Version++;
        }

        /// <summary>
        /// Null when the world, its id or the profile cannot be had yet; callers take null as "try
        /// again later". The character may be empty, and then Title falls back to the plain name.
        /// </summary>
        static string PathFor(Player player, out string character)
        {
            character = "";
            var zn = ZNet.instance;
            if (zn == null || player == null || Game.instance == null) return null;
            var world = zn.GetWorldName();
            if (string.IsNullOrEmpty(world)) return null;
            long uid;
            try { uid = zn.GetWorldUID(); }
            catch (Exception) { return null; }
            // The file is named after the world and the character's own profile.
            var profile = Game.instance.GetPlayerProfile();
            if (profile == null) return null;
            character = profile.GetName() ?? "";
            return System.IO.Path.Combine(
                System.IO.Path.Combine(Paths.ConfigPath, "PeldeBex.Munin"),
                JournalFormat.FileName(world, uid, character, profile.GetPlayerID()));
        }

        static void EnsureLoaded(Player player)
        {
            if (_suspendedForTest || player == null) return;
            // Only the local character has a journal; other players' hooks end here.
            if (player != Player.m_localPlayer) return;
            // Keyed on the character as well as the world: a new character has a journal of its own.
            var computed = PathFor(player, out var ch);
            if (computed is null) return;
            // Same file already in memory: nothing to reload, only the beginning may still be due.
            if (_store != null && computed == _path) { TryBegin(player); return; }
            // Leaving a world, or a character, with unwritten words: keep them.
            SaveNow();
            Load(computed, ch, player);
        }

        /// <summary>
        /// Reads the journal into memory, or puts it aside and starts a new one. Reading it writes nothing,
        /// and so never sets <c>_dirty</c>.
        /// </summary>
        static void Load(string path, string character, Player player)
        {
            // Cleared first, so an exception below always ends in a fresh store rather than the
            // previous journal.
            _path = path; _character = character; _store = null;
            _dirty = false; LastLoadNote = "";
            try
            {
                if (System.IO.File.Exists(path))
                {
                    string text = null;
                    try { text = System.IO.File.ReadAllText(path); }
                    catch (Exception ex) { Log.Warning("Could not read the journal " + System.IO.Path.GetFileName(path) + ": " + ex.Message); }
                    JournalStore loaded = null;
                    // Kept when the read failed, because TryParse is then skipped; an unreadable
                    // file is set aside like a damaged one.
                    string problem = "the file could not be read";
                    if (text != null && JournalFormat.TryParse(text, out loaded, out problem))
                    {
                        _store = loaded;
                        LastLoadNote = "read";
                        Log.Debug("Read the journal " + System.IO.Path.GetFileName(path) + " with " + loaded.Count + " entries.");
                    }
                    else
                    {
                        SetAside(path, problem);
                    }
                }
                // Also the case when no file exists yet.
                if (_store == null)
                {
                    _store = new JournalStore();
                    // A note of "set aside" is kept rather than replaced by "new".
                    if (LastLoadNote.Length == 0) LastLoadNote = "new";
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not open the journal: " + ex);
                _store = new JournalStore();
                LastLoadNote = "error: " + ex.Message;
            }
            // May write at once: the beginning entry is saved as soon as recording is allowed.
            TryBegin(player);
            Version++;
            SagaSigns.RefreshAll();
        }

        static void SetAside(string path, string problem)
        {
            var moved = JournalFormat.BadName(path, System.IO.File.Exists);
            try
            {
                System.IO.File.Move(path, moved);
                LastLoadNote = "set aside: " + problem;
                Log.Warning("The journal " + System.IO.Path.GetFileName(path)
                    + " is damaged (" + problem + "). It was moved to " + System.IO.Path.GetFileName(moved)
                    + " and a new one was started.");
            }
            catch (Exception ex)
            {
                // The damaged file stays where it is. WriteAtomic deletes it before the next save,
                // so it is lost then.
                LastLoadNote = "set aside failed: " + problem;
                Log.Error("The journal " + System.IO.Path.GetFileName(path) + " is damaged ("
                    + problem + ") and could not be moved aside: " + ex.Message
                    + ". A new one is kept in memory and written over it on the next save.");
            }
        }

        /// <summary>
        /// Writes "Munin began to remember" once, with what the game already knew, and only when recording
        /// is allowed. It cannot be said until the character is spawned, because what it reads is the character's.
        /// </summary>
        static void TryBegin(Player player)
        {
            // HasBegun makes the beginning a one-time entry per journal.
            if (_store == null || _store.HasBegun || player == null) return;
            if (!CanRecord(false)) return;
            int day = Day();
            int knew = Chronicle.Begin(_store, day, KnownToGame(player));
            Log.Info("Munin began to remember on day " + day
                + ", with " + (knew - 1) + " things the game already knew.");
            // Saved at once rather than after the delay, so the knowledge taken in is not lost on
            // a crash.
            _dirty = true; SaveNow();
        }

        public static bool Save() { return SaveNow(); }

        static bool SaveNow()
        {
            // A suspended test never writes, so a real journal cannot be touched while one runs.
            if (!_dirty || _store == null || string.IsNullOrEmpty(_path) || _suspendedForTest) return false;
            // Cleared before writing. A failed write is not tried again until something marks the
            // journal dirty once more.
            _dirty = false;
            try { WriteAtomic(_path, JournalFormat.Serialize(_store)); return true; }
            catch (Exception ex) { Log.Warning("Could not save the journal: " + ex.Message); return false; }
        }

        static void WriteAtomic(string path, string text)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            // Writing to a side file first means a failure while writing leaves the old journal
            // whole. A .tmp left by an earlier run is simply overwritten.
            var tmp = path + ".tmp";
            System.IO.File.WriteAllText(tmp, text);
            // File.Move on .NET Framework throws when the destination exists, hence the delete.
            // Between the two steps only the .tmp holds the journal.
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            System.IO.File.Move(tmp, path);
        }

        internal static void Tick(float now)
        {
            JournalWindow.Tick();
            // At most one load or beginning attempt per 2 seconds of the caller's clock.
            if (now >= _nextBeginCheck)
            {
                _nextBeginCheck = now + BeginCheckEvery;
                var player = Player.m_localPlayer;
                if (player != null && !_suspendedForTest)
                {
                    if (_store == null) EnsureLoaded(player);
                    else if (!_store.HasBegun) TryBegin(player);
                }
            }
            // Picks up changes from MarkDirty (deaths, distances), which wait for _saveAt instead
            // of saving at once.
            if (_dirty && now >= _saveAt) SaveNow();
        }

        /// <summary>
        /// Whether the game would record an achievement for this player right now, which is the rule that
        /// nothing cheated may be put into a character's journal. When it cannot be said, nothing cheated is written.
        /// </summary>
        internal static bool CanRecord(bool cheated)
        {
            // If the game's own check throws, plain acts are still recorded and cheated ones are
            // refused.
            try { return Achievements.CanGetAchievements(cheated); }
            catch (Exception) { return !cheated; }
        }

        static bool Ready(Player player, bool cheated)
        {
            if (player == null || player != Player.m_localPlayer || _suspendedForTest) return false;
            EnsureLoaded(player);
            // Nothing is recorded before the beginning entry exists, so every first comes after
            // what the game already knew.
            return _store != null && _store.HasBegun && CanRecord(cheated);
        }

        // --- Hooks: each counts, then records if the state is known and the act is allowed to be told ---

        static void Count(string hook)
        {
            HookCounts.TryGetValue(hook, out var n);
            HookCounts[hook] = n + 1;
        }

        public static int HookCount(string hook)
        {
            return HookCounts.TryGetValue(hook, out var n) ? n : 0;
        }

        internal static void OnBiome(Player player, Heightmap.Biome biome)
        {
            Count("biome");
            if (biome == Heightmap.Biome.None || !Ready(player, false)) return;
            Written(Chronicle.First(_store, "biome", biome.ToString(), MomentOf(player)));
        }

        internal static void OnPickup(Player player, string prefab, ItemDrop.ItemData item)
        {
            // Returns before counting, so a pickup with no item data does not show in HookCount.
            if (item == null || item.m_shared == null) return;
            Count("pickup");
            var kind = Classify.PickupKind(prefab, item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy,
                BossTrophies());
            // A null kind means this item is not something the journal tracks.
            if (kind is null || !Ready(player, item.m_cheated)) return;
            Written(Chronicle.First(_store, kind, prefab, MomentOf(player)));
        }

        internal static void OnPlaced(Player player, Piece prefab, Vector3 pos, bool cheated)
        {
            if (prefab == null) return;
            Count("placed");
            if (!Ready(player, cheated)) return;
            var moment = MomentOf(player);
            // A station with a name is remembered when it goes up.
            var station = prefab.GetComponentInChildren<CraftingStation>(true);
            if (station != null && !string.IsNullOrEmpty(station.m_name))
                Written(Chronicle.First(_store, "station", station.m_name, moment));

            // Has is checked first, so the walk over every piece in HallCountAt stops once the
            // hall is recorded. HallCountAt gives -1 when no workbench is near.
            if (!_store.Has("hall", "") && Milestones.IsHall(HallCountAt(pos)))
                Written(Chronicle.First(_store, "hall", "", moment));
        }

        internal static void OnKill(string enemyName, int bossNumber, bool cheats)
        {
            Count("kill");
            var player = Player.m_localPlayer;
            // The kill is told to the local player's journal, wherever it happened.
            var kind = Classify.KillKind(bossNumber, IsMarkedBoss(enemyName));
            if (kind is null || string.IsNullOrEmpty(enemyName) || !Ready(player, cheats)) return;
            Written(Chronicle.First(_store, kind, enemyName, MomentOf(player)));
        }

        internal static void OnDeath(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            var id = player.GetInstanceID();
            // The hook can fire more than once for one death. Each Player object is counted once,
            // by its instance id.
            if (id == _lastDeadPlayer) return;
            // Checked before the id is stored, so a call while alive does not use up the guard.
            if (!player.IsDead()) return;
            // Stored even when recording is not allowed, so that death is never recorded later.
            _lastDeadPlayer = id;
            Count("death");
            if (!Ready(player, false)) return;
            var entry = Chronicle.Death(_store, MomentOf(player));
            // Death may return null when nothing is first, yet the counts in the store changed, so
            // they go out with the delayed save.
            MarkDirty();
            Written(entry);
        }

        internal static void OnWake(Player player)
        {
            Count("sleep");
            if (!Ready(player, false)) return;
            Written(Chronicle.First(_store, "sleep", "", MomentOf(player)));
        }

        internal static void OnHelm(Player player)
        {
            Count("ship");
            if (!Ready(player, false)) return;
            Written(Chronicle.First(_store, "ship", "", MomentOf(player)));
        }

        internal static void OnPortal(Player player)
        {
            Count("portal");
            if (!Ready(player, false)) return;
            Written(Chronicle.First(_store, "portal", "", MomentOf(player)));
        }

        internal static void OnMorning(Player player)
        {
            Count("day");
            if (!Ready(player, false)) return;
            Written(Chronicle.Morning(_store, Day(), MomentOf(player)));
        }

        internal static void OnStat(PlayerStatType stat, float amount, bool cheated)
        {
            // Walking and running add to one "walked" total; every other stat is ignored before
            // being counted.
            var kind = stat == PlayerStatType.DistanceWalk || stat == PlayerStatType.DistanceRun ? "walked"
                : stat == PlayerStatType.DistanceSail ? "sailed" : null;
            if (kind is null) return;
            Count(kind);
            var player = Player.m_localPlayer;
            if (!Ready(player, cheated)) return;
            var lines = Chronicle.Distance(_store, kind, kind, amount, MomentOf(player));
            // Same as a death: the running total changes even when no line is returned.
            MarkDirty();
            foreach (var line in lines) Written(line);
        }

        static void MarkDirty()
        {
            // The deadline is set only by the first unsaved change. A steady stream of distance
            // updates is still saved about 30 seconds after that first one, never pushed back.
            if (!_dirty) _saveAt = Time.unscaledTime + CountSaveDelay;
            _dirty = true;
        }

        static void Written(Entry e)
        {
            if (e == null) return;
            // A new entry is saved at once, unlike counts.
            _dirty = true;
            SaveNow();
            Version++;
            var line = Saga.Line(e, Names);
            Log.Debug("Remembered " + e.Kind + " " + e.Key + " on day " + e.Day + ": " + line);
            Announce(line);
            SagaSigns.RefreshAll();
        }

        /// <summary>
        /// The line on the HUD and the sound, for a fact the journal has just taken, when announcing is
        /// turned on. Flavour that fails to show must never unwind the game's own hook.
        /// </summary>
        static void Announce(string line)
        {
            // With announcing off there is no line and no sound, and neither counter moves.
            if (string.IsNullOrEmpty(line) || Plugin.Cfg == null || !Plugin.Cfg.Announce.Value) return;
            AnnounceCount++;
            LastAnnounced = line;
            // Separate tries, so a failed sound still lets the HUD line show.
            try { Croak(); }
            catch (Exception ex) { Log.Debug("The croak failed: " + ex.Message); }
            try
            {
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, line);
            }
            catch (Exception ex) { Log.Debug("The announce line failed: " + ex.Message); }
        }

        static GameObject _croakPrefab;
        static Raven _raven;

        /// <summary>
        /// A raven's call at the character. The sound is looked up once: the game's own "sfx_raven_kaw"
        /// prefab, else any loaded raven sound, else the idle effect of a raven already in the world.
        /// </summary>
        static void Croak()
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            var at = player.transform.position + Vector3.up * 1.5f;
            // Looked up only while neither source is cached. When none was found, the search runs
            // again on every croak.
            if (_croakPrefab == null && _raven == null)
            {
                _croakPrefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("sfx_raven_kaw") : null;
                // A networked prefab is refused: only a plain sound object is instantiated here.
                if (_croakPrefab != null && _croakPrefab.GetComponent<ZNetView>() != null) _croakPrefab = null;
                if (_croakPrefab != null) SoundSource = "prefab sfx_raven_kaw";
                // Any of a raven's own sounds that is loaded, the kaw first.
                if (_croakPrefab == null)
                {
                    // FindObjectsOfTypeAll also returns inactive assets. Only root objects without
                    // a network view are taken.
                    _croakPrefab = Resources.FindObjectsOfTypeAll<ZSFX>()
                        .Select((z) => z != null ? z.gameObject : null)
                        .Where((g) => g != null && g.transform.parent == null && g.GetComponent<ZNetView>() == null
                            && g.name.StartsWith("sfx_raven", StringComparison.OrdinalIgnoreCase))
                        .OrderBy((g) => g.name.IndexOf("kaw", StringComparison.OrdinalIgnoreCase) < 0 ? 1 : 0)
                        .FirstOrDefault();
                    if (_croakPrefab != null) SoundSource = "loaded sound " + _croakPrefab.name;
                }
                // The last resort: a raven already loaded, whose idle effect is played.
                if (_croakPrefab == null)
                {
                    _raven = Resources.FindObjectsOfTypeAll<Raven>()
                        .FirstOrDefault((r) => r != null && r.m_idleEffect != null && r.m_idleEffect.HasEffects());
                    SoundSource = _raven != null ? "raven idle effect" : "none";
                }
                Log.Debug("The croak comes from: " + SoundSource + ".");
            }
            if (_croakPrefab != null)
            {
                // Each copy removes itself after 10 seconds.
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(_croakPrefab, at, Quaternion.identity), 10f);
                SoundCount++;
                return;
            }
            if (_raven != null)
            {
                _raven.m_idleEffect.Create(at, Quaternion.identity, null, 1f, -1);
                SoundCount++;
            }
        }

        static int Day()
        {
            // Never negative, and 0 whenever the day cannot be read.
            try { return EnvMan.instance != null && ZNet.instance != null ? Math.Max(0, EnvMan.instance.GetDay()) : 0; }
            catch (Exception) { return 0; }
        }

        static Moment MomentOf(Player player)
        {
            if (player == null) return new Moment { Day = Day(), Biome = "" };
            var p = player.transform.position;
            var biome = player.GetCurrentBiome();
            // When the character reports no biome, the biome is taken from the world generator at
            // the same x and z.
            if (biome == Heightmap.Biome.None && WorldGenerator.instance != null)
                biome = WorldGenerator.instance.GetBiome(p);
            return new Moment
            {
                Day = Day(), HasPlace = true, X = p.x, Z = p.z,
                Biome = biome == Heightmap.Biome.None ? "" : biome.ToString()
            };
        }

        /// <summary>
        /// Everything the game already knew when the journal came up: known biomes, known materials and
        /// trophies, and bosses whose defeat key is set, so that what is first in it is only what happened after.
        /// </summary>
        static List<Known> KnownToGame(Player player)
        {
            var list = new List<Known>();
            try
            {
                foreach (Heightmap.Biome b in Enum.GetValues(typeof(Heightmap.Biome)))
                {
                    // Keeps only single-bit values of the flags enum. For example 1, 2 and 4 pass,
                    // while 0 and 3 are skipped, because 3 & 2 is not 0.
                    if ((int)b == 0 || ((int)b & ((int)b - 1)) != 0) continue;
                    var key = BiomeSector.GetBiomeName(b);
                    var loc = Localization.instance != null ? Localization.instance.Localize(key) : null;
                    if (Classify.KnowsBiome(player.m_knownBiome, key, loc))
                        list.Add(new Known("biome", b.ToString()));
                }
                var trophies = BossTrophies();
                if (ObjectDB.instance != null)
                    foreach (var go in ObjectDB.instance.m_items)
                    {
                        var item = go != null ? go.GetComponent<ItemDrop>() : null;
                        if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) continue;
                        bool trophy = item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
                        var kind = Classify.PickupKind(go.name, trophy, trophies);
                        // Known either by the item's shared name among known materials or, for a
                        // trophy, by its prefab name among the character's trophies.
                        if (kind is not null
                            && (player.m_knownMaterial.Contains(item.m_itemData.m_shared.m_name) || (trophy && player.m_trophies.Contains(go.name))))
                            list.Add(new Known(kind, go.name));
                    }
                // The bosses, by the global key the game sets when each is defeated.
                EnsureCreatures();
                // DefeatKeys stays empty while ZNetScene is missing, and then no boss counts as
                // known.
                if (ZoneSystem.instance != null)
                    foreach (var pair in DefeatKeys)
                        if (ZoneSystem.instance.GetGlobalKey(pair.Key))
                            list.Add(new Known(pair.Value.Kind, pair.Value.Name));
            }
            catch (Exception ex)
            {
                // Whatever was gathered before the failure is still returned.
                Log.Warning("Could not read everything the game already knew: " + ex.Message);
            }
            return list;
        }

        /// <summary>The game's own defeat keys, read once from the boss prefabs rather than written here.</summary>
        struct Creature { public string Kind; public string Name; }
        static readonly List<KeyValuePair<string, Creature>> DefeatKeys = new List<KeyValuePair<string, Creature>>();
        static Dictionary<string, bool> _markedBoss;
        static HashSet<string> _bossTrophies;

        static void EnsureCreatures()
        {
            // _markedBoss marks the work as done. Without ZNetScene nothing is cached, and the
            // next call tries again.
            if (_markedBoss != null || ZNetScene.instance == null) return;
            var marked = new Dictionary<string, bool>(StringComparer.Ordinal);
            var trophies = new HashSet<string>(StringComparer.Ordinal);
            // Cleared so a run that threw halfway leaves no doubled keys for the retry.
            DefeatKeys.Clear();
            // Every prefab with a character the game marks as a boss.
            foreach (var go in ZNetScene.instance.m_prefabs)
            {
                var ch = go != null ? go.GetComponent<Character>() : null;
                // Player prefabs are left out even if marked.
                if (ch == null || string.IsNullOrEmpty(ch.m_name) || ch is Player || !ch.m_boss) continue;
                marked[ch.m_name] = true;
                var kind = Classify.KillKind(ch.m_bossOrder, true);
                // When two bosses share a defeat key, the first found keeps it.
                if (!string.IsNullOrEmpty(ch.m_defeatSetGlobalKey)
                    && !DefeatKeys.Any((pair) => pair.Key == ch.m_defeatSetGlobalKey))
                    DefeatKeys.Add(new KeyValuePair<string, Creature>(ch.m_defeatSetGlobalKey,
                        new Creature { Kind = kind, Name = ch.m_name }));
                // The trophies a boss itself can drop.
                var drop = go.GetComponent<CharacterDrop>();
                if (drop == null || drop.m_drops == null) continue;
                foreach (var entry in drop.m_drops)
                {
                    var piece = entry?.m_prefab != null ? entry.m_prefab.GetComponent<ItemDrop>() : null;
                    if (piece != null && piece.m_itemData?.m_shared is { } s && s.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                        trophies.Add(entry.m_prefab.name);
                }
            }
            // Set only at the end, so a throw in the loop leaves the lookup to be rebuilt.
            _markedBoss = marked; _bossTrophies = trophies;
            Log.Debug("Bosses the game marks: " + string.Join(", ", marked.Keys.ToArray())
                + ". Boss trophies: " + string.Join(", ", trophies.ToArray()) + ".");
        }

        /// <summary>Whether the game marks this creature as a boss.</summary>
        static bool IsMarkedBoss(string enemyName)
        {
            EnsureCreatures();
            return enemyName != null && _markedBoss != null && _markedBoss.ContainsKey(enemyName);
        }

        /// <summary>The prefab names of the trophies a boss can drop.</summary>
        public static ICollection<string> BossTrophies()
        {
            EnsureCreatures();
            // A fresh empty set each call until the bosses can be read.
            return _bossTrophies ?? new HashSet<string>();
        }

        public static string KillKindOf(string enemyName, int bossNumber)
        {
            return Classify.KillKind(bossNumber, IsMarkedBoss(enemyName));
        }

        /// <summary>How many player-placed pieces stand within the workbench's range, or -1 when there is
        /// no workbench.</summary>
        public static int HallCountAt(Vector3 pos)
        {
            var bench = CraftingStation.HaveBuildStationInRange("$piece_workbench", pos);
            if (bench == null) return -1;
            var center = bench.transform.position;
            var range = bench.GetStationBuildRange();
            int n = 0;
            foreach (var p in Piece.s_allPieces)
                if (p != null && p.gameObject.layer != Piece.s_ghostLayer && p.IsPlacedByPlayer()
                    && Vector3.Distance(center, p.transform.position) < range)
                    n++;
            return n;
        }

        /// <summary>The workbench such a hall would stand with, or null.</summary>
        public static CraftingStation HallBenchAt(Vector3 pos)
        {
            return CraftingStation.HaveBuildStationInRange("$piece_workbench", pos);
        }

        // --- Reading, for the window and the console command ---

        internal static string Title
            => string.IsNullOrEmpty(_character) ? "Munin's journal" : "The saga of " + _character;

        internal static List<SagaLine> Lines()
            => _store != null ? Saga.Read(_store.Entries, Names) : new List<SagaLine>();

        public static string[] RenderedLines()
            => Lines().Select((l) => (l.IsHeading ? "# " : "") + l.Text).ToArray();

        public static string SignText() => Saga.SignText(_store, Names, 3);

        /// <summary>Every recorded fact, kind and key and day and biome, for the tests: which cannot be asked
        /// of the wording, because the wording is chosen.</summary>
        public static string[] Entries()
            => _store == null ? new string[0]
                : _store.Entries.Select((e) => e.Kind + "\t" + e.Key + "\t" + e.Day + "\t" + e.Biome).ToArray();

        public static bool HasEntry(string kind, string key) { return _store != null && _store.Has(kind, key ?? ""); }
        /// <summary>
        /// -2 when there is no store or no such entry.
        /// </summary>
        public static int EntryDay(string kind, string key) { return _store?.Find(kind, key ?? "")?.Day ?? -2; }
        public static string EntryBiome(string kind, string key) { return _store?.Find(kind, key ?? "")?.Biome; }

        /// <summary>
        /// The journal as a text file beside it, for reading it outside the game. A copy: the journal on
        /// disk keeps its own format. Returns where it was written, or null.
        /// </summary>
        public static string SaveText()
        {
            if (_store == null || string.IsNullOrEmpty(_path)) return null;
            // Same name as the journal, with a .txt extension, in the same folder.
            var path = System.IO.Path.ChangeExtension(_path, ".txt");
            try
            {
                WriteAtomic(path, Saga.PlainText(Title, Lines()));
                Log.Info("Saved the journal as text: " + path);
                return path;
            }
            catch (Exception ex)
            {
                Log.Warning("Could not save the journal as text: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes one fact out of the journal, for the console command that does it.
        /// Returns whether there was one there to take out.
        /// </summary>
        public static bool Forget(string kind, string key)
        {
            // A null key is taken as "", as in the readers above.
            if (_store == null || !_store.Remove(kind, key ?? "")) return false;
            _dirty = true;
            SaveNow();
            Version++;
            SagaSigns.RefreshAll();
            return true;
        }

        // --- Named counts, kept in the journal, through a boundary that carries strings and numbers ---

        /// <summary>A count under a name, or 0 when none was ever written.</summary>
        public static double GetCount(string name)
        {
            return _store?.GetCount(name) ?? 0;
        }

        /// <summary>Sets one and saves.</summary>
        public static void SetCount(string name, double value)
        {
            // Without a loaded journal the value is dropped, not kept for later.
            if (_store == null) return;
            _store.SetCount(name, value);
            _dirty = true;
            SaveNow();
        }

        // --- For tests: put the store back on disk and back in memory ---

        public static bool ReloadForTest(bool fresh)
        {
            var player = Player.m_localPlayer;
            var path = PathFor(player, out var ch);
            if (path == null) return false;
            _suspendedForTest = false;
            _dirty = false;
            // A fresh reload deletes the file outright instead of setting it aside.
            if (fresh && System.IO.File.Exists(path)) System.IO.File.Delete(path);
            Load(path, ch, player);
            return _store != null;
        }

        public static void DetachForTest()
        {
            // Cleared first, so nothing of the detached store is written.
            _dirty = false;
            _store = null;
            // While set, loading, saving, beginning and recording all refuse. OnSpawned,
            // OnWorldEnd or ReloadForTest lift it.
            _suspendedForTest = true;
            JournalWindow.SetOpen(false);
            Version++;
        }
    }
}
