/*
 * Records each message that the chat or event log adds, once it has been rendered to text, into a
 * bounded in-memory list. Repeats are dropped by kind, game time and text. ChatLog feeds Record
 * from the Add prefixes and calls StartSession when a chat UI wakes. HistoryWindow listens to
 * Changed and reads from Render, Count and Save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using MelsaNex.ModCore.Tools;

namespace MelsaNex.Tweaks
{
    // Everything the chat and the event log have shown in this match, kept because both
    // ChatInterface and LogInterface discard a message the moment its lifetime runs out.
    internal static class History
    {
        /// <summary>
        /// Past this count the oldest items are dropped first.
        /// </summary>
        private const int MaxItems = 5000; // more than any match produces, bounded all the same

        private sealed class Item
        {
            public HistoryKind Kind;
            /// <summary>
            /// Wall-clock time of recording, used for display, saving and the session gap. GameTime
            /// holds the message's own creationTime.
            /// </summary>
            public DateTime Time;
            public float GameTime;
            public string Text; // kept with its rich-text tags so the window can colour them
        }

        private static readonly List<Item> Items = new();
        /// <summary>
        /// Holds the key of every item in Items. It is rebuilt after trimming, so a dropped message
        /// could be recorded again.
        /// </summary>
        private static readonly HashSet<long> Seen = new();

        internal static event Action Changed;

        internal static int Count => Items.Count;

        // Called whenever a new ChatInterface is created.
        internal static void StartSession()
        {
            // For example, a new chat UI 40 seconds after the last message keeps the list.
            if (Items.Count > 0 && (DateTime.Now - Items[^1].Time).TotalMinutes < 1) return; // one UI replacing another, not a new match
            Items.Clear();
            Seen.Clear();
            Changed?.Invoke();
        }

        internal static void Record(HistoryKind kind, object[] args)
        {
            try
            {
                // Missing or null arguments are ignored.
                if (args is not { Length: > 0 } || args[0] == null) return;
                var message = args[0];
                // A message without a float creationTime is keyed with game time 0.
                var time = Reflect.TryGetMember(message, "creationTime", out var t) && t is float f ? f : 0f;

                var text = "";
                if (Reflect.TryGetMember(message, "Message", out var loc) && loc != null)
                {
                    // A failed Render is recorded as placeholder text instead of being lost.
                    try { text = Reflect.Call(loc, "Render") as string ?? ""; }
                    catch (Exception) { text = "(message could not be rendered)"; }
                }
                if (text.Length == 0) return;

                var key = KeyOf(kind, time, text);
                if (!Seen.Add(key)) return; // a rebuild of the UI re-renders what it shows

                Items.Add(new Item { Kind = kind, Time = DateTime.Now, GameTime = time, Text = text });
                if (Items.Count > MaxItems)
                {
                    // With 5001 items, the single oldest one is removed.
                    Items.RemoveRange(0, Items.Count - MaxItems);
                    Seen.Clear();
                    foreach (var i in Items) Seen.Add(KeyOf(i.Kind, i.GameTime, i.Text));
                }

                Changed?.Invoke();
            }
            catch (Exception e) { Plugin.L.LogWarning("history: " + e.Message); }
        }

        /// <summary>
        /// Game time in milliseconds times 397, XORed with the text hash and with the kind shifted
        /// 40 bits. For example, 12.5 s gives 12500 × 397 = 4,962,500 before the XORs.
        /// </summary>
        private static long KeyOf(HistoryKind kind, float time, string text)
            => ((long)(time * 1000f) * 397L) ^ text.GetHashCode() ^ ((long)kind << 40);

        internal static string Render(bool chat, bool events, int max)
        {
            var shown = new List<Item>();
            // Walks backwards, so with 1000 matching items and max 400 only the newest 400 are
            // taken. Reverse then puts them back in chronological order.
            for (var i = Items.Count - 1; i >= 0 && shown.Count < max; i--)
            {
                var it = Items[i];
                if ((it.Kind == HistoryKind.Chat && chat) || (it.Kind == HistoryKind.Event && events)) shown.Add(it);
            }
            shown.Reverse();

            var sb = new StringBuilder();
            foreach (var it in shown)
            {
                sb.Append("<color=#8a8f98>").Append(it.Time.ToString("HH:mm:ss")).Append("</color>  ");
                if (it.Kind == HistoryKind.Event && chat) sb.Append("<color=#c9a66b>*</color> "); // events between chat lines read as events
                sb.Append(it.Text).Append('\n');
            }
            // When nothing matches, the localized empty text is returned instead of an empty
            // string.
            return sb.Length == 0 ? Tx.T("history.empty") : sb.ToString();
        }

        internal static string Save()
        {
            // Writes the whole list, ignoring the filters, to a timestamped file under the BepInEx
            // root with tags stripped. IO errors propagate to the caller.
            var dir = System.IO.Path.Combine(Paths.BepInExRootPath, "history");
            System.IO.Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, "history-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
            var lines = new List<string>(Items.Count);
            foreach (var it in Items) lines.Add($"{it.Time:HH:mm:ss} [{(it.Kind == HistoryKind.Chat ? "chat " : "event")}] {Tags.Replace(it.Text, "")}");
            System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
            return path;
        }

        private static readonly Regex Tags = new("<[^>]+>", RegexOptions.Compiled);
    }
}
