/*
 * Puts a top-bar icon that toggles a window showing the match history, with filter buttons for
 * all, chat or events and a save button. The window is rebuilt on every opening. Its controls live
 * in static fields that OnClose clears, so Redraw, subscribed to History.Changed, does nothing
 * while the window is closed. The chosen filter survives closing because it is kept separately.
 */
using System;
using MelsaNex.UiKit;
using MelsaNex.UiKit.Custom;
using MelsaNex.UiKit.Native;

namespace MelsaNex.Tweaks
{
    // A scrollable window with everything the chat and the event log have shown in this match.
    // Both logs clear themselves whenever their lifetime runs out, so this is the only place left for them.
    internal static class HistoryWindow
    {
        /// <summary>
        /// Passed to History.Render as the limit and shown in the status line.
        /// </summary>
        private const int MaxLines = 400;

        /// <summary>
        /// When this is null, no button is added and Toggle opens nothing.
        /// </summary>
        private static UiScope _ui;
        private static TopBarButtonHandle _button;
        private static UiWindow _window;
        private static UiText _text;
        private static UiText _status;
        private static UiScroll _scroll;
        private static UiButton _all, _chat, _events;

        private static bool _showChat = true;
        private static bool _showEvents = true;

        internal static void Install(UiScope ui)
        {
            _ui = ui;

            _ui?.WhenReady(s =>
            {
                _button = s.Native.TopBar.AddIconButton("research", Tx.T("history.tooltip"), Toggle, 20);
            });

            // The tooltip is re-read when the language changes. The window title is only read when
            // the window is built.
            ModCore.ModCore.Texts.LanguageChanged += () => _button?.SetTooltip(Tx.T("history.tooltip"));

            History.Changed += Redraw;
        }

        internal static void RefreshButton()
        {
            // The button is shown only while the plugin is on.
            _button?.SetVisible(Plugin.On);
        }

        internal static void Toggle()
        {
            // A second toggle closes the window. OnClose then resets the fields, so the next
            // toggle builds a fresh one.
            if (_window != null) { _window.Close(); return; }

            _window = _ui?.Custom.Window(w =>
            {
                w.Title(Tx.T("history.title")).Size(560, 480).Position(40, 40).Draggable()
                 .Closable().Fullscreenable().FullscreenButton();
                w.OnClose(() => { _window = null; _status = null; _text = null; _scroll = null; });

                w.Body.Row(row =>
                {
                    // The null-conditional calls tolerate builders that return null.
                    _all    = row.Button(Tx.T("history.all"), () => Filter(true, true))?.FillWidth();
                    _chat   = row.Button(Tx.T("history.chat"), () => Filter(true, false))?.FillWidth();
                    _events = row.Button(Tx.T("history.events"), () => Filter(false, true))?.FillWidth();
                    row.Button(Tx.T("history.save"), Save)?.FillWidth();
                })?.Height(36);

                _scroll = w.Body.Scroll(s => _text = s.Paragraph(""))?.FillWidth().FillHeight();

                _status = w.Body.Text("");
            });

            // Runs after the build so the saved filter is highlighted and the first content is
            // drawn. If no window was created, Redraw returns early.
            Filter(_showChat, _showEvents);
        }

        private static void Filter(bool chat, bool events)
        {
            _showChat = chat;
            _showEvents = events;
            // Each button offered gives exactly one selected state. None of them sets both filters
            // off.
            _all?.Selected(chat && events);
            _chat?.Selected(chat && !events);
            _events?.Selected(!chat && events);
            Redraw();
        }

        private static void Redraw()
        {
            if (_window == null || _text == null) return;
            _text.Value = History.Render(_showChat, _showEvents, MaxLines);
            if (_status != null) _status.Value = Tx.T("history.status", History.Count, MaxLines);
            _scroll?.ToBottom(); // new messages arrive while the window is open
        }

        private static void Save()
        {
            try
            {
                // Any exception from saving is shown in the status line instead of being thrown.
                var path = History.Save();
                if (_status != null) _status.Value = Tx.T("history.saved", path);
            }
            catch (Exception e)
            {
                if (_status != null) _status.Value = Tx.T("history.failed", e.Message);
            }
        }
    }
}
