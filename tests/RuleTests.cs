/*
 * Tests each rule the journal rests on, one part at a time. JournalFormat reads and writes the
 * text file, refuses damaged files and names their set-aside copies. JournalStore keeps entries
 * keyed by kind and key, in order of their numbers. Saga turns entries into worded lines, headings
 * and sign text, Milestones and Chronicle decide which counts and firsts become entries, and
 * Classify and SagaTag sort game names and sign text. Most tests build their own objects with no
 * game. GameNames and the debug-logging test start a session with Host.Fresh, and the patch-group
 * test patches a private target and removes its patches afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using PeldeBex.Core;
using Xunit;

namespace PeldeBex.Munin.Tests
{
    // The rules the jobs rest on, part by part.
    public class JournalFormatTests
    {
        [Fact]
        public void RoundTripKeepsEntriesCountsEscapesAndUnknownLines()
        {
            var store = new JournalStore();
            store.SetCount("walked", 1234.5);
            // The arguments are kind, key, day, whether a place is set, x, z and biome. A day of
            // -1 and no place are both written as "-".
            store.Add("biome", "Swamp", -1, false, 0f, 0f, null);
            // Tab, backslash and newline in a key are escaped as \t, \\ and \n. A place keeps two
            // decimals, so 3.14159 is written as 3.14. A biome that is literally "-" is written as
            // \- so it is not read as missing.
            store.Add("ore", "a\tb\\c\nd", 3, true, 3.14159f, -100.5f, "-");
            // A line the format does not know is appended after parsing and must come back
            // unchanged at the end of the re-serialized text.
            Assert.True(JournalFormat.TryParse(JournalFormat.Serialize(store) + "future\tline\n", out var read, out _));
            string text = JournalFormat.Serialize(read);
            Assert.Contains("entry\t1\tbiome\tSwamp\t-\t-\t-\t-\n", text);
            Assert.Contains("entry\t2\tore\ta\\tb\\\\c\\nd\t3\t3.14\t-100.5\t\\-\n", text);
            Assert.EndsWith("future\tline\n", text);
            var ore = read.Find("ore", "a\tb\\c\nd");
            Assert.Equal("-", ore.Biome);
            Assert.Equal(1234.5, read.GetCount("walked"));
            // A lone backslash with nothing after it is returned as it stands.
            Assert.Equal("\\", JournalFormat.Unescape("\\"));
        }

        /// <summary>
        /// Each case is a damaged text and a fragment of the expected reason. A NUL byte marks the
        /// file as binary, -2 is a bad day while "-" means no day, and a place with only one
        /// coordinate is a bad place.
        /// </summary>
        [Theory]
        [InlineData("munin\t1\nentry\t1\tbegan\t\t1\t-\t-\t-\0", "binary")]
        [InlineData("# only a comment\n", "no munin header")]
        [InlineData("entry\t1\tbegan\t\t1\t-\t-\t-\nmunin\t1", "line 1 is not the munin header")]
        [InlineData("munin\t2", "format version is 2")]
        [InlineData("munin\t1\ncount\tdeaths\tNaN", "line 2 is not a count")]
        [InlineData("munin\t1\nentry\t1\tbegan\t\t1\t-\t-", "has 7 fields")]
        [InlineData("munin\t1\nentry\t0\tbegan\t\t1\t-\t-\t-", "no order number")]
        [InlineData("munin\t1\nentry\t1\t\t\t1\t-\t-\t-", "no kind")]
        [InlineData("munin\t1\nentry\t1\tbegan\t\t-2\t-\t-\t-", "bad day")]
        [InlineData("munin\t1\nentry\t1\tore\tx\t1\t-\t5\t-", "bad place")]
        [InlineData("munin\t1\nentry\t1\tore\tx\t1\t-\t-\t-\nentry\t2\tore\tx\t1\t-\t-\t-", "listed twice")]
        public void DamagedFilesAreRefusedWithTheirReason(string text, string reason)
        {
            Assert.False(JournalFormat.TryParse(text, out var store, out string problem));
            Assert.Contains(reason, problem);
            // A refused file still gives a store, and that store is empty.
            Assert.Equal(0, store.Count);
        }

        [Fact]
        public void EntriesComeOutInSeqOrderAndNewOnesFollowTheLast()
        {
            // CRLF line ends are accepted. Entries come out ordered by number, not by file order,
            // and the next Add takes the highest number plus one, here 7 + 1 = 8.
            Assert.True(JournalFormat.TryParse("munin\t1\r\nentry\t7\tore\tb\t2\t-\t-\t-\r\nentry\t3\tore\ta\t1\t-\t-\t-\r\n",
                out var store, out _));
            Assert.Equal(new[] { 3, 7 }, store.Entries.Select((e) => e.Seq));
            Assert.Equal(8, store.Add("ore", "c", 3, false, 0f, 0f, "").Seq);
        }

        [Fact]
        public void BadNameTakesTheFirstFreeNumber()
        {
            var taken = new HashSet<string> { "j.saga.bad", "j.saga.bad2" };
            // The first free name is used: .bad and .bad2 are taken, so .bad3 is chosen. When
            // nothing is taken, plain .bad is used.
            Assert.Equal("j.saga.bad3", JournalFormat.BadName("j.saga", taken.Contains));
            Assert.Equal("j.saga.bad", JournalFormat.BadName("j.saga", (p) => false));
        }
    }

    public class JournalStoreTests
    {
        [Fact]
        public void AnEventIsWrittenOnceAndANullKeyIsEmpty()
        {
            var store = new JournalStore();
            // A null key counts as empty, so adding the same empty-keyed sleep again returns null.
            // An empty kind is refused outright. After Remove, the same kind and key can be added
            // again.
            Assert.NotNull(store.Add("sleep", null, 1, false, 0f, 0f, ""));
            Assert.Null(store.Add("sleep", "", 2, false, 0f, 0f, ""));
            Assert.Null(store.Add("", "x", 2, false, 0f, 0f, ""));
            Assert.True(store.Remove("sleep", ""));
            Assert.NotNull(store.Add("sleep", "", 3, false, 0f, 0f, ""));
        }

        [Fact]
        public void ANonFinitePlaceIsNoPlaceAndANegativeDayIsNoDay()
        {
            // A NaN coordinate clears the place and sets Z to 0 even though 4 was given. A
            // negative day means no day, and a null biome becomes empty.
            var e = new JournalStore().Add("ore", "x", -5, true, float.NaN, 4f, null);
            Assert.False(e.HasPlace || e.HasDay);
            Assert.Equal(0f, e.Z);
            Assert.Equal("", e.Biome);
        }

        [Fact]
        public void LastGivesTheNewestReadableEntriesInReadingOrder()
        {
            var store = new JournalStore();
            store.Add("began", "", 1, false, 0f, 0f, "");
            store.Add("ore", "a", 2, false, 0f, 0f, "");
            store.Add("odd", "b", 3, false, 0f, 0f, "");
            store.Add("metal", "c", -1, false, 0f, 0f, "");
            // Reading order puts entries without a day first, so the order is metal, began, ore,
            // odd. With odd filtered out, the newest two are began and ore. A null filter takes
            // every entry.
            var last = store.Last(2, (e) => e.Kind != "odd");
            Assert.Equal(new[] { "began", "ore" }, last.Select((e) => e.Kind));
            Assert.Equal(new[] { "metal", "began", "ore", "odd" }, store.Last(9, null).Select((e) => e.Kind));
        }
    }

    public class SagaTests
    {
        // Names every thing "Thing" and every biome "Land", so the tests see where names go.
        private sealed class FixedNames : ISagaNames
        {
            public string Thing(Entry entry) { return "Thing"; }
            public string BiomeName(string biome) { return "Land"; }
        }

        /// <summary>
        /// Builds an entry numbered 1. Tests that need distinct numbers set Seq afterwards.
        /// </summary>
        private static Entry E(string kind, string key, int day, string biome = "")
        {
            return new Entry { Seq = 1, Kind = kind, Key = key, Day = day, Biome = biome };
        }

        [Fact]
        public void EveryKindMuninWritesHasALine()
        {
            var names = new FixedNames();
            foreach (string kind in new[] { "biome", "ore", "metal", "trophy", "station", "boss", "miniboss", "death",
                "sleep", "ship", "portal", "hall", "walked", "sailed", "began", "day" })
            {
                Assert.True(Saga.CanWord(kind), kind);
                // Each kind has three wordings.
                Assert.Equal(3, Saga.WordingCount(kind));
                Assert.False(string.IsNullOrEmpty(Saga.Line(E(kind, "5", 4), names)), kind);
            }
            // A kind with no wording gives null.
            Assert.Null(Saga.Line(E("odd", "5", 4), names));
            // Without a name, the key is made readable.
            Assert.Contains("Copper Ore", Saga.Line(E("ore", "CopperOre", 4), null));
            Assert.Contains("day 12", Saga.Line(E("began", "", 12), names));
        }

        [Fact]
        public void OpeningsFollowTheDayAndThePlace()
        {
            var names = new FixedNames();
            // Twelve keys are tried so that every wording a key can pick is checked: without a
            // day, one of three "before" openings; with a day, the biome name and the day number.
            for (int key = 0; key < 12; key++)
            {
                string known = Saga.Line(E("ore", key.ToString(), -1, "Plains"), names);
                Assert.True(known.StartsWith("Before Munin") || known.StartsWith("Long before") || known.StartsWith("In the days before"), known);
                string placed = Saga.Line(E("ore", key.ToString(), 3, "Plains"), names);
                Assert.Contains("on the Land", placed, StringComparison.OrdinalIgnoreCase);
                Assert.Contains("3", placed);
                // A biome's line names it once, with no place beside.
                Assert.DoesNotContain("on the Land", Saga.Line(E("biome", key.ToString(), 3, "Plains"), names), StringComparison.OrdinalIgnoreCase);
            }
            // A known biome is placed with "in the" and its name, and None gives an empty string.
            Assert.Equal("in the Land", Saga.Where("Swamp", names));
            Assert.Equal("", Saga.Where("None", names));
        }

        [Fact]
        public void ReadPutsSeasonHeadingsAndOneKnownHeading()
        {
            var entries = new[]
            {
                E("ore", "a", -1), E("began", "", -1), E("metal", "b", 31), E("odd", "c", 70), E("trophy", "d", -1), E("boss", "e", 40)
            };
            for (int i = 0; i < entries.Length; i++) entries[i].Seq = i + 1;
            var lines = Saga.Read(entries, new FixedNames());
            // Ore a and trophy d have no day and fall under the single known heading. Began also
            // has no day, but it opens Season 1 (days 1 to 30). Metal on day 31 and boss on day 40
            // fall in Season 2. The odd kind gives no line.
            Assert.Equal(new[] { Saga.KnownHeading, null, null, "Season 1, days 1 to 30", null, "Season 2, days 31 to 60", null, null },
                lines.Select((l) => l.IsHeading ? l.Text : null));
            Assert.Equal(new[] { "a", "d", "", "b", "e" }, lines.Where((l) => !l.IsHeading).Select((l) => l.Entry.Key));

            string plain = Saga.PlainText("Title", lines);
            // Plain text puts the title and a blank line first, and a blank line before each
            // season heading.
            Assert.StartsWith("Title\n\n" + Saga.KnownHeading + "\n", plain);
            Assert.Contains("\n\nSeason 2, days 31 to 60\n", plain);
        }

        [Fact]
        public void SignTextShowsTheLastWordedLines()
        {
            var store = new JournalStore();
            // An empty store and a null store both give the empty text.
            Assert.Equal(Saga.EmptyText, Saga.SignText(store, null));
            Assert.Equal(Saga.EmptyText, Saga.SignText(null, null));
            store.Add("began", "", 1, false, 0f, 0f, "");
            store.Add("ore", "a", 2, false, 0f, 0f, "");
            store.Add("ship", "", 2, false, 0f, 0f, "");
            store.Add("odd", "x", 3, false, 0f, 0f, "");
            // The count asks for the last two worded lines: ore and ship. The odd entry is
            // skipped. The ship line contains the word ship even though every name here is
            // "Thing".
            string[] lines = Saga.SignText(store, new FixedNames(), 2).Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.Contains("Thing", lines[0]);
            Assert.Contains("ship", lines[1]);
        }

        [Fact]
        public void ReadableAndOrdinalNumbers()
        {
            // The $item_ prefix is dropped, camel case is split into words, and underscores become
            // spaces with the case kept as it was.
            Assert.Equal("Copper Ore", Saga.Readable("$item_CopperOre"));
            Assert.Equal("Black Forest", Saga.Readable("BlackForest"));
            Assert.Equal("iron scrap", Saga.Readable("iron_scrap"));
            // Numbers ending in 11, 12 and 13 take "th", so 112 gives 112th while 123 gives 123rd.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "112th", "123rd" },
                new[] { 1, 2, 3, 4, 11, 12, 13, 21, 112, 123 }.Select(Saga.OrdinalNumber));
        }
    }

    public class RuleTests
    {
        [Fact]
        public void MilestonesFallOnTheirRungs()
        {
            // DistancePassed returns the rungs 1, 2, 5 and 10, in thousands, that lie above the
            // old total and up to the new one. A NaN total or a backward step gives none.
            Assert.Equal(new long[] { 2, 5 }, Milestones.DistancePassed(1500, 6000));
            Assert.Equal(new long[] { 1, 2, 5, 10 }, Milestones.DistancePassed(0, 10000));
            Assert.Empty(Milestones.DistancePassed(double.NaN, 6000));
            Assert.Empty(Milestones.DistancePassed(0, double.NaN));
            Assert.Empty(Milestones.DistancePassed(6000, 1500));
            // Among -1 to 20, only 1, 10 and 20 are death milestones. Among -10 to 20, only 10 and
            // 20 are day milestones.
            Assert.Equal(new[] { 1, 10, 20 }, Enumerable.Range(-1, 22).Where(Milestones.IsDeathMilestone));
            Assert.Equal(new[] { 10, 20 }, Enumerable.Range(-10, 31).Where(Milestones.IsDayMilestone));
            Assert.False(Milestones.IsHall(99));
            Assert.True(Milestones.IsHall(100));
        }

        [Fact]
        public void ChronicleWritesEachEventOnceAndCountsEveryDeath()
        {
            var store = new JournalStore();
            var known = new[] { new Known("biome", "Swamp"), new Known("biome", "Swamp"), new Known("metal", "Tin") };
            // The duplicate Swamp is written once, so the three entries are Swamp, Tin and began.
            // Known things have no day, and began takes day 4. A second Begin adds nothing.
            Assert.Equal(3, Chronicle.Begin(store, 4, known));
            Assert.False(store.Find("biome", "Swamp").HasDay);
            Assert.Equal(4, store.Find("began", "").Day);
            Assert.Equal(0, Chronicle.Begin(store, 5, known));

            var at = new Moment { Day = 6, HasPlace = true, X = 1f, Z = 2f, Biome = "Plains" };
            // A first takes the moment's biome. Repeating the same first returns null.
            Assert.Equal("Plains", Chronicle.First(store, "ore", "TinOre", at).Biome);
            Assert.Null(Chronicle.First(store, "ore", "TinOre", at));

            Assert.Equal("1", Chronicle.Death(store, at).Key);
            // A second death writes no entry because 2 is not a milestone, but the death count
            // still rises to 2.
            Assert.Null(Chronicle.Death(store, at));
            Assert.Equal(2, store.GetCount(JournalStore.DeathsCount));
            Assert.Null(Chronicle.Morning(store, 9, at));
            Assert.Equal("10", Chronicle.Morning(store, 10, at).Key);

            // 2500 passes rungs 1 and 2. The next 100 only raises the count to 2600.
            Assert.Equal(new[] { "1", "2" }, Chronicle.Distance(store, "walked", "walked", 2500, at).Select((e) => e.Key));
            Assert.Empty(Chronicle.Distance(store, "walked", "walked", 100, at));
            Assert.Equal(2600, store.GetCount("walked"));
        }

        [Fact]
        public void ClassifyTellsWhatIsRemembered()
        {
            var bossTrophies = new HashSet<string> { "TrophyHornlord" };
            // A trophy counts only when the second argument is true and the name is in the
            // boss-trophy set. Scrap names count as ore. Wood and null give null.
            Assert.Equal("trophy", Classify.PickupKind("TrophyHornlord", true, bossTrophies));
            Assert.Null(Classify.PickupKind("TrophyBoar", true, bossTrophies));
            Assert.Equal(new[] { "ore", "ore", "ore" }, new[] { "CopperOre", "IronScrap", "BlackMetalScrap" }.Select((p) => Classify.PickupKind(p, false, bossTrophies)));
            Assert.Equal(new[] { "metal", "metal" }, new[] { "Bronze", "BlackMetal" }.Select((p) => Classify.PickupKind(p, false, bossTrophies)));
            Assert.Null(Classify.PickupKind("Wood", false, bossTrophies));
            Assert.Null(Classify.PickupKind(null, false, bossTrophies));

            // A kill is a boss when the number is nonzero, a miniboss when the flag is set, and
            // otherwise null.
            Assert.Equal("boss", Classify.KillKind(3, false));
            Assert.Equal("miniboss", Classify.KillKind(0, true));
            Assert.Null(Classify.KillKind(0, false));

            var known = new HashSet<string> { "$biome_swamp", "Meadows" };
            // A biome is known when the set holds either its token or its name. Meadows matches by
            // name only, and a null name with an unknown token is not known.
            Assert.True(Classify.KnowsBiome(known, "$biome_swamp", "Swamp"));
            Assert.True(Classify.KnowsBiome(known, "$biome_meadows", "Meadows"));
            Assert.False(Classify.KnowsBiome(known, "$biome_plains", null));
        }

        [Fact]
        public void SagaTagIsTheTagAloneInAnyCase()
        {
            // Surrounding whitespace and case are ignored, but any other text or a cut-off tag is
            // not the tag.
            Assert.True(SagaTag.IsTag(" [SAGA] \n"));
            Assert.True(SagaTag.IsTag("[saga]"));
            Assert.False(SagaTag.IsTag("[saga] x"));
            Assert.False(SagaTag.IsTag("[sag"));
            Assert.False(SagaTag.IsTag(null));
        }

        [Fact]
        public void GameNamesAreLowerCasedInEnglishAndAskedAgainWhenTheLanguageChanges()
        {
            Host.Fresh();
            var names = new GameNames();
            // In English, ordinary names are lower-cased while names like Hornlord, Bonewarden and
            // Black Forest keep their capitals. A name the game cannot resolve gives null.
            Assert.Equal("copper ore", names.Thing(new Entry { Kind = "ore", Key = "CopperOre" }));
            Assert.Equal("Hornlord trophy", names.Thing(new Entry { Kind = "trophy", Key = "TrophyHornlord" }));
            Assert.Equal("workbench", names.Thing(new Entry { Kind = "station", Key = "$piece_workbench" }));
            Assert.Equal("Bonewarden", names.Thing(new Entry { Kind = "miniboss", Key = "$enemy_bonewarden" }));
            Assert.Null(names.Thing(new Entry { Kind = "boss", Key = "$enemy_unknown" }));
            Assert.Equal("Black Forest", names.BiomeName("BlackForest"));
            Assert.Null(names.BiomeName("Moon"));
            try
            {
                // After the language changes, the same GameNames instance must return the new word
                // rather than an old result.
                Localization.instance.m_language = "Norsk";
                Localization.instance.m_words["item_copperore"] = "Kobbermalm";
                Assert.Equal("Kobbermalm", names.Thing(new Entry { Kind = "ore", Key = "CopperOre" }));
            }
            finally
            {
                // The language and the word are put back so later tests read English names.
                Localization.instance.m_language = "English";
                Localization.instance.m_words["item_copperore"] = "Copper ore";
            }
        }

        private static class Target
        {
            /// <summary>
            /// NoInlining keeps calls going through the method, so Harmony's patch of it takes
            /// effect.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static int Answer() { return 1; }
        }

        [HarmonyPatch(typeof(Target), "Answer")]
        private static class Good
        {
            private static void Postfix(ref int __result) { __result = 2; }
        }

        /// <summary>
        /// This patch targets a method Target does not have, so applying any group that holds it
        /// fails.
        /// </summary>
        [HarmonyPatch(typeof(Target), "Missing")]
        private static class Bad
        {
            private static void Postfix() { }
        }

        [Fact]
        public void APatchGroupThatFailsTakesBackWhatDidTake()
        {
            var mod = new ModInfo("test.group", "Test", "1");
            // Good is applied first in the failing group. The call still returning 1 shows that
            // its patch was removed when Bad failed.
            Assert.False(PatchGroup.Apply(mod, "a failing group", new[] { typeof(Good), typeof(Bad) }).Applied);
            Assert.Equal(1, Target.Answer());
            Assert.True(PatchGroup.Apply(mod, "a group", new[] { typeof(Good) }).Applied);
            Assert.Equal(2, Target.Answer());
            // All patches under this id are removed so Target answers 1 again afterwards.
            new Harmony("test.group").UnpatchAll("test.group");
        }

        [Fact]
        public void DebugLinesFollowTheSettingWithoutARestart()
        {
            Host.Fresh();
            // Log output goes to the console here, so it is captured by redirecting Console.Out
            // and restored in finally.
            var output = new System.IO.StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                Plugin.Cfg.DebugLogging.Value = true;
                JournalWindow.SetOpen(true);
                Plugin.Cfg.DebugLogging.Value = false;
                JournalWindow.SetOpen(false);
            }
            finally { System.Console.SetOut(console); }
            // Only the line logged while the setting was on appears. Turning it off takes effect
            // at the next log call, with no restart.
            Assert.Contains("[Debug  :PeldeBex Munin] Journal opened.", output.ToString());
            Assert.DoesNotContain("Journal closed.", output.ToString());
        }
    }
}
