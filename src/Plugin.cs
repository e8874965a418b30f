/*
 * Entry point that the plug-in loader calls. Load binds the master switch and the chat options,
 * then installs every tweak through one Patcher and one UiScope, both named by the plug-in's Id.
 * Other code reads the switch through On. Whenever the switch flips, the history button, the chat
 * limits and the anonymous-attack state are refreshed at once.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using MelsaNex.ModCore.Tools;
using MelsaNex.UiKit;

namespace MelsaNex.Tweaks
{
    [BepInPlugin(Id, "Tweaks", "1.0.0")]
    public sealed class Plugin : BasePlugin
    {
        private const string Id = "org.melsanex.dicekingdoms.tweaks";
        private static ConfigEntry<bool> _enabled;

        internal static ManualLogSource L { get; private set; }

        // Off until Load has bound the switch.
        internal static bool On => _enabled != null && _enabled.Value;

        public override void Load()
        {
            // Set first so that code running during the installs below already has a log source.
            L = Log;
            _enabled = Config.Bind("General", "Enabled", true, "Switches every tweak off and on.");
            // Each part applies the switch at once instead of waiting for the game's next call.
            _enabled.SettingChanged += (_, _) =>
            {
                HistoryWindow.RefreshButton();
                ChatLog.ApplyAll();
                AnonymousAttacks.RefreshAll();
            };
            Options.Bind(Config);

            var patcher = new Patcher(Id);
            var ui = new UiScope(Id);
            AnonymousAttacks.Install(patcher);
            AnonymousColours.Install(patcher);
            BuildHotkeys.Install(Config, patcher);
            ChatLog.Install(patcher);
            GameSettings.Install(ui);
            HistoryWindow.Install(ui);
        }
    }
}
