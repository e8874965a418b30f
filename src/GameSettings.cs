/*
 * Adds a block to the game's Gameplay settings page holding four sliders for the chat and
 * event-log options, an info line, and a button that toggles the history window.
 */
using MelsaNex.UiKit;
using MelsaNex.UiKit.Native;

namespace MelsaNex.Tweaks
{
    // The Game page of the game's own settings: the chat and the event log.
    internal static class GameSettings
    {
        internal static void Install(UiScope ui)
        {
            Tx.Block(ui, () => new SettingsBlockSpec
            {
                Id = "org.melsanex.dicekingdoms.tweaks.settings",
                Page = SettingsPage.Gameplay,
                Title = Tx.T("settings.title"),
                Order = 10,
                Build = block =>
                {
                    Slider(block, Tx.T("settings.chatLines"), Options.ChatLines, 20);
                    Slider(block, Tx.T("settings.chatSeconds"), Options.ChatSeconds, 120);
                    Slider(block, Tx.T("settings.eventLines"), Options.EventLines, 20);
                    Slider(block, Tx.T("settings.eventSeconds"), Options.EventSeconds, 120);
                    block.AddInfo(Tx.T("settings.zeroKeeps"));
                    block.AddButton(Tx.T("history.title"), Tx.T("common.open"), HistoryWindow.Toggle);
                },
            });
        }

        private static void Slider(SettingsBlockHandle block, string label, BepInEx.Configuration.ConfigEntry<int> entry, int max)
        {
            // Dragging writes through entry.Value, which raises SettingChanged. That runs
            // ChatLog.ApplyAll and the SetValue listener below. With a null row no listener is
            // added.
            var row = block.AddSlider(label, 0, max, entry.Value, v => entry.Value = (int)v, "0", true);
            if (row != null)
                entry.SettingChanged += (_, _) => row.SetValue(entry.Value); // changed in the config file instead
        }
    }
}
