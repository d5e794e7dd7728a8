/*
 * Sets up the mod and drives each round's sabotage plan. Awake binds the config entry and applies
 * the Harmony patches. Start registers the game modes, the menu, the handshake and the game-mode
 * hooks, and creates one persistent object for the banner and the team vote. At game start the
 * handler id sets the mode. At each pick start the host plans who picks for whom and sends the
 * plan to the other clients, while each client waits for it. At pick end the plan is cleared and
 * round totals are stored, so the next pick start can tell which team won.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnboundLib.Utils.UI;
using UnityEngine;
using InputDevice = InControl.InputDevice;

namespace CardSabotage
{
    [BepInDependency("com.willis.rounds.unbound",      BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("io.olavim.rounds.rwf",           BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.ascyst.rounds.setrounds",    BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class CardSabotagePlugin : BaseUnityPlugin
    {
        public const string ModId      = "com.cardsabotage.rounds";
        public const string ModName    = "Card Sabotage";
        public const string Version    = "0.3.0";

        private static ManualLogSource logger;
        private static readonly System.Random rng = new System.Random();

        internal static ConfigEntry<bool> ConfigEveryoneReceives;

        private void Awake()
        {
            CardSabotagePlugin.logger = this.Logger;

            // This is only the stored default. Start copies it into SabotageState, and on a client
            // the host's value can later overwrite it through RPC_SyncSettings.
            ConfigEveryoneReceives = base.Config.Bind(ModName, "BothPlayersPick", false,
                "Revenge modes only: the player who isn't being sabotaged still gets a card they pick for themselves.");

            new Harmony(ModId).PatchAll();
        }

        private void Start()
        {
            // Baseline: sabotage modes are opt-in, not the default.
            SabotageState.Mode = SabotageMode.Off;
            SabotageState.EveryoneReceivesCard = ConfigEveryoneReceives.Value;

            // Handlers are registered only when Rounds With Friends is loaded, because Register
            // builds them on its deathmatch and team deathmatch game modes.
            if (Chainloader.PluginInfos.ContainsKey("io.olavim.rounds.rwf"))
                SabotageGameModes.Register();
            else
                base.Logger.LogWarning("Rounds With Friends not found: the Sabotage game modes need it to appear in the lobby.");

            Unbound.RegisterCredits(ModName, new[] { "Card Sabotage contributors" }, Array.Empty<string>(), Array.Empty<string>());

            // Mod Options menu entry.
            Unbound.RegisterMenu(ModName, () => { }, SabotageMenu.Build, null, true);

            Unbound.RegisterHandshake(ModId, OnHandshakeCompleted);

            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookPickStart, OnPickStart);
            GameModeManager.AddHook(GameModeHooks.HookPickEnd, OnPickEnd);

            // A persistent little host for the on-screen banner and team vote UI.
            var banner = new GameObject("CardSabotageBanner");
            // Keeps the banner and vote controller alive across scene loads, so they still exist
            // in every later match.
            DontDestroyOnLoad(banner);
            banner.AddComponent<SabotageBanner>();
            banner.AddComponent<TeamVoteController>();
        }

        internal static void Log(string msg) { if (logger != null) logger.LogInfo(msg); }

        // --- Lobby settings = host's settings ---

        private static void OnHandshakeCompleted()
        {
            if (PhotonNetwork.IsMasterClient) PushSettings();
        }

        internal static void PushSettings()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            // RPC_Others does not reach the sender, so the host keeps its own value, which is
            // already set.
            NetworkingManager.RPC_Others(typeof(CardSabotagePlugin), nameof(RPC_SyncSettings),
                SabotageState.EveryoneReceivesCard);
        }

        [UnboundRPC]
        public static void RPC_SyncSettings(bool everyoneReceives) => SabotageState.EveryoneReceivesCard = everyoneReceives;

        // --- Game modes ---

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            // Any handler id that is not a sabotage id yields Off, so vanilla lobbies pick
            // normally. For example, "CardSabotageTeam_SwapPicks" yields SwapPicks with teamVote
            // true.
            SabotageState.Mode = SabotageGameModes.ModeForHandler(GameModeManager.CurrentHandlerID,
                out var teamVote);
            SabotageState.TeamVote = teamVote;
            Log($"Game started in '{GameModeManager.CurrentHandlerID}', sabotage mode: {SabotageState.Mode}{(teamVote ? " (team vote)" : "")}");
            SabotageState.ResetPickPhase();
            // Clearing the stored totals makes every team's earlier total count as 0. At the first
            // pick phase, any team with at least one round therefore counts as a winner.
            RoundTracker.Reset(gm);
            yield break;
        }

        private static IEnumerator OnPickStart(IGameModeHandler gm)
        {
            if (!SabotageState.Active) yield break;

            if (PhotonNetwork.IsMasterClient)
            {
                // In a team vote, players 0 and 1 on team 0 and players 2 and 3 on team 1 collapse
                // into contestants 0 and 1. WonRound is the same for every member, since
                // RoundTracker sets it per team.
                var contestants = RoundTracker.BuildContestants(gm);
                // In a team vote every team takes part as one contestant, keyed by its team id.
                if (SabotageState.TeamVote)
                    contestants = contestants.GroupBy(c => c.TeamId)
                        .Select(g => new Contestant(g.Key, g.Key, g.First().WonRound))
                        .ToList();
                var planned = SabotagePlanner.Plan(SabotageState.Mode, contestants,
                    SabotageState.EveryoneReceivesCard, rng);
                // The host stores its own copy here, because the RPC below does not come back to
                // it.
                SabotageState.SetAssignments(planned);

                // Sends three parallel arrays, where index i of each describes one slot.
                // RPC_SyncPlan rebuilds the slots in this order, which matters because RunPlan
                // plays them in plan order.
                NetworkingManager.RPC_Others(typeof(CardSabotagePlugin), nameof(RPC_SyncPlan),
                    planned.Select(a => a.PickerId).ToArray(),
                    planned.Select(a => a.RecipientId).ToArray(),
                    planned.Select(a => a.Skip).ToArray());
            }
            else
            {
                // The host's plan arrives by RPC. If it doesn't, stay out of the pick
                // phase entirely rather than hanging it.
                float waited = 0f;
                // Polls once per frame for up to 3 seconds of unscaled time. RPC_SyncPlan sets
                // AssignmentsReady through SetAssignments.
                while (!SabotageState.AssignmentsReady && waited < 3f)
                {
                    waited += Time.unscaledDeltaTime;
                    yield return null;
                }
                // With no plan, TakesOverPhase stays false, so the DoPick and Show patches let the
                // vanilla pick run here.
                if (!SabotageState.AssignmentsReady)
                    logger.LogWarning("Host's sabotage plan never arrived; this pick phase will be vanilla on this client.");
            }
        }

        [UnboundRPC]
        public static void RPC_SyncPlan(int[] pickers, int[] recipients, bool[] skips)
        {
            var list = new List<PickAssignment>();
            for (int i = 0; i < pickers.Length; i++)
                list.Add(new PickAssignment { PickerId = pickers[i], RecipientId = recipients[i], Skip = skips[i] });
            SabotageState.SetAssignments(list);
        }

        private static IEnumerator OnPickEnd(IGameModeHandler gm)
        {
            // Clearing the plan makes the next pick start wait for a fresh one. The snapshot taken
            // after this round is what the next BuildContestants compares against.
            SabotageState.ResetPickPhase();
            RoundTracker.Snapshot(gm);
            yield break;
        }
    }
}
