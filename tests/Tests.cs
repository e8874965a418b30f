using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using Host;
using UnityEngine;
using Xunit;

// The plug-in and its patches are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaNex.Tweaks.Tests
{
    // Each test drives the game stand-in, which loads the plug-in through its start once per run.
    public class Tests
    {
        /// <summary>
        /// Starts the game if needed, runs the commands in order and joins their outputs, so a test
        /// can read what its last show printed.
        /// </summary>
        private static string Run(params string[] commands)
        {
            Game.Start();
            return string.Concat(commands.Select(Game.Run));
        }

        /// <summary>
        /// Takes show's "on fire:" line, cuts off its eight-character label and splits the rest
        /// into ids. For " 7 1" this gives ["7", "1"], and with nothing burning it gives an empty
        /// array because empty entries are removed.
        /// </summary>
        private static string[] OnFire() => Run("show").Split('\n').First(l => l.StartsWith("on fire:"))[8..].Split(' ', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Builds the one-element argument array that History.Record takes together with a kind.
        /// </summary>
        private static object[] Message(float time, string text)
            => new object[] { new LogMessage { creationTime = time, Message = new LocalizedString(text) } };

        [Fact]
        public void History_window_lists_filters_and_saves_the_match()
        {
            // A fresh id keeps this test's lines apart from whatever earlier tests left in the
            // shared history.
            var id = Guid.NewGuid().ToString("N");
            // If an earlier test left the window open, one click on its top-bar button closes it,
            // so the next click opens it fresh.
            if (Run("show").Contains("window: History")) Run("click Chat and event history");
            // The last command is "chat " with a trailing space; Run trims it to "chat", so the
            // message text is empty.
            Run("match", $"chat hello <b>{id}</b>", $"event Red attacks {id}", $"chat second {id}", "chat ");
            var shown = Run("click Chat and event history", "click All", "show");
            // Chat lines print with a two-space indent and the event line follows a "*</color>"
            // mark. Each index must be above the previous one, which proves the window lists the
            // three lines in the order they were said.
            var lines = new[] { $"  hello <b>{id}</b>", $"*</color> Red attacks {id}", $"  second {id}" }.Select(t => shown.IndexOf(t)).ToArray();
            Assert.True(lines[0] > 0 && lines[0] < lines[1] && lines[1] < lines[2], shown);
            Assert.Contains($"{History.Count} messages held", shown);
            Assert.DoesNotContain(shown.Split('\n'), l => l.TrimEnd().EndsWith("</color>")); // the empty chat line

            // Selecting the Chat filter keeps the chat lines and drops the event.
            shown = Run("click Chat", "show");
            Assert.Contains("second " + id, shown);
            Assert.DoesNotContain("Red attacks " + id, shown);

            // Save reports "Saved to <path>". The file at that path holds plain lines tagged by
            // kind, with the <b> markup of the chat message gone.
            var path = Regex.Match(Run("click Save", "show"), "Saved to (.+)").Groups[1].Value.Trim();
            var saved = File.ReadAllText(path);
            Assert.Contains($"[chat ] hello {id}", saved);
            Assert.Contains($"[event] Red attacks {id}", saved);

            // Clicking the top-bar button while the window is open closes it.
            Assert.DoesNotContain("window: History", Run("click Chat and event history", "show"));
            // Reopened, the window still shows Chat selected (the star that a selected button
            // prints), so the filter outlives the window.
            Assert.Contains("[Chat*]", Run("click Chat and event history", "show"));
        }

        [Fact]
        public void History_rules_repeats_new_matches_cap_filters_limit_and_empty()
        {
            // Calls History directly, after Start has loaded the plug-in.
            Game.Start();
            var id = Guid.NewGuid().ToString("N");
            // The same message at the same time is recorded twice, but the assertion below expects
            // it only once.
            History.Record(HistoryKind.Chat, Message(1f, "said " + id));
            History.Record(HistoryKind.Chat, Message(1f, "said " + id));
            History.StartSession(); // a new match within a minute
            History.Record(HistoryKind.Event, Message(2f, "happened " + id));
            // Render's first two flags choose chat and events. The earlier match's line is still
            // there after StartSession, and its duplicate shows once.
            Assert.Single(Regex.Matches(History.Render(true, true, 10), "said " + id));
            Assert.DoesNotContain("happened", History.Render(true, false, 10));
            var events = History.Render(false, true, 10);
            Assert.DoesNotContain("said", events);
            Assert.DoesNotContain("*", events); // events are marked only between chat lines
            // A limit of 1 keeps only the newest line, the event, so the older chat line is left
            // out.
            Assert.DoesNotContain("said", History.Render(true, true, 1));
            // With both kinds filtered out, Render gives the translated empty-history text rather
            // than an empty string.
            Assert.Equal(Tx.T("history.empty"), History.Render(false, false, 10));

            // Records 5001 events (cap0 to cap5000). The count stops at 5000, cap0 is dropped and
            // cap1 stays, so the oldest lines go first.
            for (var i = 0; i <= 5000; i++) History.Record(HistoryKind.Event, Message(i, $"cap{i}-{id}"));
            Assert.Equal(5000, History.Count);
            var all = History.Render(true, true, 5000);
            Assert.DoesNotContain($"cap0-{id}", all);
            Assert.Contains($"cap1-{id}", all);
        }

        [Fact]
        public void Chat_and_event_log_options_apply_from_the_settings_and_the_config()
        {
            // Sets the chat options to 0 so that the game's values apply (chat 5 lines and 10 s,
            // event log 8 lines), then opens the settings page.
            Run("match", "config ChatLog.ChatLines 0", "config ChatLog.ChatSeconds 0", "config ChatLog.EventSeconds 0", "settings");
            // Moving a slider changes the live UI at once, without a new match.
            Assert.Contains("chat: 12 lines, 10 s", Run("slide Chat lines 12", "show"));
            Assert.Contains("event log: 8 lines, 30 s", Run("slide Event log seconds 30", "show"));
            // A config change reaches both the live chat and the open settings page, whose slider
            // then reads 45.
            var shown = Run("config ChatLog.ChatSeconds 45", "show");
            Assert.Contains("chat: 12 lines, 45 s", shown);
            Assert.Contains("Chat seconds: 45", shown);
            // Sliding the lines back to 0 restores the game's 5 and leaves the 45 s untouched.
            Assert.Contains("chat: 5 lines, 45 s", Run("slide Chat lines 0", "show"));

            // The settings page's Open button toggles the history window from whichever state it
            // is in.
            var open = Run("show").Contains("window: History");
            Assert.NotEqual(open, Run("click Open", "show").Contains("window: History"));
        }

        [Fact]
        public void An_option_back_at_zero_restores_the_value_the_game_gave_a_new_ui()
        {
            // A value set before a match applies to the UI that the match builds, and 0 then
            // brings back the 5 lines the game gave it.
            Assert.Contains("chat: 12 lines", Run("config ChatLog.ChatLines 12", "match", "show"));
            Assert.Contains("chat: 5 lines", Run("config ChatLog.ChatLines 0", "show"));
            Run("config ChatLog.ChatSeconds 20", "match"); // the new UI shares the changed message prefab
            // The new UI first saw 20 s on the shared prefab, yet returning to 0 gives 10 s. So
            // the restored value is the game's own, not what the UI was built with.
            Assert.Contains("chat: 5 lines, 10 s", Run("config ChatLog.ChatSeconds 0", "show"));
        }

        [Fact]
        public void Anonymous_attacks_hide_flags_and_combat_and_grey_other_players()
        {
            // Colours are player 1's palette pixels as the Host builds them, alpha 200; Grey is
            // the grey copy of them expected while the rule is on.
            const string Colours = "(200,100,50,200) (40,40,230,200)", Grey = "(124,124,124,200) (60,60,60,200)";
            // With the rule off: the attacker flag is fully opaque, combat builds summaries and
            // player 1 keeps its colours.
            Run("rule tweaks.anonymousAttacks off", "match");
            Assert.Contains("attacker flag alpha: 1", Run("show"));
            Assert.Contains("built", Run("combat"));
            Assert.Contains(Colours, Run("paint 1"));

            // Turning the rule on acts on the running match: the flags are hidden, combat builds
            // no summaries and other players are greyed.
            Run("rule tweaks.anonymousAttacks on");
            Assert.DoesNotContain("attacker flag alpha: 1", Run("show"));
            Assert.Contains("none", Run("combat"));
            Assert.Contains(Grey, Run("paint 1"));
            Assert.Contains("(136,136,136,200) (222,222,222,200)", Run("paint 2"));
            // On the local player's own model ("mine"), player 0's palette keeps its real colours.
            Assert.Contains("(230,40,40,200) (120,10,10,200)", Run("paint 0 mine"));
            // A sync phase must not bring the hidden flags back.
            Assert.DoesNotContain("attacker flag alpha: 1", Run("sync", "show"));

            // Turning the rule off must lift the flags' alpha back from 0.
            Assert.DoesNotContain("attacker flag alpha: 0", Run("rule tweaks.anonymousAttacks off", "show"));
            Assert.Contains("built", Run("combat"));
            Assert.Contains(Colours, Run("paint 1"));
        }

        [Fact]
        public void The_grey_copy_follows_its_source_palette()
        {
            Run("match", "rule tweaks.anonymousAttacks on");
            // Two sources give different greys, and painting the same source again gives the same
            // result.
            var first = Run("paint 1");
            Assert.NotEqual(first, Run("paint 2"));
            Assert.Equal(first, Run("paint 1"));
            // A model painted directly with player 1's palette gets that palette's grey; painting
            // player 2 afterwards must not leave this model's palette null.
            var model = new ColoredPaperOverrides();
            model.SetColorPalette(Resources.FindObjectsOfTypeAll<PlayerColors>()[0].Colors[1].CustomColorPalette);
            Run("paint 2");
            Assert.True(model.palette != null); // the first player's grey stays alive
            // Turns the rule off again, since game rules outlive the test.
            Run("rule tweaks.anonymousAttacks off");
        }

        [Fact]
        public void Build_keys_pick_the_pickaxe_and_burn_a_castle_only_when_allowed()
        {
            // Forbids burning castles, adds farm 7 and castle 1, then opens and closes build mode
            // so that the next key press happens outside it.
            Run("config BuildKeys.BurnCastle false", "building 7 farm", "building 1 castle", "buildmode on", "buildmode off");
            // Outside build mode Q leaves the tool alone.
            Assert.Contains("build tool: build", Run("key Q", "show"));
            // Inside build mode Q picks the pickaxe, as the pickaxe button's handler does.
            Assert.Contains("build tool: pickaxe", Run("buildmode on", "key Q", "show"));
            // X burns the hovered building. Castle 1 is spared while BurnCastle is false and burns
            // once it is true.
            Run("hover 7", "key X");
            Assert.Contains("7", OnFire());
            Run("hover 1", "key X");
            Assert.DoesNotContain("1", OnFire());
            Run("config BuildKeys.BurnCastle true", "key X");
            Assert.Contains("1", OnFire());
            // With nothing under the mouse (-1), X must burn nothing and write nothing to standard
            // error, where the logger's warnings go.
            var stderr = Console.Error;
            var errors = new StringWriter();
            Console.SetError(errors);
            var burning = OnFire();
            Run("hover -1", "key X");
            Assert.Equal(burning, OnFire());
            Console.SetError(stderr);
            Assert.Empty(errors.ToString());
            // Opening build mode resets the tool to build, and Q pressed after closing it leaves
            // the tool as it is.
            Assert.Contains("build tool: build", Run("buildmode on", "buildmode off", "key Q", "show"));
        }

        [Fact]
        public void The_first_building_with_the_id_decides_whether_it_is_a_castle()
        {
            // Id 30 is held by a castle and then a farm, id 31 by a farm and then a castle.
            Run("config BuildKeys.BurnCastle false", "buildmode on", "building 30 castle", "building 30 farm", "building 31 farm", "building 31 castle");
            Run("hover 30", "key X", "hover 31", "key X", "buildmode off");
            // Only the first building with an id is looked at: 30 counts as a castle and is
            // spared, while 31 counts as a farm and burns.
            Assert.DoesNotContain("30", OnFire());
            Assert.Contains("31", OnFire());
        }

        [Fact]
        public void Switching_the_plugin_off_and_on_takes_every_tweak_back_and_returns_it()
        {
            // Turns every tweak on: the history button, 12 chat lines, the anonymous rule and
            // build mode.
            var on = Run("match", "config ChatLog.ChatLines 12", "rule tweaks.anonymousAttacks on", "buildmode on", "show");
            Assert.Contains("[Chat and event history]", on);
            Assert.Contains("chat: 12 lines", on);
            Assert.Contains("attacker flag alpha: 0", on);

            // With the master switch off, the top-bar button is gone, the chat is back to the
            // game's 5 lines, the flag is opaque and Q no longer picks the pickaxe.
            var off = Run("config General.Enabled false", "key Q", "show");
            Assert.DoesNotContain("[Chat and event history]", off);
            Assert.Contains("chat: 5 lines", off);
            Assert.Contains("attacker flag alpha: 1", off);
            Assert.Contains("build tool: build", off);

            // Switching back on must print exactly the same state as before the switch went off.
            Assert.Equal(on, Run("config General.Enabled true", "show"));
            // Undoes this test's changes so they do not carry into later tests.
            Run("rule tweaks.anonymousAttacks off", "config ChatLog.ChatLines 0", "buildmode off");
        }
    }
}
