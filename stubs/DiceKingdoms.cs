// Stand-in for the game's own types: plain classes with the members that the plug-in and stubs/Host touch.
// Methods that the plug-in patches are kept out of line so that the patches take hold.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using DiceKingdoms.Game;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace DiceKingdoms.Interface
{
    public sealed class LocalizedString
    {
        private readonly string _text;

        public LocalizedString(string text) => _text = text;

        public string Render() => _text;
    }

    public sealed class LogMessage
    {
        public float creationTime;
        public LocalizedString Message;
    }

    public sealed class MessageUI : MonoBehaviour
    {
        public float displayDuration;
    }

    // The message prefabs are assets that every match's UI shares.
    public sealed class ChatInterface : MonoBehaviour
    {
        private static readonly MessageUI Prefab = new() { displayDuration = 10f };
        public int maximumMessages = 5;
        public MessageUI messagePrefab = Prefab;

        [MethodImpl(MethodImplOptions.NoInlining)] public void Awake() { }
        [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() { }
        [MethodImpl(MethodImplOptions.NoInlining)] public void Add(LogMessage message) { }
    }

    public sealed class LogInterface : MonoBehaviour
    {
        private static readonly MessageUI Prefab = new() { displayDuration = 6f };
        public int maximumMessages = 8;
        public MessageUI messagePrefab = Prefab;

        [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() { }
        [MethodImpl(MethodImplOptions.NoInlining)] public void Add(LogMessage message) { }
    }

    public sealed class PlayerSummary : MonoBehaviour
    {
        public Component attackerPrefab = new GameObject("attacker").AddComponent<MonoBehaviour>();

        [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() { }
        [MethodImpl(MethodImplOptions.NoInlining)] public void OnSyncPhase() { }
    }

    public sealed class Scoreboard : MonoBehaviour
    {
        public int combatSummaries;

        [MethodImpl(MethodImplOptions.NoInlining)] public void OnCombatStart() => combatSummaries++;
    }

    public sealed class TilePointer : MonoBehaviour
    {
        /// <summary>
        /// The handle is looked up here from the managed type through reflection. In
        /// Il2CppInterop's generated classes, it is looked up from the class's native pointer and
        /// the field name.
        /// </summary>
        private static readonly System.IntPtr NativeFieldInfoPtr_selection = IL2CPP.GetIl2CppField(typeof(TilePointer), nameof(selection));

        // The id of the building under the mouse; -1 over none.
        public int selection = -1;
    }

    public sealed class BuildInterface : MonoBehaviour
    {
        public string tool = "build";
        public IslandGrid grid = new();
        public TilePointer tilePointer = new();

        // The interface opens with its build tool.
        [MethodImpl(MethodImplOptions.NoInlining)] public void OnEnable() => tool = "build";
        [MethodImpl(MethodImplOptions.NoInlining)] public void OnDisable() { }

        // The pickaxe button's click handler.
        public void _Awake_b__33_0() => tool = "pickaxe";
    }
}

namespace DiceKingdoms.Game
{
    public sealed class PlayerColor
    {
        public Texture2D CustomColorPalette;
    }

    public sealed class PlayerColors : Object
    {
        public Il2CppReferenceArray<PlayerColor> Colors = new();
    }

    // A model painted in a player's colours.
    public sealed class ColoredPaperOverrides : MonoBehaviour
    {
        public bool isLocalPlayer;
        public Texture2D palette;

        [MethodImpl(MethodImplOptions.NoInlining)] public void SetColorPalette(Texture2D palette) => this.palette = palette;
        [MethodImpl(MethodImplOptions.NoInlining)] public void SlowSetColorPalette(Texture2D palette) => this.palette = palette;
    }

    public class BuildingType : Il2CppObjectBase
    {
    }

    public sealed class BuildingTypeCastle : BuildingType
    {
    }

    public struct BuildingId
    {
        public int value;
    }

    public sealed class Building
    {
        public BuildingId id;
        public BuildingType type;
        public bool onFire;
    }

    public sealed class IslandGrid : Il2CppObjectBase
    {
        public List<Building> Buildings = new();

        public void BurnBuilding(int id)
        {
            foreach (var building in Buildings)
                if (building.id.value == id) { building.onFire = true; return; }
        }
    }
}
