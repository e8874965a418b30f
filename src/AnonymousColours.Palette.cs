using DiceKingdoms.Game;
using UnityEngine;

namespace MelsaNex.Tweaks
{
    internal static partial class AnonymousColours
    {
        // Runs before the game paints a model: while attacks are anonymous, another player's palette is
        // swapped for its grey copy. The local player's own models keep their colours.
        internal static void PalettePrefix(ColoredPaperOverrides __instance, ref Texture2D palette)
        {
            try
            {
                if (AnonymousAttacks.Active && palette != null && !__instance.isLocalPlayer && IsPlayerPalette(palette))
                    palette = Grey(palette);
            }
            catch (System.Exception e) { Plugin.L.LogWarning("anonymous colours: " + e.Message); }
        }
    }
}
