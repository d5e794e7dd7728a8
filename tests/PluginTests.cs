/*
 * Runs the plug-in end to end through Example.Host, loading it once in the static constructor.
 * Each test gets a fresh instance that redirects Console into its own StringWriter. Assertions
 * then read the printed logs, RPCs, "screen:" banners and "card … -> player N" lines. The two
 * GameStart and PickStart hooks are registered once and call the static atGameStart and
 * atPickStart actions, which each test may set to inject events mid-game. Shared state such as the
 * setting, sent RPCs and hook actions is reset per test. This relies on the parallelism being
 * switched off in PlannerTests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using CardSabotage;
using Example;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Through the plug-in as the example loads it: Chainloader, live patches, stand-in game.</summary>
    public class PluginTests
    {
        /// <summary>
        /// Matches the path built when the plug-in is constructed, since Chainloader lists the
        /// plug-in under ModId as its GUID.
        /// </summary>
        private static readonly string configPath = Path.Combine(Paths.ConfigPath, CardSabotagePlugin.ModId + ".cfg");
        /// <summary>
        /// Captured right after loading, before any test constructor overwrites the setting.
        /// </summary>
        private static readonly bool bothPlayersPickAtLoad;
        private static Action atGameStart, atPickStart;
        private readonly StringWriter output = new StringWriter();

        /// <summary>
        /// Deleting the config first makes the loaded setting its default value, which the first
        /// test checks is false.
        /// </summary>
        static PluginTests()
        {
            if (File.Exists(configPath)) File.Delete(configPath);
            Host.Load();
            bothPlayersPickAtLoad = SabotageState.EveryoneReceivesCard;
            GameModeManager.AddHook(GameModeHooks.HookGameStart, _ => Run(atGameStart));
            GameModeManager.AddHook(GameModeHooks.HookPickStart, _ => Run(atPickStart));
        }

        /// <summary>
        /// Wraps an action as a coroutine that finishes on its first MoveNext. The
        /// nested-enumerator handling in the game loop therefore runs the action and moves on
        /// within the same step.
        /// </summary>
        private static IEnumerator Run(Action action)
        {
            action?.Invoke();
            yield break;
        }

        /// <summary>
        /// xUnit builds one instance per test, so every test starts with empty output, no injected
        /// hooks, the setting off and no recorded RPCs.
        /// </summary>
        public PluginTests()
        {
            Console.SetOut(output);
            atGameStart = atPickStart = null;
            SabotageState.EveryoneReceivesCard = false;
            NetworkingManager.Sent.Clear();
        }

        /// <summary>Who got each card given, in order.</summary>
        private int[] Recipients() =>
            Regex.Matches(output.ToString(), @"^card .+ -> player (\d+)$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        /// <summary>
        /// Unlike the example's parser, this one throws on anything that is not an integer, which
        /// is fine for fixed test data.
        /// </summary>
        private static int[] Ids(string list) => list.Split(',').Select(int.Parse).ToArray();

        [Fact]
        public void Load_binds_the_setting_patches_and_registers_everything()
        {
            Assert.True(Chainloader.PluginInfos.ContainsKey(CardSabotagePlugin.ModId));
            Assert.False(bothPlayersPickAtLoad);
            // Four methods are patched by Harmony, as counted across the whole process.
            Assert.Equal(4, Harmony.GetAllPatchedMethods().Count());
            Assert.Contains(CardSabotagePlugin.ModName, Unbound.Credits.Keys);
            Assert.Contains(CardSabotagePlugin.ModName, Unbound.Menus.Keys);
            Assert.Contains(CardSabotagePlugin.ModId, Unbound.Handshakes.Keys);
            foreach (var mode in SabotageModeInfo.Selectable)
            {
                var solo = GameModeManager.handlers[SabotageGameModes.IdFor(mode, false)];
                var team = GameModeManager.handlers[SabotageGameModes.IdFor(mode, true)];
                Assert.Equal(("Sabotage: " + SabotageModeInfo.DisplayName(mode), SabotageModeInfo.Description(mode)), (solo.Name, solo.Description));
                Assert.Equal(("Team Sabotage: " + SabotageModeInfo.DisplayName(mode), SabotageModeInfo.TeamDescription(mode)), (team.Name, team.Description));
                Assert.EndsWith("/Deathmatch.mp4", solo.VideoURL);
                Assert.EndsWith("/TeamDeathmatch.mp4", team.VideoURL);
            }
            // Ten handler ids start with CardSabotage: one solo and one team handler for each of
            // the five selectable modes.
            Assert.Equal(10, GameModeManager.handlers.Keys.Count(id => id.StartsWith("CardSabotage")));
        }

        /// <summary>
        /// Worked cases. SwapPicks with teams 0,1,2 and winner 0 gives the ring 1,2,0, and banners
        /// are 1-based, so player 0 sabotaging player 1 shows as PLAYER 1 … PLAYER 2.
        /// WinnersRevenge with winners 0,1 gives 1 in the first round and then 0 once player 1 wins
        /// and targets player 0. With LosersRevenge and two players, only loser 1 gives a card, to
        /// 0. Plain Deathmatch lets losers 1 and 2 pick their own cards, with no banner.
        /// </summary>
        [Theory]
        [InlineData("CardSabotage_SwapPicks", "0,1,2", "0", "1,2,0", "PLAYER 1 IS SABOTAGING PLAYER 2")]
        [InlineData("CardSabotage_WinnersRevenge", "0,1,2", "0,1", "1,0", "PLAYER 2 IS SABOTAGING PLAYER 1")]
        [InlineData("CardSabotage_LosersRevenge", "0,1", "0", "0", "PLAYER 2 IS SABOTAGING PLAYER 1")]
        [InlineData("CardSabotage_SabotageEveryone", "0,1", "0", "1,0", "PLAYER 1 IS SABOTAGING PLAYER 2")]
        [InlineData("CardSabotage_LosersChoice", "0,1", "0", "1,0", "PICK YOUR OWN CARD")]
        [InlineData("Deathmatch", "0,1,2", "0", "1,2", null)]
        public void A_game_hands_each_card_to_the_planned_player(string mode, string teams, string winners, string recipients, string banner)
        {
            Host.SetUp(Ids(teams));
            Host.Play(mode, Ids(winners));
            Assert.Equal(Ids(recipients), Recipients());
            if (banner != null) Assert.Contains("screen: " + banner, output.ToString());
            else Assert.DoesNotContain("screen:", output.ToString());
        }

        [Fact]
        public void A_picker_who_left_is_passed_over()
        {
            Host.SetUp(new[] { 0, 1, 2 });
            atPickStart = () => PlayerManager.instance.players.RemoveAt(2);
            Host.Play("CardSabotage_SwapPicks", new[] { 0 });
            // 0 picks for 1; 1's recipient left, so the card stays with 1; 2 left.
            Assert.Equal(new[] { 1, 1 }, Recipients());
        }

        [Fact]
        public void A_tied_team_vote_is_rolled_by_the_host_and_the_card_goes_to_the_whole_team()
        {
            // Team 0 wins, so its two members vote on a card for team 1. The votes tie, and the
            // host picks the winning card at random, so the result names 2 or 3 as the picker
            // whose card wins.
            Host.SetUp(new[] { 0, 0, 1, 1 });
            Host.Play("CardSabotageTeam_WinnersRevenge", new[] { 0 });
            string text = output.ToString();
            Assert.Contains("screen: TEAM 1 IS SABOTAGING TEAM 2", text);
            Assert.Matches(@"RPC_VoteResult\(\[2,3\], [23]\)", text);
            // The lead's own Jump is held back: no card lands before the result.
            Assert.True(text.IndexOf("RPC_VoteResult") < text.IndexOf("-> player"));
            Assert.Equal(new[] { 2, 3 }, Recipients());
            var cards = PlayerManager.instance.players.Select(p => p.data.currentCards).ToList();
            // The whole losing team receives the same card.
            Assert.Equal(cards[2], cards[3]);
        }

        [Fact]
        public void A_team_vote_with_a_missing_vote_resolves_after_the_timeout()
        {
            Host.SetUp(new[] { 0, 0, 1, 1 });
            // Player 1's vote is never cast locally, so only player 2's vote counts. The host
            // waits out more than 20 simulated seconds before resolving with that vote alone.
            PlayerManager.instance.players[1].data.view.IsMine = false;
            float start = Time.unscaledTime;
            Host.Play("CardSabotageTeam_WinnersRevenge", new[] { 0 });
            Assert.Contains("RPC_VoteResult([2], 2)", output.ToString());
            Assert.True(Time.unscaledTime - start > 20f);
            Assert.Equal(new[] { 2, 3 }, Recipients());
        }

        [Fact]
        public void The_menu_toggle_sets_saves_and_sends_the_setting_and_the_handshake_resends_it()
        {
            Host.SetUp(new[] { 0, 1 });
            Host.SetBothPlayersPick(true);
            Assert.True(SabotageState.EveryoneReceivesCard);
            // A bool is saved through Convert.ToString, so the file holds "True".
            Assert.Contains("[Card Sabotage] BothPlayersPick = True", File.ReadAllLines(configPath));
            Host.CompleteHandshake();
            // Two sends with true: one when the toggle changed and one when the handshake
            // completed.
            Assert.Equal(2, NetworkingManager.Sent.Count(s => s.Method == "RPC_SyncSettings" && (bool)s.Args[0]));
            Host.Play("CardSabotage_WinnersRevenge", new[] { 0 });
            // Both-pick is now on, so loser 1 receives winner 0's pick and also makes their own:
            // 1,1.
            Assert.Equal(new[] { 1, 1 }, Recipients());

            // As a non-host client, the received setting is applied as is.
            PhotonNetwork.IsMasterClient = false;
            CardSabotagePlugin.RPC_SyncSettings(false);
            Assert.False(SabotageState.EveryoneReceivesCard);
        }

        [Fact]
        public void A_client_runs_the_plan_the_host_sends()
        {
            Host.SetUp(new[] { 0, 1, 2 });
            PhotonNetwork.IsMasterClient = PhotonNetwork.OfflineMode = false;
            // The plan arrives as parallel arrays of pickers, recipients and skip flags. Player 0
            // picks for 2, and nothing else is given.
            atGameStart = () => CardSabotagePlugin.RPC_SyncPlan(new[] { 0 }, new[] { 2 }, new[] { false });
            Host.Play("CardSabotage_SwapPicks", new[] { 0 });
            Assert.Equal(new[] { 2 }, Recipients());
            // A client only follows the plan and sends no RPCs of its own.
            Assert.Empty(NetworkingManager.Sent);
        }

        [Fact]
        public void A_client_without_a_plan_warns_and_picks_vanilla()
        {
            Host.SetUp(new[] { 0, 1, 2 });
            PhotonNetwork.IsMasterClient = PhotonNetwork.OfflineMode = false;
            Host.Play("CardSabotage_SwapPicks", new[] { 0 });
            Assert.Contains("[Warning:Card Sabotage] Host's sabotage plan never arrived", output.ToString());
            // Without the host's plan, the client falls back to ordinary picks by the losers 1 and
            // 2.
            Assert.Equal(new[] { 1, 2 }, Recipients());
        }

        [Fact]
        public void ShouldSkip_and_TryGet_answer_from_a_pickers_last_slot_once_a_plan_is_ready()
        {
            SabotageState.Mode = SabotageMode.LosersChoice;
            SabotageState.ResetPickPhase();
            // Before any plan is set, nobody is skipped.
            Assert.False(SabotageState.ShouldSkip(0));
            SabotageState.SetAssignments(SabotagePlanner.Plan(SabotageMode.LosersChoice,
                new[] { new Contestant(0, 0, true), new Contestant(1, 1, false) }, false, new System.Random()));
            // In LosersChoice, winner 0's only slot is the skipped own pick. Loser 1's last slot
            // is the card for winner 0.
            Assert.True(SabotageState.ShouldSkip(0));
            Assert.False(SabotageState.ShouldSkip(1));
            Assert.True(SabotageState.TryGet(1, out var slot));
            Assert.Equal(0, slot.RecipientId);
        }
    }
}
