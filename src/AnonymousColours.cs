using System;
using System.Collections.Generic;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using MelsaNex.ModCore.Tools;
using UnityEngine;

namespace MelsaNex.Tweaks
{
    // Hides whose dice are attacking by painting every other player's dice in one grey colour.
    internal static partial class AnonymousColours
    {
        internal static void Install(Patcher patcher)
        {
            patcher.Patch(typeof(ColoredPaperOverrides), nameof(ColoredPaperOverrides.SetColorPalette), typeof(AnonymousColours), nameof(PalettePrefix), null);
            patcher.Patch(typeof(ColoredPaperOverrides), nameof(ColoredPaperOverrides.SlowSetColorPalette), typeof(AnonymousColours), nameof(PalettePrefix), null);
        }

        /// <summary>
        /// Palettes are compared by native pointer rather than by wrapper object.
        /// </summary>
        private static readonly HashSet<nint> PlayerPalettes = new();

        private static bool IsPlayerPalette(Texture t)
        {
            // While no PlayerColors is loaded, the set stays empty and the scan repeats on every
            // call. Once anything is found, it is never scanned again.
            if (PlayerPalettes.Count == 0) // Lazy, so the count above doubles as "collected already".
            {
                foreach (var colors in Resources.FindObjectsOfTypeAll<PlayerColors>())
                    foreach (var color in colors.Colors)
                        if (color?.CustomColorPalette != null) PlayerPalettes.Add(color.CustomColorPalette.Pointer);
            }

            return PlayerPalettes.Contains(t.Pointer);
        }

        // The last grey palette, reused for as long as its source stays the same.
        private static Texture2D _grey;
        /// <summary>
        /// The native pointer of the source that _grey was made from.
        /// </summary>
        private static nint _greyOf;

        private static Texture2D Grey(Texture2D source)
        {
            // Only one grey palette is cached. Alternating between two sources rebuilds it every
            // time.
            if (_grey != null && _greyOf == source.Pointer) return _grey;

            // The source has to be read through the GPU.
            var temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.sRGB);
            // ReadPixels reads from RenderTexture.active, so the previous target is saved here and
            // restored after the read.
            var prev = RenderTexture.active;
            Graphics.Blit(source, temp);
            RenderTexture.active = temp;
            var copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false)
            {
                filterMode = source.filterMode,
                wrapMode = source.wrapMode,
            };
            copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            RenderTexture.active = prev;
            // The temporary texture is released only after ReadPixels has copied from it.
            RenderTexture.ReleaseTemporary(temp);

            var pixels = copy.GetPixels32();
            for (var i = 0; i < pixels.Length; i++)
            {
                // The luma weights add up to 1, so the result stays within 0..255. For example,
                // (200, 100, 50) gives 60 + 59 + 5.5 = 124.5, stored as 124. Alpha is kept.
                var v = (byte)Math.Clamp((int)(0.30f * pixels[i].r + 0.59f * pixels[i].g + 0.11f * pixels[i].b), 0, 255);
                pixels[i] = new Color32(v, v, v, pixels[i].a);
            }
            copy.SetPixels32(pixels);
            // Uploads without mipmaps and makes the texture no longer readable, which drops its
            // CPU-side copy.
            copy.Apply(false, true);

            // The previous grey is not destroyed: models painted with it still show it.
            _grey = copy;
            _greyOf = source.Pointer;
            return _grey;
        }
    }
}
