using System;
using System.Collections.Generic;

namespace PeldeBex.Munin
{
    /// <summary>
    /// The journal for one character in one world.
    ///
    /// It is two things at once. Counts are an accumulating number under a short id: how many times the
    /// character has died, how far they have walked. Entries are one line each, "sailed to Crypt": kind,
    /// key, where, when.
    ///
    /// <para>
    /// The two are kept apart on purpose. A count is set to a new number; an entry is written once, never
    /// changed, and is only removed when the thing it names is gone. They share a save file, a window and
    /// a place in this list, and nothing else.
    /// </para>
    /// <para>
    /// No Unity types are used here, so the store tests without the game.
    /// </para>
    /// </summary>
    internal sealed class JournalStore
    {
        /// <summary>The counts every build keeps.</summary>
        public const string DeathsCount = "deaths";
        public const string WalkedCount = "walked";
        public const string SailedCount = "sailed";

        /// <summary>
        /// Kind and key joined by a tab; this id is what lookups and the duplicate check go by. The
        /// tab keeps "ab"+"c" apart from "a"+"bc" as long as neither part holds a tab.
        /// </summary>
        public static string IdOf(string kind, string key)
        {
            return kind + "\t" + key;
        }

        public IReadOnlyList<Entry> Entries
        {
            get { return _entries; }
        }

        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>Lines the file held that this build does not act on, kept so a save does not throw
        /// out another build's writing.</summary>
        public IReadOnlyList<string> UnknownLines
        {
            get { return _unknownLines; }
        }

        public bool Has(string kind, string key)
        {
            return _byId.ContainsKey(IdOf(kind, key));
        }

        public Entry Find(string kind, string key)
        {
            Entry entry;
            return _byId.TryGetValue(IdOf(kind, key), out entry) ? entry : null;
        }

        /// <summary>
        /// A world that has never had this kit is one whose journal has no first entry. Kept as a query and
        /// not a stored flag, because a stored flag and the entry itself would be able to disagree after a
        /// hand edit.
        /// </summary>
        public bool HasBegun
        {
            get { return Has("began", ""); }
        }

        /// <summary>
        /// Record one event. Returns the new entry, or null when the kind is empty or the key is already
        /// there: an event is written down once, however many times the game repeats it.
        /// </summary>
        public Entry Add(string kind, string key, int day, bool hasPlace, float x, float z, string biome)
        {
            if (string.IsNullOrEmpty(kind))
            {
                return null;
            }
            // A null key is stored as empty, so Add(k, null) and Add(k, "") name the same event.
            key = key ?? "";
            string id = IdOf(kind, key);
            if (_byId.ContainsKey(id))
            {
                return null;
            }

            // Any negative day becomes -1, the one value meaning no day. A dash in the file also
            // reads back as -1.
            Entry entry = new Entry
            {
                Seq = _nextSeq++,
                Kind = kind,
                Key = key,
                Day = day >= 0 ? day : -1,
                HasPlace = hasPlace && IsFinite(x) && IsFinite(z),
                // Kept to the two decimals the file keeps, so a line reads the same once read back.
                X = hasPlace ? (float)Math.Round(x, 2) : 0f,
                Z = hasPlace ? (float)Math.Round(z, 2) : 0f,
                Biome = biome ?? ""
            };
            // If hasPlace is true but a coordinate is NaN or infinite, HasPlace is false while X
            // or Z still holds the input. This zeroes them, so an entry without a place always has
            // 0, 0.
            if (!entry.HasPlace) { entry.X = 0f; entry.Z = 0f; }

            _entries.Add(entry);
            _byId[id] = entry;
            return entry;
        }

        /// <summary>
        /// Take an entry out because the thing it named is gone from the world.
        /// </summary>
        public bool Remove(string kind, string key)
        {
            string id = IdOf(kind, key);
            Entry entry;
            if (!_byId.TryGetValue(id, out entry))
            {
                return false;
            }
            _byId.Remove(id);
            _entries.Remove(entry);
            return true;
        }

        public double GetCount(string name)
        {
            double value;
            return _counts.TryGetValue(name, out value) ? value : 0.0;
        }

        public void SetCount(string name, double value)
        {
            // NaN and infinities are dropped because TryParse rejects them in a count line.
            // Keeping them would let a store save a file it cannot read back.
            if (string.IsNullOrEmpty(name) || double.IsNaN(value) || double.IsInfinity(value))
            {
                return;
            }
            _counts[name] = value;
        }

        public IEnumerable<KeyValuePair<string, double>> Counts
        {
            get { return _counts; }
        }

        /// <summary>
        /// The last entries in reading order, kept in that order, for the last lines of the journal window.
        /// Only the ones the filter accepts are returned, and the count is of those.
        /// </summary>
        public List<Entry> Last(int n, Func<Entry, bool> readable)
        {
            List<Entry> shown = new List<Entry>();
            List<Entry> order = JournalFormat.ReadingOrder(_entries);
            // Walks back from the newest entry and inserts at the front, so the result stays in
            // reading order. An n of zero or less gives an empty list, and a null filter accepts
            // every entry.
            for (int i = order.Count - 1; i >= 0 && shown.Count < n; i--)
            {
                if (readable == null || readable(order[i]))
                {
                    shown.Insert(0, order[i]);
                }
            }
            return shown;
        }

        // --- used by the format when a file is read ------------------------------------------------

        internal void AddLoaded(Entry e)
        {
            string id = e.Id;
            // A repeated id throws FormatException, which TryParse turns into a rejected file
            // rather than a silent drop.
            if (_byId.ContainsKey(id))
            {
                throw new FormatException("the entry " + e.Kind + " " + e.Key + " is listed twice");
            }
            _entries.Add(e);
            _byId[id] = e;
            // Keeps new seqs past every loaded one: loaded seqs 3 and 7 make the next Add take 8.
            if (e.Seq >= _nextSeq)
            {
                _nextSeq = e.Seq + 1;
            }
        }

        internal void AddUnknownLine(string line)
        {
            _unknownLines.Add(line);
        }

        internal void SortBySeq()
        {
            // A file may list entries in any order; after this, Entries is in seq order, as Add
            // keeps it.
            _entries.Sort(delegate(Entry a, Entry b) { return a.Seq.CompareTo(b.Seq); });
        }

        private static bool IsFinite(float v)
        {
            return !float.IsNaN(v) && !float.IsInfinity(v);
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly Dictionary<string, Entry> _byId =
            new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly Dictionary<string, double> _counts =
            new Dictionary<string, double>(StringComparer.Ordinal);
        private readonly List<string> _unknownLines = new List<string>();
        private int _nextSeq = 1;
    }
}
