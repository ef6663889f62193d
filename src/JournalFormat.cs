using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PeldeBex.Munin
{
    /// <summary>
    /// The journal's text form and the rules that keep a half-written or the other build's file from
    /// taking anyone's writing with it. Pure: no Unity, no filesystem.
    /// </summary>
    internal static class JournalFormat
    {
        public const int Version = 1;
        public const string HeaderWord = "munin";

        /// <summary>One file per character in each world.</summary>
        public const string Extension = ".saga";

        /// <summary>
        /// Where a file that cannot be read for good is set aside. A journal that matters to a character
        /// should not become one that quietly starts again.
        /// </summary>
        public const string BadExtension = ".bad";

        public const string Comment =
            "# Munin's journal for one character in one world. One fact per line: entry seq kind key day x z biome. A dash means none.";

        private const string Dash = "-";

        public static string Serialize(JournalStore store)
        {
            StringBuilder sb = new StringBuilder();
            // TryParse skips '#' lines, so this comment is written fresh on every save and never
            // piles up among the unknown lines.
            sb.Append(Comment).Append('\n');
            sb.Append(HeaderWord).Append('\t').Append(Version.ToString(CultureInfo.InvariantCulture)).Append('\n');

            List<string> counts = new List<string>();
            foreach (KeyValuePair<string, double> pair in store.Counts)
            {
                counts.Add(pair.Key);
            }
            // Sorted ordinally so one store always gives the same text. "R" writes a double that
            // parses back to the same value.
            counts.Sort(StringComparer.Ordinal);
            foreach (string name in counts)
            {
                sb.Append("count")
                  .Append('\t').Append(Escape(name))
                  .Append('\t').Append(store.GetCount(name).ToString("R", CultureInfo.InvariantCulture))
                  .Append('\n');
            }

            foreach (Entry e in store.Entries)
            {
                // Coordinates keep at most two decimals: 3.14159 is written as 3.14 and 100.5 as
                // 100.5. An empty key is written as an empty field, an empty biome as a dash.
                sb.Append("entry")
                  .Append('\t').Append(e.Seq.ToString(CultureInfo.InvariantCulture))
                  .Append('\t').Append(Escape(e.Kind))
                  .Append('\t').Append(Escape(e.Key))
                  .Append('\t').Append(e.HasDay
                        ? e.Day.ToString(CultureInfo.InvariantCulture)
                        : Dash)
                  .Append('\t').Append(e.HasPlace
                        ? e.X.ToString("0.##", CultureInfo.InvariantCulture)
                        : Dash)
                  .Append('\t').Append(e.HasPlace
                        ? e.Z.ToString("0.##", CultureInfo.InvariantCulture)
                        : Dash)
                  .Append('\t').Append(string.IsNullOrEmpty(e.Biome) ? Dash : Escape(e.Biome))
                  .Append('\n');
            }

            // Unknown lines are written after all entries, wherever they stood in the file that
            // was read.
            foreach (string line in store.UnknownLines)
            {
                sb.Append(line).Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parse a journal. Returns false with a reason when it is not one or no longer is one. A line this
        /// build does not know is kept whole so saving the journal does not throw another build's writing
        /// away; a known line it cannot read sinks the file, because a journal that has to be trusted
        /// wholesale is worthless half-loaded.
        /// </summary>
        public static bool TryParse(string text, out JournalStore store, out string problem)
        {
            store = new JournalStore();
            problem = null;
            if (text == null)
            {
                problem = "the file could not be read";
                return false;
            }
            if (text.IndexOf('\0') >= 0)
            {
                problem = "the file holds binary data";
                return false;
            }

            bool sawHeader = false;
            int lineNo = 0;
            try
            {
                // Lines are split on \n and a trailing \r is trimmed, so CRLF files read the same
                // way. lineNo counts blank and comment lines too, so a message points at the line
                // a text editor shows.
                string[] lines = text.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    lineNo++;
                    string line = lines[i].TrimEnd('\r');
                    if (line.Trim().Length == 0 || line[0] == '#')
                    {
                        continue;
                    }

                    string[] parts = line.Split('\t');
                    // The first line that is neither blank nor a comment must be the header with
                    // exactly this version. Anything else before it sinks the file.
                    if (!sawHeader)
                    {
                        if (parts.Length < 2 || parts[0] != HeaderWord)
                        {
                            problem = "line " + lineNo.ToString(CultureInfo.InvariantCulture)
                                + " is not the munin header";
                            store = new JournalStore();
                            return false;
                        }
                        int version;
                        if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out version) || version != Version)
                        {
                            problem = "the format version is " + parts[1] + ", this Munin reads " + Version.ToString(CultureInfo.InvariantCulture);
                            store = new JournalStore();
                            return false;
                        }
                        sawHeader = true;
                        continue;
                    }

                    switch (parts[0])
                    {
                        case "count":
                        {
                            double value;
                            // A count has exactly three fields. A repeated count name is not an
                            // error: the later line wins.
                            if (parts.Length != 3 || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value) || double.IsNaN(value) || double.IsInfinity(value))
                            {
                                throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " is not a count");
                            }
                            store.SetCount(Unescape(parts[1]), value);
                            break;
                        }
                        case "entry":
                            store.AddLoaded(ParseEntry(parts, lineNo));
                            break;
                        // Any other first word is kept whole, as read minus a trailing \r.
                        default:
                            store.AddUnknownLine(line);
                            break;
                    }
                }
            }
            catch (FormatException ex)
            {
                // Every failure hands back an empty store, so a caller never sees a half-loaded
                // journal.
                problem = ex.Message;
                store = new JournalStore();
                return false;
            }

            if (!sawHeader)
            {
                problem = "the file has no munin header";
                store = new JournalStore();
                return false;
            }
            // Entries come out in seq order however the file listed them.
            store.SortBySeq();
            return true;
        }

        private static Entry ParseEntry(string[] parts, int lineNo)
        {
            if (parts.Length != 8)
            {
                throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " has " + parts.Length.ToString(CultureInfo.InvariantCulture) + " fields, an entry has 8");
            }
            Entry e = new Entry();
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out e.Seq) || e.Seq < 1)
            {
                throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " has no order number");
            }
            e.Kind = Unescape(parts[2]);
            if (e.Kind.Length == 0)
            {
                throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " has no kind");
            }
            e.Key = Unescape(parts[3]);
            // A dash is the only way to write no day; a number must be 0 or more.
            if (parts[4] == Dash)
            {
                e.Day = -1;
            }
            else if (!int.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out e.Day) || e.Day < 0)
            {
                throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " has a bad day");
            }
            // Two dashes mean no place. One dash beside a number fails the float parse and sinks
            // the file.
            if (parts[5] == Dash && parts[6] == Dash)
            {
                e.HasPlace = false;
            }
            else
            {
                if (!float.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out e.X)
                    || !float.TryParse(parts[6], NumberStyles.Float, CultureInfo.InvariantCulture, out e.Z)
                    || float.IsNaN(e.X) || float.IsInfinity(e.X) || float.IsNaN(e.Z) || float.IsInfinity(e.Z))
                {
                    throw new FormatException("line " + lineNo.ToString(CultureInfo.InvariantCulture) + " has a bad place");
                }
                e.HasPlace = true;
            }
            // Only a bare dash means no biome; "\-" unescapes to a biome named "-".
            e.Biome = parts[7] == Dash ? "" : Unescape(parts[7]);
            return e;
        }

        /// <summary>
        /// The order a journal is read in: first the entries that never had a day, then the dated ones and
        /// the first entry, each group in the order they were written.
        /// </summary>
        public static List<Entry> ReadingOrder(IEnumerable<Entry> entries)
        {
            // The "began" entry goes with the dated ones even without a day, so it follows every
            // undated entry. Both groups sort by seq, and the input is not reordered.
            List<Entry> dated = new List<Entry>();
            List<Entry> undated = new List<Entry>();
            foreach (Entry e in entries)
            {
                (e.HasDay || e.Kind == "began" ? dated : undated).Add(e);
            }
            undated.Sort(delegate(Entry a, Entry b) { return a.Seq.CompareTo(b.Seq); });
            dated.Sort(delegate(Entry a, Entry b) { return a.Seq.CompareTo(b.Seq); });
            undated.AddRange(dated);
            return undated;
        }

        /// <summary>
        /// The file name for one world and one character. Character and world are both part of the name, so
        /// two characters in one world and one character in two worlds each keep a journal of their own.
        /// The name and the world's uid keep a world recreated under the same name from inheriting the old
        /// one's.
        /// </summary>
        public static string FileName(string world, long worldUid, string character, long playerId)
        {
            // World "My World", uid 42, character "Ása", id 7 gives "My_World-42-_sa-7.saga". Safe
            // turns any '-' in a name into '_', so the dashes here only separate the parts.
            return Safe(world, "world") + "-" + worldUid.ToString(CultureInfo.InvariantCulture) + "-" +
                Safe(character, "character") + "-" + playerId.ToString(CultureInfo.InvariantCulture) + Extension;
        }

        /// <summary>Where an unreadable journal goes: the first ".bad" name not taken yet, numbered from 2
        /// after the plain one.</summary>
        public static string BadName(string path, Func<string, bool> exists)
        {
            string candidate = path + BadExtension;
            // Tries .bad, then .bad2, .bad3 and so on. After .bad999 the search stops and that
            // name is returned whether or not it exists.
            for (int n = 2; exists(candidate) && n < 1000; n++)
            {
                candidate = path + BadExtension + n.ToString(CultureInfo.InvariantCulture);
            }
            return candidate;
        }

        /// <summary>
        /// A name part for a file: ASCII letters, digits and underscores, anything else an underscore,
        /// at most 40 characters. An empty name uses the fallback.
        /// </summary>
        private static string Safe(string text, string fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = fallback;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // The c < 128 test is needed because char.IsLetterOrDigit also accepts letters
                // outside ASCII, such as 'Á'.
                sb.Append(c < 128 && (char.IsLetterOrDigit(c) || c == '_') ? c : '_');
                if (sb.Length >= 40)
                {
                    break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A string a text file can carry on one line: tabs, new lines and backslashes become two
        /// characters. A dash alone is the word for empty, so that is escaped too.
        /// </summary>
        public static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        // Only a lone dash is escaped: "-" becomes "\-", while "a-b" is written as
                        // it is.
                        if (c == '-' && text.Length == 1)
                        {
                            sb.Append("\\-");
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        public static string Unescape(string text)
        {
            // Text with no backslash comes back unchanged; null comes back empty.
            if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0)
            {
                return text ?? "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A backslash at the very end is kept as it is. Any escaped character other than
                // n, r and t stands for itself, which covers "\\" and "\-".
                if (c != '\\' || i + 1 >= text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char next = text[++i];
                switch (next)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    default: sb.Append(next); break;
                }
            }
            return sb.ToString();
        }
    }
}
