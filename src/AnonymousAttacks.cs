/*
 * While the lobby rule is on and the plugin is enabled, this hides the attacker marker on every
 * player summary and lets CombatStartPrefix skip the scoreboard's combat-start handling. Postfixes
 * on PlayerSummary's OnEnable and OnSyncPhase run Apply each time a summary appears or syncs. Any
 * change of the rule sends every loaded PlayerSummary through the same Apply. Hiding uses a
 * CanvasGroup's alpha and raycast blocking, so the marker's object stays active.
 */
using System;
using DiceKingdoms;
using DiceKingdoms.Interface;
using MelsaNex.ModCore;
using MelsaNex.ModCore.Tools;
using MelsaNex.UiKit;
using UnityEngine;

namespace MelsaNex.Tweaks
{
    internal static class AnonymousAttacks
    {
        /// <summary>
        /// Null until Install runs, which keeps Active false before then.
        /// </summary>
        private static LobbyRule<bool> _rule;
        private static Type _summaryType;

        internal static bool Active => Plugin.On && _rule != null && _rule.Value;

        internal static void Install(Patcher patcher)
        {
            _rule = ModCore.ModCore.Lobby.Rules.Toggle(
                "tweaks.anonymousAttacks",
                "Anonymous attacks",
                defaultValue: false,
                "Hides who is attacking: no attacker flags next to the player names, no attack summaries at the top right of the scoreboard, and every other player's models in one grey colour.");
            // The new value is ignored here because Apply reads Active itself.
            _rule.Changed += _ => RefreshAll();

            patcher.Patch("PlayerSummary", "OnEnable", typeof(AnonymousAttacks), null, nameof(SummaryPostfix));
            patcher.Patch("PlayerSummary", "OnSyncPhase", typeof(AnonymousAttacks), null, nameof(SummaryPostfix));
            patcher.Patch("Scoreboard", "OnCombatStart", typeof(AnonymousAttacks), nameof(CombatStartPrefix), null);
        }

        // While attacks are anonymous, the scoreboard's combat summaries are not built at all.
        internal static bool CombatStartPrefix() => !Active;

        internal static void SummaryPostfix(object __instance)
        {
            // A failure is logged as a warning instead of being thrown into the game's OnEnable or
            // OnSyncPhase.
            try { Apply(__instance); }
            catch (Exception e) { Plugin.L.LogWarning("anonymous attacks: " + e.Message); }
        }

        private static void Apply(object summary)
        {
            // Returns quietly if the summary has no such member, if it is not a Component, or if
            // it has no GameObject.
            if (!Reflect.TryGetMember(summary, "attackerPrefab", out var attacker) || attacker is not Component holder || holder.gameObject == null)
            {
                return;
            }

            var go = holder.gameObject;
            var group = go.GetComponent<CanvasGroup>();
            if (group == null)
            {
                if (!Active) return; // We never hid this one, so the game's own canvas group handling stays untouched.
                group = go.AddComponent<CanvasGroup>();
            }

            // Alpha 0 with raycasts off hides the marker and stops it from taking clicks. Turning
            // the rule off restores alpha 1 with raycasts on.
            group.alpha = Active ? 0f : 1f;
            group.blocksRaycasts = !Active;
        }

        internal static void RefreshAll()
        {
            try
            {
                // A failed lookup leaves the field null, so the next refresh searches again.
                _summaryType ??= GameTypes.Find("PlayerSummary");
                if (_summaryType == null) return;
                // FindObjectsOfTypeAll also returns inactive summaries, so hidden ones are updated
                // before they show again.
                foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.From(_summaryType)))
                    Apply(Reflect.Wrap(_summaryType, Mem.PtrOf(o)));
            }
            catch (Exception e) { Plugin.L.LogWarning("anonymous attacks: refresh failed: " + e.Message); }
        }
    }
}
