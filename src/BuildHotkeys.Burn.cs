using System;
using Il2CppInterop.Runtime;
using MelsaNex.ModCore.Tools;

namespace MelsaNex.Tweaks
{
    internal static partial class BuildHotkeys
    {
        // Burns the building under the mouse. A Castle burns only when BurnCastle allows it.
        private static unsafe void Burn()
        {
            try
            {
                var ui = Active();
                if (ui == null) return;
                // TilePointer.selection is read through its native field handle, as Il2CppInterop code does.
                fixed (int* selection = &_selection)
                    IL2CPP.il2cpp_field_get_value(Mem.PtrOf(ui.tilePointer), SelectionField(), selection);
                if (_selection < 0) return; // nothing under the mouse
                if (IsCastle(ui.grid, _selection) && !_burnCastle.Value) return;
                ui.grid.BurnBuilding(_selection);
            }
            catch (Exception e) { Plugin.L.LogWarning("[keys] burn: " + e.Message); }
        }
    }
}
