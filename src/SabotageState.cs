using System.Collections.Generic;

namespace CardSabotage
{
    /// <summary>
    /// One slot of the plan; a single picker can own several slots, as in Loser's Choice.
    /// </summary>
    public struct PickAssignment
    {
        /// <summary>The player who physically gets to choose the card.</summary>
        public int PickerId;
        /// <summary>The player the chosen card is applied to.</summary>
        public int RecipientId;
        /// <summary>
        /// True when this slot gets no pick at all.
        /// </summary>
        public bool Skip;
    }

    public static class SabotageState
    {
        /// <summary>The handler's mode. Off for vanilla lobbies.</summary>
        public static SabotageMode Mode = SabotageMode.Off;
        /// <summary>Team Deathmatch variant: every teammate votes on one card per team.</summary>
        public static bool TeamVote = false;

        /// <summary>Revenge modes only: do the players who aren't picking for someone else still pick for themselves?</summary>
        public static bool EveryoneReceivesCard = false;

        /// <summary>What each player picks for THIS round, keyed by the picker's player id.</summary>
        private static readonly Dictionary<int, PickAssignment> byPicker = new Dictionary<int, PickAssignment>();
        /// <summary>
        /// The order of Plan is the order in which RunPlan runs the picks.
        /// </summary>
        public static readonly List<PickAssignment> Plan = new List<PickAssignment>();
        /// <summary>
        /// Set by SetAssignments and cleared by ResetPickPhase; clients wait on it at pick start.
        /// </summary>
        public static bool AssignmentsReady;

        /// <summary>
        /// Whether a sabotage plan is actually in effect this round.
        /// An empty plan (for instance because fewer than two players are in the lobby)
        /// must not suppress the ordinary pick behaviour, so it is not simply "Mode is
        /// not Off".
        /// </summary>
        public static bool TakesOverPhase
        {
            get { return Active && AssignmentsReady && Plan.Count > 0; }
        }

        /// <summary>Set once per pick phase, by the first DoPick prefix of that phase.</summary>
        public static bool PhaseHandled;

        /// <summary>True while WE are running the DoPick loop, so our own recursive
        /// calls are allowed through to the real game method.</summary>
        public static bool RunningOwnPicks;

        /// <summary>
        /// True only while a (picker -> recipient) pick of the plan is open.
        /// ApplyCardStatsPickPatch only redirects cards while this is set.
        /// </summary>
        public static bool PickInProgress;

        public static void SetAssignments(IList<PickAssignment> list)
        {
            byPicker.Clear();
            Plan.Clear();
            foreach (var a in list)
            {
                // byPicker keeps only the last assignment for a repeated picker id, while Plan keeps
                // all of them. For a Loser's Choice loser, TryGet returns the pick for the winner.
                byPicker[a.PickerId] = a;
                Plan.Add(a);
            }
            // A new plan re-arms the first DoPick of the phase.
            PhaseHandled = false;
            AssignmentsReady = true;
        }

        public static bool TryGet(int pickerId, out PickAssignment assignment)
        {
            return byPicker.TryGetValue(pickerId, out assignment);
        }

        public static bool ShouldSkip(int pickerId)
        {
            // False whenever no plan is ready, so nothing is skipped before the plan arrives.
            return Active && AssignmentsReady
                && byPicker.TryGetValue(pickerId, out var a) && a.Skip;
        }

        /// <summary>
        /// -1 means no pick is open.
        /// </summary>
        public static int CurrentPickerId = -1;
        public static int CurrentRecipientId = -1;

        /// <summary>
        /// Runs at game start and at every pick end, so no flag carries over into the next phase.
        /// </summary>
        public static void ResetPickPhase()
        {
            byPicker.Clear();
            Plan.Clear();
            AssignmentsReady = false;
            PhaseHandled = false;
            RunningOwnPicks = false;
            PickInProgress = false;
            RecipientIsTeam = false;
            TeamVoteController.ClearPending();
            CurrentPickerId = -1;
            CurrentRecipientId = -1;
        }

        public static bool Active { get { return Mode != SabotageMode.Off; } }

        /// <summary>
        /// True while the open pick is a team vote: the card is being handed to a
        /// whole team, not to one player. ApplyCardStatsPickPatch reads this to give
        /// the card to the team as a PickerType.Team pick, instead of applying it to
        /// whoever locked the vote in.
        /// </summary>
        public static bool RecipientIsTeam;
    }
}
