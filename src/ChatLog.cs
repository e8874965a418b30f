using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using MelsaNex.ModCore.Tools;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace MelsaNex.Tweaks
{
    // The chat and the event log both show what happened in this match, so both are owned here.
    internal static class ChatLog
    {
        internal static void Install(Patcher patcher)
        {
            // Prefixes, so each message is recorded before the game's Add handles it.
            patcher.Patch("ChatInterface", "Add", typeof(ChatLog), nameof(ChatAdd), null);
            patcher.Patch("LogInterface", "Add", typeof(ChatLog), nameof(EventAdd), null);

            // A prefix on Awake, so the session is reset before the new chat UI shows anything.
            patcher.Patch("ChatInterface", "Awake", typeof(ChatLog), nameof(MatchUiCreated), null);
            patcher.Patch("ChatInterface", "OnEnable", typeof(ChatLog), null, nameof(Enabled));
            patcher.Patch("LogInterface", "OnEnable", typeof(ChatLog), null, nameof(Enabled));

            // A change to any of the four options re-applies all of them to every live UI at once.
            foreach (ConfigEntry<int> entry in new ConfigEntry<int>[] { Options.ChatLines, Options.ChatSeconds, Options.EventLines, Options.EventSeconds })
                entry.SettingChanged += (_, _) => ApplyAll();
        }

        internal static void ChatAdd(object[] __args) => History.Record(HistoryKind.Chat, __args);
        internal static void EventAdd(object[] __args) => History.Record(HistoryKind.Event, __args);

        // A new chat UI means a new match.
        internal static void MatchUiCreated()
        {
            Live.Clear();
            History.StartSession();
        }

        internal static void Enabled(object __instance)
        {
            // The check keeps a UI that is enabled repeatedly from being listed twice.
            if (!Live.Contains(__instance)) Live.Add(__instance);
            Apply(__instance);
        }

        internal static void ApplyAll()
        {
            Live.RemoveAll(o => o is UnityEngine.Object u && u == null); // destroyed UIs drop out
            foreach (var ui in Live) Apply(ui);
        }

        // The values found before the first change, restored when an option is 0.
        private sealed class Original
        {
            public int Lines;
            public float Seconds;
        }

        private static readonly Dictionary<nint, Original> Originals = new();
        private static readonly List<object> Live = new(); // the chat and event log UIs of this match

        private static void Apply(object ui)
        {
            try
            {
                // Any UI whose type name contains "Chat" gets the chat options. Everything else
                // gets the event log options.
                var isChat = ui.GetType().Name.Contains("Chat");
                // With the plugin off, both values are 0, so the game's own values are restored.
                int lines = Plugin.On ? (isChat ? Options.ChatLines : Options.EventLines).Value : 0;
                int seconds = Plugin.On ? (isChat ? Options.ChatSeconds : Options.EventSeconds).Value : 0;

                // Without a message prefab, nothing is written and no originals are captured.
                if (!Reflect.TryGetMember(ui, "messagePrefab", out var prefab) || prefab == null) return;

                // Keyed by the prefab, which every match's UI shares: a later UI would find its
                // duration already changed. Captured before the first write, so never values set here.
                var key = Mem.PtrOf(prefab);
                if (!Originals.TryGetValue(key, out var original))
                {
                    Reflect.TryGetMember(ui, "maximumMessages", out var lines0);
                    Reflect.TryGetMember(prefab, "displayDuration", out var seconds0);
                    Originals[key] = original = new Original
                    {
                        Lines = lines0 is int a ? a : 5,
                        Seconds = seconds0 is float b ? b : 10f,
                    };
                }

                // For example, ChatLines at 0 writes back the captured original.
                Reflect.TrySetMember(ui, "maximumMessages", lines > 0 ? lines : original.Lines);
                Reflect.TrySetMember(prefab, "displayDuration", seconds > 0 ? seconds : original.Seconds);
            }
            catch (Exception e) { Plugin.L.LogWarning("chat / event log options: " + e.Message); }
        }
    }
}
