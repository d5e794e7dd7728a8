/*
 * Unit tests for SabotagePlanner.Plan and the mapping between handler ids and modes. Each case
 * builds contestants and reduces the plan to (picker, recipient, skip) triples so the whole plan
 * can be compared in order. A shared Random seeded with 1 keeps the results repeatable. The
 * assembly attribute turns off parallel test runs for every test class, including the ones that
 * share static plug-in state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardSabotage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PlannerTests
    {
        /// <summary>
        /// A single seeded generator shared by every call. Random results therefore depend on the
        /// order in which tests run.
        /// </summary>
        private static readonly Random rng = new Random(1);

        /// <summary>Contestants as (player, team, won) triples.</summary>
        private static List<Contestant> Players(params (int id, int team, bool won)[] players) =>
            players.Select(p => new Contestant(p.id, p.team, p.won)).ToList();

        private static (int, int, bool)[] Plan(SabotageMode mode, List<Contestant> players, bool bothPick = false) =>
            SabotagePlanner.Plan(mode, players, bothPick, rng).Select(a => (a.PickerId, a.RecipientId, a.Skip)).ToArray();

        [Fact]
        public void SwapPicks_forms_a_ring_and_with_teams_picks_by_rank()
        {
            // The input order is scrambled, yet the plan comes out ordered by player id. Each
            // player picks for the next id, and the last wraps around to the first: 0→1, 1→2, 2→0.
            // With two teams of two, the first member of team 0 pairs with the first of team 1,
            // and likewise for the second members: 1↔2 and 3↔4.
            Assert.Equal(new[] { (0, 1, false), (1, 2, false), (2, 0, false) },
                Plan(SabotageMode.SwapPicks, Players((2, 2, false), (0, 0, true), (1, 1, false))));
            Assert.Equal(new[] { (1, 2, false), (2, 1, false), (3, 4, false), (4, 3, false) },
                Plan(SabotageMode.SwapPicks, Players((1, 0, true), (2, 1, false), (3, 0, true), (4, 1, false))));
        }

        [Fact]
        public void Revenge_modes_skip_the_others_own_pick_unless_both_players_pick()
        {
            var players = Players((0, 0, true), (1, 1, false), (2, 2, false));
            // With team 0 winning, winner 0 picks for loser 1. Losers 1 and 2 keep slots for their
            // own picks, marked as skipped; with both-pick on, the same slots become real picks.
            Assert.Equal(new[] { (0, 1, false), (1, 1, true), (2, 2, true) }, Plan(SabotageMode.WinnersRevenge, players));
            Assert.Equal(new[] { (0, 1, false), (1, 1, false), (2, 2, false) }, Plan(SabotageMode.WinnersRevenge, players, true));
            // Reversed: each loser picks for winner 0, and the winner's own pick is the skipped
            // slot.
            Assert.Equal(new[] { (1, 0, false), (2, 0, false), (0, 0, true) }, Plan(SabotageMode.LosersRevenge, players));
            Assert.Equal(new[] { (1, 0, false), (2, 0, false), (0, 0, false) }, Plan(SabotageMode.LosersRevenge, players, true));
        }

        [Fact]
        public void LosersChoice_picks_own_card_first_and_skips_the_winners_unless_both_players_pick()
        {
            var players = Players((0, 0, true), (1, 1, false), (2, 2, false));
            // Each loser first picks their own card and then picks one for winner 0. The winner's
            // own slot comes last and is skipped, or becomes a real pick with both-pick on.
            Assert.Equal(new[] { (1, 1, false), (1, 0, false), (2, 2, false), (2, 0, false), (0, 0, true) },
                Plan(SabotageMode.LosersChoice, players));
            Assert.Equal((0, 0, false), Plan(SabotageMode.LosersChoice, players, true).Last());
        }

        [Fact]
        public void SabotageEveryone_never_hands_a_team_its_own_card_and_falls_back_to_the_swap()
        {
            var players = Players((0, 0, false), (1, 0, false), (2, 1, true), (3, 1, false), (4, 2, false));
            for (int i = 0; i < 20; i++)
            {
                var plan = Plan(SabotageMode.SabotageEveryone, players);
                // Indexing players by id is valid only because ids here equal list positions. The
                // second assertion checks that each player receives exactly one card.
                Assert.All(plan, a => Assert.NotEqual(players[a.Item1].TeamId, players[a.Item2].TeamId));
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, plan.Select(a => a.Item2).OrderBy(id => id));
            }
            // When every player is on one team, there is no other team to sabotage, so each player
            // picks for themselves.
            Assert.Equal(new[] { (0, 0, false), (1, 1, false) },
                Plan(SabotageMode.SabotageEveryone, Players((0, 0, true), (1, 0, true))));
        }

        [Fact]
        public void Off_fewer_than_two_or_no_winner_gives_an_empty_plan()
        {
            Assert.Empty(Plan(SabotageMode.Off, Players((0, 0, true), (1, 1, false))));
            Assert.Empty(Plan(SabotageMode.SwapPicks, Players((0, 0, true))));
            // With no winner flagged there is nobody to sabotage or avenge, so the plan is empty.
            Assert.Empty(Plan(SabotageMode.WinnersRevenge, Players((0, 0, false), (1, 1, false))));
        }

        [Fact]
        public void Every_handler_id_maps_back_to_its_mode_and_others_give_off()
        {
            foreach (var mode in SabotageModeInfo.Selectable)
                foreach (bool team in new[] { false, true })
                {
                    // Round trip for every selectable mode in both solo and team form.
                    // ModeForHandler also reports whether the id is the team variant.
                    Assert.Equal(mode, SabotageGameModes.ModeForHandler(SabotageGameModes.IdFor(mode, team), out bool teamVote));
                    Assert.Equal(team, teamVote);
                }
            // Foreign ids and null both give Off, with the team flag false.
            Assert.Equal(SabotageMode.Off, SabotageGameModes.ModeForHandler("Deathmatch", out bool vote));
            Assert.False(vote);
            Assert.Equal(SabotageMode.Off, SabotageGameModes.ModeForHandler(null, out _));
        }
    }
}
