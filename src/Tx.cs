using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MelsaNex.UiKit;
using MelsaNex.UiKit.Native;

namespace MelsaNex.Tweaks
{
    // The plug-in's texts, read from texts.txt (key=text lines) built into the assembly. English only.
    internal static class Tx
    {
        private static Dictionary<string, string> _texts;

        // A missing key shows as itself.
        internal static string T(string key, params object[] args)
        {
            _texts ??= Load();
            return _texts.TryGetValue(key, out var text) ? string.Format(CultureInfo.CurrentCulture, text, args) : key;
        }

        // Adds the block to the game's settings once its UI is ready, and from then on again with
        // fresh texts whenever the language changes.
        internal static void Block(UiScope ui, Func<SettingsBlockSpec> spec)
        {
            ui.WhenReady(s =>
            {
                s.Native.Settings.Add(spec());
                ModCore.ModCore.Texts.LanguageChanged += () => s.Native.Settings.Add(spec());
            });
        }

        private static Dictionary<string, string> Load()
        {
            var texts = new Dictionary<string, string>();
            using var reader = new StreamReader(typeof(Tx).Assembly.GetManifestResourceStream("MelsaNex.Tweaks.texts.txt"));
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                var eq = line.IndexOf('=');
                if (eq > 0) texts[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
            return texts;
        }
    }
}
