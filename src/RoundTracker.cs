using System.Collections.Generic;
using System.Linq;
using UnboundLib.GameModes;
using UnityEngine;

namespace CardSabotage
{
    /// <summary>
    /// Works out who won the last round from the teams' round scores.
    ///
    /// At the end of every pick phase each team's round total is stored
    /// (Snapshot); the store is cleared at game start (Reset). When the next
    /// pick phase starts, a team whose total went up since the snapshot is the
    /// team that won, and everyone on it counts as having won (several players
    /// can win one round in team deathmatch).
    /// </summary>
    internal static class RoundTracker
    {
        /// <summary>
        /// Maps a team id to that team's round total at the last snapshot.
        /// </summary>
        private static readonly Dictionary<int, int> lastRounds = new Dictionary<int, int>();

        public static void Reset(IGameModeHandler gm) => lastRounds.Clear();

        /// <summary>Stores every team's current round total.</summary>
        public static void Snapshot(IGameModeHandler gm)
        {
            lastRounds.Clear();
            foreach (int teamId in TeamIds())
                lastRounds[teamId] = RoundsOf(gm, teamId);
        }

        /// <summary>
        /// Every player becomes a contestant. Only players on a team that improved its
        /// round score since the last snapshot are marked as winners.
        /// </summary>
        public static List<Contestant> BuildContestants(IGameModeHandler gm)
        {
            var winningTeams = new HashSet<int>();
            foreach (int teamId in TeamIds())
            {
                // A team missing from the snapshot counts as 0 before. After Reset, any team with
                // a round already won therefore counts as a winner. Example: snapshot 2, now 3, so
                // that team won.
                lastRounds.TryGetValue(teamId, out int before);
                if (RoundsOf(gm, teamId) > before) winningTeams.Add(teamId);
            }

            // WonRound is decided per team, so every teammate on a winning team is a winner.
            return PlayerManager.instance.players
                .Select(p => new Contestant(p.playerID, p.teamID, winningTeams.Contains(p.teamID)))
                .ToList();
        }

        private static IEnumerable<int> TeamIds() => PlayerManager.instance.players.Select(p => p.teamID).Distinct();

        private static int RoundsOf(IGameModeHandler gm, int teamId) => gm.GetTeamScore(teamId).rounds;
    }
}
