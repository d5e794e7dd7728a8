using System;
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace CardSabotage
{
    internal static class SabotageUtil
    {
        /// <summary>
        /// Returns null when no player has that id, for example after a disconnect.
        /// </summary>
        public static Player GetPlayer(int playerId) =>
            PlayerManager.instance.players.Find(p => p.playerID == playerId);

        /// <summary>CardChoice keeps the in-pick player id in its private pickrID field.</summary>
        public static int CurrentPickerId()
        {
            // Read by reflection. Returning -1 on failure matches the "no pick open" value in
            // SabotageState.
            try { return (int)Traverse.Create(CardChoice.instance).Field("pickrID").GetValue(); }
            catch (Exception e) { CardSabotagePlugin.Log($"Could not read CardChoice.pickrID: {e.Message}"); return -1; }
        }
    }

    /// <summary>
    /// Redirects the pick BEFORE it is applied, so the card lands on the recipient
    /// in the first place.
    ///
    /// Two cases:
    ///   - team vote: the card goes to every player on the recipient team.
    ///   - normal sabotage: the card goes to the recipient player instead of the picker.
    /// </summary>
    [HarmonyPatch(typeof(ApplyCardStats), "Pick")]
    internal static class ApplyCardStatsPickPatch
    {
        /// <summary>
        /// Changing the ref arguments changes what the original Pick receives, so the card lands on
        /// the recipient from the start.
        /// </summary>
        private static void Prefix(ref int pickerID, ref PickerType pickerType)
        {
            if (!SabotageState.Active || !SabotageState.PickInProgress) return;
            if (pickerType != PickerType.Player) return;                     // AI picks are vanilla
            // Only the pick of the currently open plan slot is redirected.
            if (pickerID != SabotageState.CurrentPickerId) return;

            if (SabotageState.RecipientIsTeam)
            {
                // In a team-vote round the card belongs to the whole recipient team,
                // not to the player who happened to lock the vote in.
                CardSabotagePlugin.Log($"Team vote card from picker {pickerID} goes to every player on team {SabotageState.CurrentRecipientId}");
                // In a team vote the recipient id is a team id, and PickerType.Team makes the game
                // treat it as one.
                pickerID = SabotageState.CurrentRecipientId;
                pickerType = PickerType.Team;
                return;
            }

            if (SabotageState.CurrentRecipientId == SabotageState.CurrentPickerId) return;  // picking for yourself is vanilla

            var recipient = SabotageUtil.GetPlayer(SabotageState.CurrentRecipientId);
            // If the recipient has left, the card stays with the picker.
            if (recipient == null) return;

            // Redirect the apply step by handing it the recipient's player id.
            CardSabotagePlugin.Log($"Redirecting card from picker {pickerID} to recipient {recipient.playerID}");
            pickerID = recipient.playerID;
        }
    }

    /// <summary>
    /// While a sabotage plan takes over the pick phase, the game's own calls to
    /// show the cards are suppressed; only the picks this mod runs itself show them.
    /// </summary>
    [HarmonyPatch(typeof(CardChoiceVisuals), nameof(CardChoiceVisuals.Show))]
    internal static class CardChoiceVisualsShowPatch
    {
        // Our own picks (RunningOwnPicks) must always be shown; otherwise the game's
        // calls only go through when no plan takes over the phase.
        private static bool Prefix() => SabotageState.RunningOwnPicks || !SabotageState.TakesOverPhase;
    }

    [HarmonyPatch(typeof(CardChoice), nameof(CardChoice.DoPick))]
    internal static class CardChoiceDoPickPatch
    {
        /// <summary>
        /// Harmony binds __2 to DoPick's third argument, the picker type. Setting __result and
        /// returning false replaces the game's coroutine with this one.
        /// </summary>
        private static bool Prefix(PickerType __2, ref IEnumerator __result)
        {
            if (SabotageState.RunningOwnPicks) return true;     // our own recursive calls go through
            if (__2 != PickerType.Player) return true;          // AI picks untouched
            if (!SabotageState.TakesOverPhase) return true;     // nothing planned, vanilla

            if (SabotageState.PhaseHandled)
            {
                // The phase is already running under our plan: further picks do nothing.
                __result = Empty();
                return false;
            }
            // Set before RunPlan is handed back, so the game's further DoPick calls in this phase
            // get the empty coroutine.
            SabotageState.PhaseHandled = true;

            // The first pick of the phase runs the whole plan instead.
            __result = RunPlan();
            return false;
        }

        /// <summary>
        /// Runs the pick phase under our control, one pick at a time.
        /// The DoPick prefix lets each recursive call through to the real game
        /// method, so every original step still happens for each individual pick.
        /// </summary>
        private static IEnumerator RunPlan()
        {
            // Lets the nested DoPick and Show calls below reach the game's own code.
            SabotageState.RunningOwnPicks = true;
            try
            {
                // Iterates over a copy, because ResetPickPhase or SetAssignments can clear Plan
                // while this coroutine waits, which would break a foreach over the list itself.
                foreach (var slot in SabotageState.Plan.ToArray())
                {
                    if (slot.Skip) continue;                // skipped slot: no pick at all

                    if (SabotageState.TeamVote)
                    {
                        CardSabotagePlugin.Log($"Team vote: team {slot.PickerId} votes on a card for team {slot.RecipientId}");
                        // Here the ids are team ids, not player ids.
                        yield return TeamVoteController.Run(slot.PickerId, slot.RecipientId);
                        yield return new WaitForSecondsRealtime(0.3f);
                        continue;
                    }

                    if (SabotageUtil.GetPlayer(slot.PickerId) == null) continue;   // disconnected mid-pick

                    // Must be set before DoPick, because the ApplyCardStats prefix compares
                    // against these values when the card is applied.
                    SabotageState.CurrentPickerId = slot.PickerId;
                    SabotageState.CurrentRecipientId = slot.RecipientId;
                    SabotageState.PickInProgress = true;
                    CardSabotagePlugin.Log($"Sabotage pick: player {slot.PickerId} picks for player {slot.RecipientId}");

                    // Show the cards to the picker before the pick starts.
                    CardChoiceVisuals.instance.Show(slot.PickerId, true);
                    yield return CardChoice.instance.DoPick(1, slot.PickerId, PickerType.Player);
                    yield return new WaitForSecondsRealtime(0.3f);

                    // Cleared between slots, so a pick outside an open slot is never redirected.
                    SabotageState.PickInProgress = false;
                    SabotageState.CurrentPickerId = -1;
                    SabotageState.CurrentRecipientId = -1;
                }
            }
            finally
            {
                // finally runs when the enumerator finishes or is disposed, so these flags don't
                // stay set.
                SabotageState.RunningOwnPicks = false;
                SabotageState.PickInProgress = false;
            }
        }

        private static IEnumerator Empty()
        {
            yield break;
        }
    }

    /// <summary>
    /// While a team vote is open, a player's own card selection is swallowed:
    /// the vote decides the card.
    /// </summary>
    [HarmonyPatch(typeof(CardChoice), "DoPlayerSelect")]
    internal static class CardChoiceDoPlayerSelectPatch
    {
        /// <summary>
        /// Returning false skips the game's own selection while a vote session exists.
        /// </summary>
        private static bool Prefix() => TeamVoteController.Session == null;
    }
}
