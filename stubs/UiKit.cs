// Stand-in for UiKit, the maker's UI library: the game's top bar, its settings page and custom windows,
// kept as a plain tree of elements that stubs/Host prints and clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaNex.UiKit.Custom;
using MelsaNex.UiKit.Native;

namespace MelsaNex.UiKit
{
    public class UiElement
    {
        public string Label = "";
        public bool Visible = true;
        public bool Inline; // prints its children on its own line
        public Action OnClick;
        public readonly List<UiElement> Children = new();

        public virtual string Describe() => Inline ? string.Join(" ", Children.Select(c => c.Describe())) : Label;

        // This element and every visible one below it.
        public IEnumerable<UiElement> Tree() => Visible ? Children.SelectMany(c => c.Tree()).Prepend(this) : [];

        public void Print(Action<string> write, string indent)
        {
            if (!Visible) return;
            foreach (var line in Describe().Split('\n', StringSplitOptions.RemoveEmptyEntries)) write(indent + line);
            if (!Inline) foreach (var child in Children) child.Print(write, indent + "  ");
        }

        protected T Add<T>(T element) where T : UiElement
        {
            Children.Add(element);
            return element;
        }
    }

    public class UiText : UiElement
    {
        public string Value { get => Label; set => Label = value; }
    }

    public class UiButton : UiElement
    {
        private bool _selected;

        public UiButton Selected(bool on) { _selected = on; return this; }
        public UiButton FillWidth() => this;
        public override string Describe() => "[" + Label + (_selected ? "*" : "") + "]";
    }

    public class UiContainer : UiElement
    {
        public UiContainer Row(Action<UiContainer> build) => Build(new UiContainer { Inline = true }, build);
        public UiScroll Scroll(Action<UiScroll> build) => Build(new UiScroll(), build);
        public UiButton Button(string text, Action onClick) => Add(new UiButton { Label = text, OnClick = onClick });
        public UiText Paragraph(string text) => Add(new UiText { Label = text });
        public UiText Text(string text) => Add(new UiText { Label = text });
        public UiContainer Height(int height) => this;

        private T Build<T>(T container, Action<T> build) where T : UiContainer
        {
            build(Add(container));
            return container;
        }
    }

    public sealed class UiScroll : UiContainer
    {
        public UiScroll FillWidth() => this;
        public UiScroll FillHeight() => this;
        public void ToBottom() { }
    }

    // A custom window, which is also its own builder.
    public sealed class UiWindow : UiContainer
    {
        private Action _onClose;

        public UiContainer Body => this;
        public UiWindow Title(string title) { Label = "window: " + title; return this; }
        public UiWindow Size(int width, int height) => this;
        public UiWindow Position(int x, int y) => this;
        public UiWindow Draggable() => this;
        public UiWindow Closable() => this;
        public UiWindow Fullscreenable() => this;
        public UiWindow FullscreenButton() => this;
        public void OnClose(Action onClose) => _onClose = onClose;

        public void Close()
        {
            Screen.Windows.Remove(this);
            _onClose?.Invoke();
        }
    }

    // What the game shows: its top bar, the open windows, and its settings page while that is open.
    public static class Screen
    {
        public static readonly UiElement TopBar = new() { Label = "top bar:" };
        public static readonly List<UiWindow> Windows = new();
        public static UiElement Settings;

        public static IEnumerable<UiElement> Roots => Windows.Prepend(TopBar).Append(Settings).Where(r => r != null);
    }

    public sealed class UiScope
    {
        private static bool _ready;
        private static event Action Ready;

        public UiScope(string id) { }

        public NativeUi Native { get; } = new();
        public CustomUi Custom { get; } = new();

        // Runs now if the game's UI is ready, else once it is.
        public void WhenReady(Action<UiScope> action)
        {
            if (_ready) action(this);
            else Ready += () => action(this);
        }

        // The game has built its UI.
        public static void GameReady()
        {
            _ready = true;
            Ready?.Invoke();
        }
    }
}

namespace MelsaNex.UiKit.Custom
{
    public sealed class CustomUi
    {
        public UiWindow Window(Action<UiWindow> build)
        {
            var window = new UiWindow();
            Screen.Windows.Add(window);
            build(window);
            return window;
        }
    }
}

namespace MelsaNex.UiKit.Native
{
    public sealed class NativeUi
    {
        public TopBar TopBar { get; } = new();
        public NativeSettings Settings { get; } = new();
    }

    public sealed class TopBar
    {
        // The host names a button by its tooltip.
        public TopBarButtonHandle AddIconButton(string icon, string tooltip, Action onClick, int order)
        {
            var button = new TopBarButtonHandle { Label = tooltip, OnClick = onClick };
            Screen.TopBar.Children.Add(button);
            return button;
        }
    }

    public sealed class TopBarButtonHandle : UiButton
    {
        public void SetTooltip(string tooltip) => Label = tooltip;
        public void SetVisible(bool visible) => Visible = visible;
    }

    public enum SettingsPage { Gameplay }

    public sealed class SettingsBlockSpec
    {
        public string Id;
        public SettingsPage Page;
        public string Title;
        public int Order;
        public Action<SettingsBlockHandle> Build;
    }

    public sealed class SettingsBlockHandle : UiElement
    {
        public UiSlider AddSlider(string label, float min, float max, float value, Action<float> onChange, string format, bool wholeNumbers)
            => Add(new UiSlider { Label = label, Max = max, Value = value, OnChange = onChange });

        public void AddInfo(string text) => Add(new UiText { Label = text });

        public void AddButton(string label, string buttonText, Action onClick)
            => Add(new UiElement { Inline = true }).Children.AddRange([new UiText { Label = label }, new UiButton { Label = buttonText, OnClick = onClick }]);
    }

    public sealed class UiSlider : UiElement
    {
        public float Max, Value;
        public Action<float> OnChange;

        public void SetValue(float value) => Value = value;
        public override string Describe() => $"{Label}: {Value} (0..{Max})";
    }

    public sealed class NativeSettings
    {
        private static readonly List<SettingsBlockSpec> Blocks = new();

        // A block replaces the one with its id; an open page is built again.
        public void Add(SettingsBlockSpec spec)
        {
            Blocks.RemoveAll(b => b.Id == spec.Id);
            Blocks.Add(spec);
            if (Screen.Settings != null) Open();
        }

        // The player opens the Gameplay page: each of its blocks is built afresh.
        public static void Open()
        {
            Screen.Settings = new UiElement { Label = "settings:" };
            foreach (var spec in Blocks.Where(b => b.Page == SettingsPage.Gameplay).OrderBy(b => b.Order))
            {
                var block = new SettingsBlockHandle { Label = spec.Title };
                spec.Build(block);
                Screen.Settings.Children.Add(block);
            }
        }
    }
}
