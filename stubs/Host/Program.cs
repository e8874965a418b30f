// Stand-in for the game with its plug-in loader: loads the plug-in as the loader does, then plays one
// step of the game's or the player's part for each command line read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using MelsaNex.ModCore;
using MelsaNex.UiKit;
using MelsaNex.UiKit.Native;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Game
    {
        private static BasePlugin _plugin;
        private static float _time;
        private static ChatInterface _chat;
        private static LogInterface _log;
        private static Scoreboard _scoreboard;
        private static PlayerColors _colors;
        private static readonly BuildInterface Build = new();

        public static void Main()
        {
            Start();
            for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                try { Console.Write(Run(line)); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); } // a mistyped command, or one before its match
            }
        }

        // Loads the plug-in once, as the loader does, and then tells UiKit that the game's UI is ready.
        public static void Start()
        {
            if (_plugin != null) return;
            // BepInEx's loader scans its plugins folder for every type marked BepInPlugin; this
            // stub loads only the first such type in the one assembly named MelsaNex.Tweaks.
            var type = Assembly.Load("MelsaNex.Tweaks").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            _plugin = (BasePlugin)Activator.CreateInstance(type);
            _plugin.Load();
            UiScope.GameReady();
        }

        // Runs one command and returns what it printed.
        public static string Run(string line)
        {
            var output = new StringWriter();
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1] : "";
            var last = arg.Split(' ')[^1];
            var rest = arg.Contains(' ') ? arg[..arg.LastIndexOf(' ')] : "";
            switch (words[0])
            {
                case "match": Match(); break;
                case "chat": case "event": Say(words[0] == "chat", arg); break;
                case "sync": foreach (var s in Summaries()) s.OnSyncPhase(); break;
                case "combat":
                    var before = _scoreboard.combatSummaries;
                    _scoreboard.OnCombatStart();
                    output.WriteLine(_scoreboard.combatSummaries > before ? "combat summaries: built" : "combat summaries: none");
                    break;
                case "rule": ModCore.Lobby.Rules[rest].Value = last == "on"; break;
                case "paint":
                    var model = new ColoredPaperOverrides { isLocalPlayer = last == "mine" };
                    model.SetColorPalette(_colors.Colors[int.Parse(arg.Split(' ')[0])].CustomColorPalette);
                    output.WriteLine("model: " + string.Join(" ", model.palette.GetPixels32()));
                    break;
                case "building":
                    Build.grid.Buildings.Add(new Building { id = new BuildingId { value = int.Parse(rest) }, type = last == "castle" ? new BuildingTypeCastle() : new BuildingType() });
                    break;
                case "hover": Build.tilePointer.selection = int.Parse(arg); break;
                case "buildmode": if (arg == "on") Build.OnEnable(); else Build.OnDisable(); break;
                case "key": ModCore.Hotkeys.Press(arg); break;
                case "settings": NativeSettings.Open(); break;
                case "slide":
                    var slider = Shown().OfType<UiSlider>().First(s => s.Label == rest);
                    slider.SetValue(int.Parse(last));
                    slider.OnChange(slider.Value);
                    break;
                case "click": Shown().First(e => e.OnClick != null && e.Label == arg).OnClick(); break;
                case "config": _plugin.Config[rest].SetSerializedValue(last); break;
                case "lang": ModCore.Texts.SetLanguage(arg); break;
                case "show": Show(output); break;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
            return output.ToString();
        }

        // A new match: the chat and event log UIs, the scoreboard with two player summaries, and the
        // colours of three players. The last match's UIs are destroyed.
        private static void Match()
        {
            foreach (var o in new Object[] { _chat, _log, _scoreboard }.Concat(Summaries())) Object.Destroy(o);
            _chat = new ChatInterface();
            _chat.Awake();
            _chat.OnEnable();
            _log = new LogInterface();
            _log.OnEnable();
            _scoreboard = new Scoreboard();
            for (var i = 0; i < 2; i++) new PlayerSummary().OnEnable();
            if (_colors != null) return; // the players' colours are loaded once
            _colors = new PlayerColors();
            foreach (var rgb in new[] { "230,40,40 120,10,10", "200,100,50 40,40,230", "40,200,60 250,250,0" })
            {
                var pixels = rgb.Split(' ').Select(p => p.Split(',').Select(byte.Parse).ToArray()).Select(c => new Color32(c[0], c[1], c[2], 200)).ToArray();
                var palette = new Texture2D(pixels.Length, 1, TextureFormat.RGBA32, false);
                palette.SetPixels32(pixels);
                _colors.Colors.Add(new PlayerColor { CustomColorPalette = palette });
            }
        }

        // The game adds a message; game time moves on.
        private static void Say(bool chat, string text)
        {
            _time += 1.5f;
            var message = new LogMessage { creationTime = _time, Message = new LocalizedString(text) };
            if (chat) _chat.Add(message);
            else _log.Add(message);
        }

        private static IEnumerable<UiElement> Shown() => Screen.Roots.SelectMany(r => r.Tree());

        private static IEnumerable<PlayerSummary> Summaries() => Resources.FindObjectsOfTypeAll<PlayerSummary>();

        private static void Show(TextWriter output)
        {
            foreach (var root in Screen.Roots) root.Print(output.WriteLine, "");
            if (_chat != null)
            {
                output.WriteLine($"chat: {_chat.maximumMessages} lines, {_chat.messagePrefab.displayDuration} s");
                output.WriteLine($"event log: {_log.maximumMessages} lines, {_log.messagePrefab.displayDuration} s");
            }
            foreach (var s in Summaries())
                output.WriteLine("attacker flag alpha: " + (s.attackerPrefab.gameObject.GetComponent<CanvasGroup>()?.alpha ?? 1f));
            output.WriteLine("build tool: " + Build.tool);
            output.WriteLine("on fire: " + string.Join(" ", Build.grid.Buildings.Where(b => b.onFire).Select(b => b.id.value)));
        }
    }
}
