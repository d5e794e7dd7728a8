using System.Collections.Generic;
using System.Linq;

namespace CardSabotage
{
    /// <summary>
    /// One participant of the planning: a player, or a whole team in a team vote.
    /// </summary>
    public struct Contestant
    {
        /// <summary>
        /// In a team vote this holds the team id, the same value as TeamId.
        /// </summary>
        public int PlayerId;
        public int TeamId;
        /// <summary>Whether this contestant's team won the last round.</summary>
        public bool WonRound;

        public Contestant(int playerId, int teamId, bool wonRound)
        {
            PlayerId = playerId;
            TeamId = teamId;
            WonRound = wonRound;
        }
    }

    /// <summary>
    /// Who-picks-for-whom, as pure data, with no game or network state involved.
    /// </summary>
    public static class SabotagePlanner
    {
        /// <summary>
        /// Decide, for every contestant, whose card they pick this round.
        /// Returns an empty plan when the mode is Off or fewer than two contestants take part.
        /// </summary>
        public static List<PickAssignment> Plan(SabotageMode mode, IList<Contestant> players,
            bool everyoneReceivesCard, System.Random rng)
        {
            var result = new List<PickAssignment>();
            // An empty plan makes TakesOverPhase false, so picking stays vanilla.
            if (mode == SabotageMode.Off || players == null || players.Count < 2) return result;

            // Sorting by id makes the pairings depend only on the ids, not on list order; only
            // Sabotage Everyone adds randomness.
            var ordered  = players.OrderBy(p => p.PlayerId).ToList();
            // If no team's round total rose, winners is empty, and the revenge and Loser's Choice
            // modes plan nothing.
            var winners  = ordered.Where(p => p.WonRound).ToList();
            var losers   = ordered.Where(p => !p.WonRound).ToList();

            switch (mode)
            {
                case SabotageMode.SwapPicks:
                    foreach (var kv in SwapTargets(ordered))
                        result.Add(new PickAssignment { PickerId = kv.Key, RecipientId = kv.Value });
                    break;

                case SabotageMode.SabotageEveryone:
                    foreach (var kv in RandomTargets(ordered, rng))
                        result.Add(new PickAssignment { PickerId = kv.Key, RecipientId = kv.Value });
                    break;

                case SabotageMode.WinnersRevenge:
                    AddRevenge(result, ordered, winners, losers, everyoneReceivesCard);
                    break;

                case SabotageMode.LosersRevenge:
                    // The same rule as Winner's Revenge, with the roles reversed.
                    AddRevenge(result, ordered, losers, winners, everyoneReceivesCard);
                    break;

                case SabotageMode.LosersChoice:
                    AddLosersChoice(result, losers, winners, everyoneReceivesCard);
                    break;
            }
            return result;
        }

        private static void AddRevenge(List<PickAssignment> result, List<Contestant> everyone,
            List<Contestant> pickers, List<Contestant> victims, bool everyoneReceivesCard)
        {
            // Without both sides there is no one to sabotage, so nothing is added and the phase
            // stays vanilla.
            if (pickers.Count == 0 || victims.Count == 0) return;

            var pickerIds = new HashSet<int>(pickers.Select(p => p.PlayerId));
            // Victims are assigned round-robin. Example: pickers A and B with victims X, Y and Z
            // give A→X and B→Y; Z is not a picker, so it only gets its own self-pick slot. With a
            // single victim, every picker picks for that victim.
            for (int i = 0; i < pickers.Count; i++)
                result.Add(new PickAssignment
                {
                    PickerId = pickers[i].PlayerId,
                    RecipientId = victims[i % victims.Count].PlayerId,
                });

            // Everyone else picks for themselves, unless that slot is skipped.
            foreach (var p in everyone)
                if (!pickerIds.Contains(p.PlayerId))
                    result.Add(new PickAssignment { PickerId = p.PlayerId, RecipientId = p.PlayerId, Skip = !everyoneReceivesCard });
        }

        /// <summary>
        /// Loser's Choice: each loser picks twice, first for themselves and then for
        /// a winner (winners are assigned round-robin). Every winner also gets a
        /// self-pick slot, which is skipped unless everyone receives a card.
        /// </summary>
        private static void AddLosersChoice(List<PickAssignment> result, List<Contestant> losers,
            List<Contestant> winners, bool everyoneReceivesCard)
        {
            if (losers.Count == 0 || winners.Count == 0) return;

            // The loser's own pick, then the pick for a winner.
            for (int i = 0; i < losers.Count; i++)
            {
                int lid = losers[i].PlayerId;
                // The self pick comes first. Example: losers L1 and L2 with winner W give L1→L1,
                // L1→W, L2→L2, L2→W.
                result.Add(new PickAssignment { PickerId = lid, RecipientId = lid });
                result.Add(new PickAssignment { PickerId = lid, RecipientId = winners[i % winners.Count].PlayerId });
            }

            // Every winner's own pick.
            foreach (var w in winners)
                result.Add(new PickAssignment { PickerId = w.PlayerId, RecipientId = w.PlayerId, Skip = !everyoneReceivesCard });
        }

        /// <summary>
        /// Pair consecutive players in a ring. If every player is on a different
        /// team this is plain Swap Picks; with teams, each player picks for a
        /// player of another team, round-robin by their rank within their own team.
        /// </summary>
        public static Dictionary<int, int> SwapTargets(List<Contestant> ordered)
        {
            var result = new Dictionary<int, int>();
            // True when every player is on their own team.
            bool noTeams = ordered.Select(p => p.TeamId).Distinct().Count() == ordered.Count;

            for (int i = 0; i < ordered.Count; i++)
            {
                var p = ordered[i];
                if (noTeams)
                {
                    // Forms a ring in id order: 0→1, 1→2, 2→0. With two players they simply swap.
                    result[p.PlayerId] = ordered[(i + 1) % ordered.Count].PlayerId;
                    continue;
                }

                // Round-robin over the players of other teams.
                var otherTeams = ordered.Where(o => o.TeamId != p.TeamId).ToList();
                // If everyone is on one team, the player picks for themselves.
                if (otherTeams.Count == 0) { result[p.PlayerId] = p.PlayerId; continue; }

                // The player's rank within their own team selects the target among the other
                // teams' players. Example: team A {1,3} and team B {2,4} give 1→2, 3→4, 2→1, 4→3.
                int rank = ordered.Where(o => o.TeamId == p.TeamId).ToList().FindIndex(o => o.PlayerId == p.PlayerId);
                result[p.PlayerId] = otherTeams[rank % otherTeams.Count].PlayerId;
            }
            return result;
        }

        /// <summary>
        /// Random pairing in which nobody picks for their own team; falls back to
        /// SwapTargets when no such shuffle is found.
        /// </summary>
        public static Dictionary<int, int> RandomTargets(List<Contestant> ordered, System.Random rng)
        {
            // Tries up to 64 random permutations. The same-team test also rules out picking for
            // yourself.
            for (int attempt = 0; attempt < 64; attempt++)
            {
                // Uses random sort keys; OrderBy is stable, so equal keys keep id order.
                var shuffled = ordered.OrderBy(_ => rng.Next()).ToList();
                var result = new Dictionary<int, int>();
                bool ok = true;

                for (int i = 0; i < ordered.Count; i++)
                {
                    // Never let anyone be handed a card by someone on their own team.
                    if (ordered[i].TeamId == shuffled[i].TeamId) { ok = false; break; }
                    result[ordered[i].PlayerId] = shuffled[i].PlayerId;
                }
                if (ok) return result;
            }
            // A deterministic fallback. When all players share one team every attempt fails, and
            // this gives self-picks.
            return SwapTargets(ordered);
        }
    }
}
