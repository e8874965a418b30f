/*
 * Adds two configurable hotkeys for the build interface: Pickaxe on Q and Burn on X, plus a config
 * switch that lets burning reach the Castle. Postfixes on BuildInterface OnEnable and OnDisable
 * keep the shown interface in _ui. Both keys are enabled only while the plugin is on and _ui is
 * set.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using DiceKingdoms;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using MelsaNex.ModCore;
using MelsaNex.ModCore.Tools;

namespace MelsaNex.Tweaks
{
    internal static partial class BuildHotkeys
    {
        private const int GridBuildings = 264;

        private static ConfigEntry<bool> _burnCastle;

        /// <summary>
        /// Set by Shown and cleared by Hidden. Active returns it unchanged.
        /// </summary>
        private static BuildInterface _ui;
        private static int _selection = -1;

        internal static void Install(ConfigFile config, Patcher patcher)
        {
            _burnCastle = config.Bind("BuildKeys", "BurnCastle", false,
                "The burn key may also burn your Castle (burning a Castle burns every other building; with no Castle left you lose).");

            patcher.Patch(typeof(BuildInterface), nameof(BuildInterface.OnEnable), typeof(BuildHotkeys), null, nameof(Shown));
            patcher.Patch(typeof(BuildInterface), nameof(BuildInterface.OnDisable), typeof(BuildHotkeys), null, nameof(Hidden));

            ModCore.ModCore.Hotkeys.Add(config, "pickaxe", "Pickaxe tool", "Q", Pickaxe, () => Plugin.On && _ui != null);
            ModCore.ModCore.Hotkeys.Add(config, "burn", "Burn the building under the mouse", "X", Burn, () => Plugin.On && _ui != null);
        }

        internal static void Shown(BuildInterface __instance) => _ui = __instance;

        internal static void Hidden(BuildInterface __instance)
        {
            // Pointers are compared, so disabling some other BuildInterface leaves the tracked one
            // in place, and a null on either side changes nothing.
            if (_ui != null && __instance != null && _ui.Pointer == __instance.Pointer) _ui = null;
        }

        private static BuildInterface Active() => _ui;

        private static void Pickaxe()
        {
            // Does nothing when no interface is shown. Any exception from the call is logged
            // rather than thrown back into the hotkey handling.
            try { Active()?._Awake_b__33_0(); }
            catch (Exception e) { Plugin.L.LogWarning("[keys] pickaxe: " + e.Message); }
        }

        /// <summary>
        /// Reads a non-public static field of TilePointer by reflection on every call. If the field
        /// does not exist, GetField returns null and the GetValue call throws.
        /// </summary>
        private static nint SelectionField()
            => (nint)typeof(TilePointer).GetField("NativeFieldInfoPtr_selection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Walks the grid's buildings and decides by the first one whose id matches. It returns
        /// true only if that building's type casts to BuildingTypeCastle, and false when no id
        /// matches.
        /// </summary>
        private static bool IsCastle(IslandGrid grid, int id)
        {
            var buildings = grid.Buildings.GetEnumerator();
            while (buildings.MoveNext())
            {
                var building = buildings.Current;
                if (building.id.value == id)
                    return building.type is not null && building.type.TryCast<BuildingTypeCastle>() is not null;
            }
            return false;
        }
    }
}
