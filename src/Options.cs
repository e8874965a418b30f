/*
 * Holds four integer settings in the ChatLog section: how many lines the chat and the event log
 * keep, and how many seconds a message of each stays. All default to 0. Load binds them before any
 * tweak is installed, and the properties stay null until Bind has run.
 */
using BepInEx.Configuration;

namespace MelsaNex.Tweaks
{
    // The chat and event log options; 0 keeps the game's own value.
    internal static class Options
    {
        internal static ConfigEntry<int> ChatLines { get; private set; }
        internal static ConfigEntry<int> ChatSeconds { get; private set; }
        internal static ConfigEntry<int> EventLines { get; private set; }
        internal static ConfigEntry<int> EventSeconds { get; private set; }

        internal static void Bind(ConfigFile config)
        {
            ChatLines = config.Bind("ChatLog", "ChatLines", 0, "Lines the chat keeps (0: the game's own).");
            ChatSeconds = config.Bind("ChatLog", "ChatSeconds", 0, "Seconds a chat message stays (0: the game's own).");
            EventLines = config.Bind("ChatLog", "EventLines", 0, "Lines the event log keeps (0: the game's own).");
            EventSeconds = config.Bind("ChatLog", "EventSeconds", 0, "Seconds an event stays (0: the game's own).");
        }
    }
}
