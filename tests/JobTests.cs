/*
 * Each test drives the loaded plug-in end to end. Host.Fresh starts a new session and returns its
 * player, then the test acts through patched game methods such as pickups, kills, sleep,
 * teleports, key presses and GUI clicks. Results are checked through MuninControl, the journal
 * file on disk, the message HUD, played sounds, drawn GUI text and sign widgets. Host.Frame
 * advances one frame so work that waits for a frame can run. Plugin.Cfg, Paths.ConfigPath,
 * Application.isBatchMode and the Announce setting are static and shared, so tests that change
 * them put them back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace PeldeBex.Munin.Tests
{
    // One test a job, through the plug-in as it is loaded and the stand-in game's patched methods.
    public class JobTests
    {
        [Fact]
        public void PluginAppliesItsGroupsAndStaysOffWhenDisabledOrHeadless()
        {
            // The first plug-in must have applied all four of its patch groups before the test
            // builds the two extra instances.
            Host.Fresh();
            Assert.True(Plugin.Journal.Applied && Plugin.Firsts.Applied && Plugin.Window.Applied && Plugin.Signs.Applied);
            var journal = Plugin.Journal;
            var cfg = Plugin.Cfg;
            string off = Path.Combine(Host.Dir, "off");
            Directory.CreateDirectory(off);
            // The config written here sets Enabled to false and sits in a separate folder, so only
            // a plug-in created while ConfigPath points at that folder reads it.
            File.WriteAllText(Path.Combine(off, "com.garletor.peldebex.munin.cfg"), "[General]\nEnabled = false\n");
            // Plugin.Cfg is saved before and restored in the finally block, along with ConfigPath
            // and batch mode, so later tests see the first plug-in's settings and a normal,
            // non-headless run.
            try
            {
                // ConfigPath is switched only around the first AddComponent, because the component
                // reads its config as it is added; the headless instance then reads the normal
                // config and differs only by batch mode.
                Paths.ConfigPath = off;
                var disabled = new GameObject("disabled").AddComponent<Plugin>();
                Paths.ConfigPath = Host.Dir;
                Application.isBatchMode = true;
                var headless = new GameObject("headless").AddComponent<Plugin>();
                // One frame lets both new instances finish starting up before the check that the
                // journal group is unchanged.
                Host.Frame();
                // Neither started a patch group of its own.
                Assert.Same(journal, Plugin.Journal);
                UnityEngine.Object.Destroy(disabled.gameObject);
                UnityEngine.Object.Destroy(headless.gameObject);
            }
            finally
            {
                Application.isBatchMode = false;
                Paths.ConfigPath = Host.Dir;
                Plugin.Cfg = cfg;
            }
            // Destroying the two extra instances must not unload the journal held by the first
            // plug-in.
            Assert.True(MuninControl.IsLoaded);
        }

        [Fact]
        public void JournalIsWrittenOnSpawnReadBackAfterLeavingAndSetAsideWhenDamaged()
        {
            // The character's known biome and material lists are filled directly, so they exist
            // before any journal is started.
            var player = Host.Fresh();
            player.m_knownBiome.Add("$biome_swamp");
            player.m_knownMaterial.Add("$item_copper");
            string path = MuninControl.JournalPath;
            // The journal lives in a PeldeBex.Munin folder under the config folder, named after
            // the world and the character, each followed by a number, with a .saga extension.
            Assert.Equal(Path.Combine(Host.Dir, "PeldeBex.Munin", "Testworld-5-Tester-9.saga"), path);
            // Leaving and running a frame closes the journal before its file is deleted, so the
            // next Spawn finds no file and has to start a new journal.
            StandInWorld.Leave();
            Host.Frame();
            File.Delete(path);

            // The character comes back knowing what the last one knew, into a new journal.
            StandInWorld.Spawn();
            // A new journal seeds an entry for each thing the character already knows: Swamp is
            // entry 1 and Copper entry 2. Their four trailing "-" fields mean no day, no place and
            // no biome. The began entry has an empty key.
            string text = File.ReadAllText(path);
            Assert.StartsWith(JournalFormat.Comment + "\nmunin\t1\n", text);
            Assert.Contains("entry\t1\tbiome\tSwamp\t-\t-\t-\t-\n", text);
            Assert.Contains("entry\t2\tmetal\tCopper\t-\t-\t-\t-\n", text);
            Assert.Contains("\tbegan\t\t", text);
            // The first rendered line, past its first two characters, is the heading for things
            // known before the journal began.
            Assert.Equal(Saga.KnownHeading, MuninControl.RenderedLines()[0].Substring(2));
            // A line reads the same once the journal is read back, wherever it was written.
            Player.m_localPlayer.transform.position = new Vector3(3.496f, 0f, 0f);
            Player.m_localPlayer.AddKnownBiome(new BiomeSector { Biome = Heightmap.Biome.Plains });
            string[] lines = MuninControl.RenderedLines();

            StandInWorld.Leave();
            Host.Frame();
            Assert.False(MuninControl.IsLoaded);
            StandInWorld.Spawn();
            Assert.Equal("read", MuninControl.LastLoadNote);
            // Four entries survive the read: Swamp, Copper, began and Plains.
            Assert.Equal(4, MuninControl.EntryCount);
            Assert.Equal(lines, MuninControl.RenderedLines());

            // This time there is no frame between Leave and Spawn. The spawn must find the damaged
            // text, move it to a .bad file unchanged, and begin a fresh journal.
            File.WriteAllText(path, "not a journal");
            StandInWorld.Leave();
            StandInWorld.Spawn();
            Assert.StartsWith("set aside", MuninControl.LastLoadNote);
            Assert.Equal("not a journal", File.ReadAllText(path + ".bad"));
            Assert.True(MuninControl.HasBegun);
            // The new journal holds what the character knows again, not the damaged file.
            Assert.True(MuninControl.HasEntry("biome", "Swamp"));
            // The .bad file is deleted so later runs start without it.
            File.Delete(path + ".bad");
        }

        [Fact]
        public void EachFirstIsWrittenOnceAndCheatedActsAreLeftOut()
        {
            var player = Host.Fresh();
            // The current biome is recorded with each first, so the ore entry checked later reads
            // Plains.
            player.m_currentBiome = Heightmap.Biome.Plains;
            player.AddKnownBiome(new BiomeSector { Biome = Heightmap.Biome.Plains });
            // Host.Pickup reports whether the pickup went through. TrophyBoar and Wood are picked
            // up as well, but they are absent from the expected list below.
            Assert.True(Host.Pickup(player, "CopperOre"));
            Host.Pickup(player, "Copper");
            Host.Pickup(player, "TrophyHornlord");
            Host.Pickup(player, "TrophyBoar");
            Host.Pickup(player, "Wood");
            var bench = ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<Piece>();
            var wall = ZNetScene.instance.GetPrefab("woodwall").GetComponent<Piece>();
            player.PlacePiece(bench, player.transform.position, false);
            // One workbench plus 98 walls makes 99 pieces, one short of a hall. The next wall, the
            // 100th piece, must write the hall entry.
            for (int i = 0; i < 98; i++) player.PlacePiece(wall, player.transform.position, false);
            Assert.False(MuninControl.HasEntry("hall", ""));
            player.PlacePiece(wall, player.transform.position, false);
            Game.instance.RPC_RegisterKill("$enemy_hornlord", 1, false);
            Game.instance.RPC_RegisterKill("$enemy_bonewarden", 0, false);
            player.SetSleeping(true);
            player.SetSleeping(false);
            player.StartDoodadControl(new ShipControlls());
            new TeleportWorld().Teleport(player);

            // Each item is a kind and a key separated by one space. Event kinds have an empty key,
            // so the split leaves an empty second part.
            foreach (var first in new[]
            {
                "biome Plains", "ore CopperOre", "metal Copper", "trophy TrophyHornlord", "station $piece_workbench",
                "hall ", "boss $enemy_hornlord", "miniboss $enemy_bonewarden", "sleep ", "ship ", "portal "
            })
            {
                string[] kindKey = first.Split(' ');
                Assert.True(MuninControl.HasEntry(kindKey[0], kindKey[1]), first);
            }
            Assert.Equal("Plains", MuninControl.EntryBiome("ore", "CopperOre"));
            // Everything after this point must add no entry: a second CopperOre, a kill passed
            // with its last argument true, and a sleep and a pickup made after world cheats are
            // switched on.
            int count = MuninControl.EntryCount;
            Host.Pickup(player, "CopperOre");
            Game.instance.RPC_RegisterKill("$enemy_rootmother", 2, true);
            Achievements.m_worldCheats = true;
            player.SetSleeping(true);
            player.SetSleeping(false);
            Host.Pickup(player, "Copper");
            Assert.Equal(count, MuninControl.EntryCount);
        }

        [Fact]
        public void DeathDayAndDistanceMilestonesAreWritten()
        {
            var player = Host.Fresh();
            var profile = Game.instance.GetPlayerProfile();
            // Each pass dies twice in the same life and then spawns again, so ten passes make
            // twenty death calls. The count must still reach only 10, one for each life.
            for (int death = 1; death <= 10; death++)
            {
                player.OnDeath();
                player.OnDeath();
                player = StandInWorld.Spawn();
                // Death 2 is not a milestone, so no entry may exist after the second life.
                if (death == 2) Assert.False(MuninControl.HasEntry("death", "2"));
            }
            Assert.True(MuninControl.HasEntry("death", "1") && MuninControl.HasEntry("death", "10"));
            Assert.Equal(10, MuninControl.GetCount(JournalStore.DeathsCount));

            // Starting from day 8, the first survived day lands on day 9, which is not a
            // milestone. The second lands on day 10, which is, and that entry records day 10.
            EnvMan.instance.m_day = 8;
            player.SurvivedOneDay();
            Assert.False(MuninControl.HasEntry("day", "9"));
            player.SurvivedOneDay();
            Assert.Equal(10, MuninControl.EntryDay("day", "10"));

            // Walking and running add to one walked total: 1000 reaches rung 1, and 5000 more
            // makes 6000, passing rungs 2 and 5. Air distance leaves the total at 6000.
            profile.IncrementStat(PlayerStatType.DistanceWalk, 1000f, false);
            Assert.True(MuninControl.HasEntry("walked", "1"));
            profile.IncrementStat(PlayerStatType.DistanceRun, 5000f, false);
            Assert.True(MuninControl.HasEntry("walked", "2") && MuninControl.HasEntry("walked", "5"));
            profile.IncrementStat(PlayerStatType.DistanceAir, 9000f, false);
            // Sailing passed with its last argument true adds nothing toward the sailed rungs. The
            // same 1500 passed with false reaches rung 1.
            profile.IncrementStat(PlayerStatType.DistanceSail, 1500f, true);
            Assert.Equal(6000, MuninControl.GetCount(JournalStore.WalkedCount));
            Assert.False(MuninControl.HasEntry("sailed", "1"));
            profile.IncrementStat(PlayerStatType.DistanceSail, 1500f, false);
            Assert.True(MuninControl.HasEntry("sailed", "1"));
        }

        [Fact]
        public void NewLinesAreAnnouncedUnlessAnnounceIsOff()
        {
            var player = Host.Fresh();
            // The HUD message count and played-sound count are taken first, so each check sees
            // only what this test added.
            int lines = MessageHud.instance.m_messages.Count, sounds = ZSFX.s_played.Count;
            player.StartDoodadControl(new ShipControlls());
            Assert.Equal(MuninControl.LastAnnounced, MessageHud.instance.m_messages.Last());
            Assert.Equal(lines + 1, MessageHud.instance.m_messages.Count);
            // Exactly one sound, the raven call, is played with the announced line.
            Assert.Equal(new[] { "sfx_raven_kaw" }, ZSFX.s_played.Skip(sounds));

            Plugin.Cfg.Announce.Value = false;
            try
            {
                // With Announce off, the portal entry is still written, but neither a message nor
                // a sound is added; the counts stay at the first announcement's totals.
                new TeleportWorld().Teleport(player);
                Assert.True(MuninControl.HasEntry("portal", ""));
                Assert.Equal(lines + 1, MessageHud.instance.m_messages.Count);
                Assert.Equal(sounds + 1, ZSFX.s_played.Count);
            }
            finally { Plugin.Cfg.Announce.Value = true; }
        }

        [Fact]
        public void WindowOpensOnTheKeyClosesOnEscapeOrTheKeyAndBlocksTheGamesKeys()
        {
            Host.Fresh();
            Host.Press(KeyCode.F10);
            Assert.True(JournalWindow.IsOpen);
            // The window title is drawn first, and it is built from the character name.
            Assert.Equal("The saga of Tester", GUI.Drawn[0]);
            Assert.Contains("[Save as text]", GUI.Drawn);
            Host.Press(KeyCode.E);
            // While the window is open, the game's input reports the E key and the Use button as
            // untouched.
            Assert.False(ZInput.GetKeyDown(KeyCode.E) || ZInput.GetKey(KeyCode.E) || ZInput.GetButtonDown("Use"));

            Host.Press(KeyCode.Escape);
            Assert.False(JournalWindow.IsOpen);
            // Escape closes the window, and in that same press it does not open the game's menu.
            Assert.False(Menu.IsVisible());
            Host.Press(KeyCode.F10);
            Assert.True(JournalWindow.IsOpen);
            Host.Press(KeyCode.F10);
            Assert.False(JournalWindow.IsOpen);

            // Past the frame after closing, the game's keys pass again: Escape opens its menu, and
            // the journal waits while the menu is open.
            Host.Frame();
            Host.Press(KeyCode.Escape);
            Assert.True(Menu.IsVisible());
            Host.Press(KeyCode.F10);
            Assert.False(JournalWindow.IsOpen);
            // F10 still reaches the game while the menu is open; the journal simply does not open.
            Assert.True(ZInput.GetKeyDown(KeyCode.F10));
            // The menu is hidden again so later tests start without it.
            Menu.instance.m_visible = false;
        }

        [Fact]
        public void SaveAsTextWritesTheJournalBesideIt()
        {
            var player = Host.Fresh();
            player.StartDoodadControl(new ShipControlls());
            Host.Press(KeyCode.F10);
            // The click is handled on the next frame. The window then draws the saved-to message
            // as its second-to-last line.
            GUI.Click("Save as text");
            Host.Frame();
            string path = Path.ChangeExtension(MuninControl.JournalPath, ".txt");
            Assert.Equal("Saved to " + path, GUI.Drawn[GUI.Drawn.Count - 2]);
            string[] text = File.ReadAllLines(path);
            // The text file starts with the title, a blank line and the season heading, followed
            // by the same lines the window renders.
            Assert.Equal(new[] { "The saga of Tester", "", "Season 1, days 1 to 30" }, text.Take(3));
            Assert.Equal(MuninControl.RenderedLines().Last(), text.Last());
            JournalWindow.SetOpen(false);
        }

        [Fact]
        public void SagaSignsShowTheLastLinesAndGiveTheirTag()
        {
            var player = Host.Fresh();
            player.StartDoodadControl(new ShipControlls());
            new TeleportWorld().Teleport(player);
            var saga = NewSign(" [SAGA] ");
            var other = NewSign("Hello");
            string shown = saga.m_textWidget.text;
            // A tagged sign shows the last three rendered lines in place of its text. GetText
            // still returns the tag, so the sign keeps its tag when edited.
            Assert.Equal(3, shown.Split('\n').Length);
            Assert.Equal(MuninControl.RenderedLines().Last(), shown.Split('\n').Last());
            Assert.Equal(" [SAGA] ", saga.GetText());
            Assert.Equal("Hello", other.m_textWidget.text);
            Assert.Equal("Hello", other.GetText());

            player.SetSleeping(true);
            player.SetSleeping(false);
            // The sign's widget changes after a new entry without UpdateText being called again,
            // and its last line follows the newest rendered line.
            Assert.NotEqual(shown, saga.m_textWidget.text);
            Assert.Equal(MuninControl.RenderedLines().Last(), saga.m_textWidget.text.Split('\n').Last());
        }

        /// <summary>
        /// Sets the sign's stored text and runs the patched UpdateText, which decides whether the
        /// widget shows the saga or the text itself.
        /// </summary>
        private static Sign NewSign(string text)
        {
            var sign = new GameObject("Sign").AddComponent<Sign>();
            sign.m_currentText = text;
            sign.UpdateText();
            return sign;
        }

        [Fact]
        public void ForgetAndNamedCountsAreKeptInTheJournal()
        {
            var player = Host.Fresh();
            player.StartDoodadControl(new ShipControlls());
            // A null key finds the ship entry, which has an empty key. Once it is removed, a
            // second Forget finds nothing and returns false.
            Assert.True(MuninControl.Forget("ship", null));
            Assert.False(MuninControl.Forget("ship", ""));
            // Forget and SetCount are written to the file at once, before any reload.
            Assert.DoesNotContain("\tship\t", File.ReadAllText(MuninControl.JournalPath));
            MuninControl.SetCount("fish", 3.5);
            Assert.Contains("count\tfish\t3.5\n", File.ReadAllText(MuninControl.JournalPath));
            // Reloading from the file must keep the count 3.5 and must not bring back the
            // forgotten ship entry.
            MuninControl.ReloadForTest(false);
            Assert.Equal(3.5, MuninControl.GetCount("fish"));
            Assert.False(MuninControl.HasEntry("ship", ""));
        }

        [Fact]
        public void DetachForTestPutsTheJournalAsideAndReloadForTestBringsItBack()
        {
            var player = Host.Fresh();
            player.StartDoodadControl(new ShipControlls());
            string saved = File.ReadAllText(MuninControl.JournalPath);
            // After detaching, a teleport and two frames must neither record anything nor touch
            // the file.
            MuninControl.DetachForTest();
            Assert.False(MuninControl.IsLoaded);
            new TeleportWorld().Teleport(player);
            Host.Frame();
            Host.Frame();
            Assert.False(MuninControl.IsLoaded);
            Assert.Equal(saved, File.ReadAllText(MuninControl.JournalPath));

            Assert.True(MuninControl.ReloadForTest(false));
            Assert.True(MuninControl.HasEntry("ship", ""));
            // Reloading with true leaves a journal holding one entry, even though the file held
            // the ship and began entries.
            Assert.True(MuninControl.ReloadForTest(true));
            Assert.Equal(1, MuninControl.EntryCount);
        }
    }
}
