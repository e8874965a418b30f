// Stand-in for ModCore, the maker's shared library: lobby rules, hotkeys, language changes, and the tools
// (Patcher, Reflect, Mem, GameTypes). Patching hands on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Il2CppInterop.Runtime;

namespace MelsaNex.ModCore
{
    public static class ModCore
    {
        public static Lobby Lobby { get; } = new();
        public static Hotkeys Hotkeys { get; } = new();
        public static Texts Texts { get; } = new();
    }

    public sealed class Lobby
    {
        public LobbyRules Rules { get; } = new();
    }

    public sealed class LobbyRules
    {
        private readonly Dictionary<string, LobbyRule<bool>> _rules = new();

        public LobbyRule<bool> Toggle(string id, string name, bool defaultValue, string description)
            => _rules[id] = new LobbyRule<bool>(defaultValue);

        // The lobby's host looks a rule up by its id to switch it.
        public LobbyRule<bool> this[string id] => _rules.TryGetValue(id, out var r) ? r : null;
    }

    public sealed class LobbyRule<T>
    {
        private T _value;

        internal LobbyRule(T value) => _value = value;

        public event Action<T> Changed;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                Changed?.Invoke(value);
            }
        }
    }

    public sealed class Hotkeys
    {
        private readonly List<(ConfigEntry<string> Key, Action Action, Func<bool> Condition)> _keys = new();

        // The key is kept in the config file's Hotkeys section under the id, so the player can change it.
        public void Add(ConfigFile config, string id, string name, string defaultKey, Action action, Func<bool> condition)
            => _keys.Add((config.Bind("Hotkeys", id, defaultKey, name), action, condition));

        // The game's input: a key went down this frame.
        public void Press(string key)
        {
            foreach (var k in _keys)
                if (string.Equals(k.Key.Value, key, StringComparison.OrdinalIgnoreCase) && k.Condition()) k.Action();
        }
    }

    public sealed class Texts
    {
        public event Action LanguageChanged;

        // The game switched its language to this code.
        public void SetLanguage(string code) => LanguageChanged?.Invoke();
    }
}

namespace MelsaNex.ModCore.Tools
{
    public sealed class Patcher
    {
        private readonly Harmony _harmony;

        public Patcher(string id) => _harmony = new Harmony(id);

        public void Patch(string typeName, string method, Type patches, string prefix, string postfix)
            => Patch(GameTypes.Find(typeName) ?? throw new ArgumentException("no game type " + typeName), method, patches, prefix, postfix);

        public void Patch(Type type, string method, Type patches, string prefix, string postfix)
            => _harmony.Patch(AccessTools.Method(type, method),
                prefix == null ? null : new HarmonyMethod(AccessTools.Method(patches, prefix)),
                postfix == null ? null : new HarmonyMethod(AccessTools.Method(patches, postfix)));
    }

    public static class GameTypes
    {
        // A game type by its short name, in any of the game's namespaces.
        public static Type Find(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                try
                {
                    foreach (var type in assembly.GetExportedTypes())
                        if (type.Name == name && type.Namespace != null && type.Namespace.StartsWith("DiceKingdoms")) return type;
                }
                catch (Exception) { } // an assembly whose dependencies are missing holds no game types
            }
            return null;
        }
    }

    public static class Mem
    {
        public static IntPtr PtrOf(object o) => IL2CPP.PointerOf(o);
    }

    // Game fields and properties by name, as Il2CppInterop shows them.
    public static class Reflect
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Wrap(Type type, IntPtr ptr)
        {
            var o = IL2CPP.ObjectAt(ptr);
            return type.IsInstanceOfType(o) ? o : null;
        }

        public static bool TryGetMember(object o, string name, out object value)
        {
            var member = Member(o, name);
            value = member is FieldInfo f ? f.GetValue(o) : (member as PropertyInfo)?.GetValue(o);
            return member != null;
        }

        public static bool TrySetMember(object o, string name, object value)
        {
            var member = Member(o, name);
            if (member is FieldInfo f) f.SetValue(o, Convert.ChangeType(value, f.FieldType));
            else if (member is PropertyInfo p) p.SetValue(o, Convert.ChangeType(value, p.PropertyType));
            return member != null;
        }

        private static MemberInfo Member(object o, string name)
            => o?.GetType().GetMember(name, Any).FirstOrDefault(m => m is FieldInfo or PropertyInfo);

        public static object Call(object o, string method) => o.GetType().GetMethod(method, Any, Type.EmptyTypes).Invoke(o, null);
    }
}
