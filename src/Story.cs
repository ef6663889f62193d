using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PeldeBex.Munin
{
    /// <summary>
    /// A heading carries no Entry. A worded line carries the entry it came from.
    /// </summary>
    internal struct SagaLine
    {
        public bool IsHeading;
        public string Text;
        public Entry Entry;
        public override string ToString() { return Text; }
    }

    // Journal entries into prose.
    //
    // Wording is chosen by hashing the whole entry, so a specific line always reads the same way —
    // across panel repaints and after a restart — while a journal full of the same thing
    // (a pile of stones) does not read as a copy of itself. Bodies template with {thing} {nth} {n}
    // and get an opening; sentences are whole and take only {n} and {nth}.
    internal static class Saga
    {
        // Bodies use {thing}/{nth}/{n} and are preceded by an opening chosen by day and, for
        // all but biomes, by where; sentences are finished as written.
        private static readonly Dictionary<string, string[]> Bodies = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["biome"] = new[] {
                "the first steps were taken into the {thing}.",
                "the {thing} was entered for the first time.",
                "the edge of the {thing} was crossed, and the land grew strange." },
            ["ore"] = new[] {
                "the first {thing} was pulled from the rock.",
                "{thing} was found for the first time, heavy in the hand.",
                "the first {thing} was carried home." },
            ["metal"] = new[] {
                "the first {thing} was won from the fire.",
                "{thing} was held for the first time, bright from the smelter.",
                "the first bar of {thing} was taken up." },
            ["trophy"] = new[] {
                "the {thing} was lifted from the ground.",
                "the {thing} was claimed.",
                "the {thing} was carried off as proof." },
            ["station"] = new[] {
                "the first {thing} was raised.",
                "the first {thing} was built, and work began at it.",
                "hands built the first {thing}." },
            ["boss"] = new[] {
                "{thing} fell.",
                "{thing} was struck down.",
                "{thing} was slain, and the land breathed easier." },
            ["miniboss"] = new[] {
                "{thing} was defeated for the first time.",
                "{thing} fell for the first time.",
                "the first {thing} was brought down." },
            ["death"] = new[] {
                "death came for the {nth} time.",
                "the {nth} death was met, and the Valkyries came.",
                "for the {nth} time, the body fell and rose again." },
            ["sleep"] = new[] {
                "the first night was slept through.",
                "sleep came in a bed for the first time, and morning followed.",
                "the first night passed in sleep." },
            ["ship"] = new[] {
                "the first ship was launched.",
                "hands took the helm of a ship for the first time.",
                "the helm was first taken, and the water carried them." },
            ["portal"] = new[] {
                "the first portal was walked through.",
                "a portal carried them for the first time.",
                "the first step was taken through a portal." },
            ["hall"] = new[] {
                "the hall was raised.",
                "the hall was raised, a hundred pieces strong.",
                "the hall was raised, and it stood." },
            ["walked"] = new[] {
                "{n} km had been walked.",
                "the road behind them was {n} km long.",
                "the feet had carried them {n} km." },
            ["sailed"] = new[] {
                "{n} km had been sailed.",
                "the sea had been crossed for {n} km.",
                "the keel had cut {n} km of water."
            }
        };

        /// <summary>
        /// Line looks here before Bodies, so a kind in both tables is worded as a sentence.
        /// Sentences get no opening and no Capitalize, so they are written already capitalised.
        /// </summary>
        private static readonly Dictionary<string, string[]> Sentences = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["began"] = new[] {
                "Munin began to remember on day {n}.",
                "Munin began to remember on day {n}, and has watched ever since.",
                "Here the saga starts: Munin began to remember on day {n}." },
            ["day"] = new[] {
                "The {nth} day dawned, and still the saga went on.",
                "{n} days had passed in this world.",
                "Day {n} came, and the raven kept count."
            }
        };

        /// <summary>
        /// This is indexed by the opening style, which runs 0 to 2, so it needs exactly three.
        /// </summary>
        private static readonly string[] KnownOpenings =
        {
            "Before Munin began to remember, ",
            "Long before the raven watched, ",
            "In the days before this saga, "
        };

        /// <summary>
        /// It filters the entries a sign may show, so the sign's count is of lines that will
        /// appear.
        /// </summary>
        public static bool CanWord(string kind)
        {
            return kind != null && (Bodies.ContainsKey(kind) || Sentences.ContainsKey(kind));
        }

        public static int WordingCount(string kind)
        {
            if (kind == null) return 0;
            string[] body, sentence;
            if (Bodies.TryGetValue(kind, out body)) return body.Length;
            if (Sentences.TryGetValue(kind, out sentence)) return sentence.Length;
            return 0;
        }

        // FNV-1a over the entry's own fields. Pure
        // function of the entry, so the same line keeps its wording.
        public static uint Pick(Entry e)
        {
            uint h = 2166136261u;
            // The "|" separators keep ("ab", "c") and ("a", "bc") from hashing alike.
            h = Mix(h, e.Kind); h = Mix(h, "|");
            h = Mix(h, e.Key); h = Mix(h, "|" + e.Day.ToString(CultureInfo.InvariantCulture));
            // The position is rounded to whole units, so float noise in a stored position does not
            // change the wording.
            if (e.HasPlace)
                h = Mix(h, "|" + Math.Round(e.X).ToString(CultureInfo.InvariantCulture) + ","
                           + Math.Round(e.Z).ToString(CultureInfo.InvariantCulture));
            return h;
        }

        private static uint Mix(uint h, string text)
        {
            if (text == null) return h;
            // This relies on uint multiplication wrapping, which it does in C#'s default unchecked
            // context.
            foreach (char c in text) { h ^= c; h *= 16777619u; }
            return h;
        }

        // The entry as one line, with the first letter upper-cased. Unknown kinds give null:
        // Munin never writes anything the kind table does not know.
        public static string Line(Entry e, ISagaNames names)
        {
            if (e == null) return null;
            uint pick = Pick(e);
            string n = NumberOf(e);
            string nth = Ordinal(e);

            string[] sentences;
            if (Sentences.TryGetValue(e.Kind, out sentences))
                return Fill(sentences[pick % (uint)sentences.Length], "", n, nth);

            string[] bodies;
            if (!Bodies.TryGetValue(e.Kind, out bodies)) return null;

            string body = bodies[pick % (uint)bodies.Length];
            string thing = ThingOf(e, names);
            // Capitalize touches only the first character, which belongs to the opening.
            return Capitalize(Opening(e, names, pick) + Fill(body, thing, n, nth));
        }

        private static string ThingOf(Entry e, ISagaNames names)
        {
            string thing = null;
            try
            {
                thing = e.Kind == "biome" ? (names != null ? names.BiomeName(e.Key) : null)
                                          : (names != null ? names.Thing(e) : null);
            }
            catch (Exception) { thing = null; }
            // A failed or empty name lookup still yields a line, using the readable key.
            return string.IsNullOrEmpty(thing) ? Readable(e.Key) : thing;
        }

        // Days have openings — and the same entry always carries the same opening, because the
        // pick is the entry's. An entry with no known day gets an opening that cannot be wrong.
        private static string Opening(Entry e, ISagaNames names, uint pick)
        {
            // Dividing by 7 first keeps the opening style from following the wording index, which
            // also chooses among three.
            int style = (int)((pick / 7u) % 3u);
            if (!e.HasDay) return KnownOpenings[style];

            // A biome entry already names its biome as the thing, so it gets no "in the ..." as
            // well.
            string where = e.Kind == "biome" ? null : Where(e.Biome, names);
            string day = OrdinalNumber(e.Day);
            if (string.IsNullOrEmpty(where))
            {
                switch (style)
                {
                    case 0: return "On the " + day + " day, ";
                    case 1: return "When the " + day + " day came, ";
                    // Style 2 writes the plain number: "On day 12, " rather than "On the 12th day,
                    // ".
                    default: return "On day " + e.Day.ToString(CultureInfo.InvariantCulture) + ", ";
                }
            }
            switch (style)
            {
                case 0: return "On the " + day + " day, " + where + ", ";
                // Where starts in lower case ("in the Meadows"), so it is capitalised when it
                // leads.
                case 1: return Capitalize(where) + ", on the " + day + " day, ";
                default: return "On day " + e.Day.ToString(CultureInfo.InvariantCulture) + ", " + where + ", ";
            }
        }

        // "in the Meadows", "on the Plains" — biome names from the game's own table; an
        // absent biome gets no place, an unnamed one its readable key.
        public static string Where(string biome, ISagaNames names)
        {
            // "None" is treated as no biome, the same as empty.
            if (string.IsNullOrEmpty(biome) || biome == "None") return "";
            string name = null;
            try { name = names != null ? names.BiomeName(biome) : null; }
            catch (Exception) { name = null; }
            if (string.IsNullOrEmpty(name)) name = Readable(biome);
            // The preposition is chosen by the biome key, not by the localised name.
            string preposition = biome == "Plains" || biome == "Ocean" || biome == "Mountain" ? "on" : "in";
            return preposition + " the " + name;
        }

        private static string NumberOf(Entry e)
        {
            // For "began" the number is the day, or "0" when the day is unknown. For every other
            // kind it is the key itself, e.g. "5" for five km walked.
            if (e.Kind == "began") return e.HasDay ? e.Day.ToString(CultureInfo.InvariantCulture) : "0";
            return e.Key;
        }

        private static string Ordinal(Entry e)
        {
            int value;
            // A non-numeric key fills {nth} as it stands.
            if (!int.TryParse(e.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return e.Key;
            // 1 reads as the word "first"; 2 gives "2nd" and 10 gives "10th".
            return value == 1 ? "first" : OrdinalNumber(value);
        }

        // "1st", "11th" to "13th", "23rd" ...
        public static string OrdinalNumber(int n)
        {
            string digits = n.ToString(CultureInfo.InvariantCulture);
            // 11, 12 and 13 in any hundred take "th": 112 gives "112th", while 123 gives "123rd".
            int teen = Math.Abs(n) % 100;
            if (teen >= 11 && teen <= 13) return digits + "th";
            switch (Math.Abs(n) % 10)
            {
                case 1: return digits + "st";
                case 2: return digits + "nd";
                case 3: return digits + "rd";
                default: return digits + "th";
            }
        }

        private static string Fill(string template, string thing, string n, string nth)
        {
            // The name goes in first, so a name containing "{n}" or "{nth}" would be filled as
            // well. Null values become empty.
            return template.Replace("{thing}", thing ?? "").Replace("{nth}", nth ?? "").Replace("{n}", n ?? "");
        }

        public static string Capitalize(string text)
        {
            // Only a lower-case first letter changes. A leading digit, space or capital is left
            // alone.
            if (string.IsNullOrEmpty(text) || !char.IsLower(text[0])) return text;
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        // "...CopperOre" reads better as "Copper Ore".
        public static string Readable(string key)
        {
            if (string.IsNullOrEmpty(key)) return "";
            string s = key;
            int underscore = s.LastIndexOf('_');
            // For a $ token only the part after the last underscore is kept: "$a_b_CopperOre"
            // becomes "CopperOre", then "Copper Ore".
            if (s.StartsWith("$", StringComparison.Ordinal) && underscore >= 0) s = s.Substring(underscore + 1);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A space goes in only where a lower-case letter meets an upper-case one. Runs of
                // capitals stay together, and underscores become spaces.
                if (i > 0 && char.IsUpper(c) && char.IsLower(s[i - 1])) sb.Append(' ');
                sb.Append(c == '_' ? ' ' : c);
            }
            return sb.ToString().Trim();
        }

        // Thirty days, named so nothing else grows its own copy of the number.
        public const int SeasonDays = 30;

        public static int SeasonOf(int day)
        {
            // Days 1 to 30 are season 0 and days 31 to 60 are season 1. Day 0 or below also falls
            // in season 0.
            return day <= 0 ? 0 : (day - 1) / SeasonDays;
        }

        public static string SeasonHeading(int season)
        {
            // Season 1 gives "Season 2, days 31 to 60".
            int first = season * SeasonDays + 1, last = first + SeasonDays - 1;
            return "Season " + (season + 1).ToString(CultureInfo.InvariantCulture)
                   + ", days " + first.ToString(CultureInfo.InvariantCulture)
                   + " to " + last.ToString(CultureInfo.InvariantCulture);
        }

        // The whole journal for the window, in reading order: a heading where a season starts,
        // one line per entry, entries that cannot be worded skipped.
        public static List<SagaLine> Read(IEnumerable<Entry> entries, ISagaNames names)
        {
            var lines = new List<SagaLine>();
            int season = -1;
            bool knownHeading = false;
            foreach (var e in JournalFormat.ReadingOrder(entries))
            {
                string text = Line(e, names);
                // This is checked first, so a heading is never added for an entry that shows
                // nothing.
                if (text == null) continue;

                // Dateless entries share one heading, added once. "began" stays with the seasons
                // even without a day, counted as season 0.
                if (!e.HasDay && e.Kind != "began")
                {
                    if (!knownHeading)
                    {
                        lines.Add(new SagaLine { IsHeading = true, Text = KnownHeading });
                        knownHeading = true;
                    }
                }
                else
                {
                    int current = SeasonOf(e.HasDay ? e.Day : 0);
                    // The comparison is with the last dated entry, so dateless entries in between
                    // do not cause a repeat heading.
                    if (current != season)
                    {
                        lines.Add(new SagaLine { IsHeading = true, Text = SeasonHeading(current) });
                        season = current;
                    }
                }
                lines.Add(new SagaLine { Text = text, Entry = e });
            }
            return lines;
        }

        public const string KnownHeading = "Before Munin remembered";

        // What a saga sign reads: the most recent entries that can be worded, one to a line,
        // no numbering; nothing recorded yet says so.
        public const string EmptyText = "Munin remembers nothing yet.";

        public static string SignText(JournalStore store, ISagaNames names, int count = 3)
        {
            if (store == null) return EmptyText;
            // Only entries that can be worded are taken, so the count is of lines that actually
            // appear.
            var last = store.Last(count, e => CanWord(e.Kind));
            if (last.Count == 0) return EmptyText;
            var sb = new StringBuilder();
            foreach (var e in last) { if (sb.Length > 0) sb.Append('\n'); sb.Append(Line(e, names)); }
            return sb.ToString();
        }

        // The journal, start to end, as one page of plain text — headings as their own lines,
        // set off by a blank line. The title is the caller's.
        public static string PlainText(string title, List<SagaLine> lines)
        {
            var sb = new StringBuilder();
            sb.Append(title).Append('\n');
            foreach (var line in lines)
            {
                // Each heading is preceded by a blank line.
                if (line.IsHeading) sb.Append('\n').Append(line.Text).Append('\n');
                else sb.Append(line.Text).Append('\n');
            }
            return sb.ToString();
        }
    }
}
