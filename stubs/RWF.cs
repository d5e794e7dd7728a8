// Stand-in for the Rounds With Friends mod: its lobby handler and the deathmatch game modes, which
// play a game of scripted round winners with the game's hooks and pick phases.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.GameModes;

namespace RWF.GameModes
{
    public class RWFGameModeHandler<TGameMode> : IGameModeHandler where TGameMode : GM_Deathmatch, new()
    {
        private readonly Dictionary<int, TeamScore> scores = new Dictionary<int, TeamScore>();

        public string Name { get; }
        public string Description { get; }
        public string VideoURL { get; }

        public RWFGameModeHandler(string name, string gameModeId, bool allowTeams, string description, string videoURL)
        {
            Name = name;
            Description = description;
            VideoURL = videoURL;
        }

        public TeamScore GetTeamScore(int teamID)
        {
            if (!scores.TryGetValue(teamID, out var score)) scores[teamID] = score = new TeamScore();
            return score;
        }

        public IEnumerator StartGame(IList<int> roundWinners)
        {
            scores.Clear();
            return new TGameMode().Play(this, roundWinners);
        }
    }

    public class GM_Deathmatch
    {
        /// <summary>
        /// Game start, then per round: the winning team scores, and every player not on it picks, in
        /// id order, between the pick start and pick end hooks.
        /// </summary>
        internal IEnumerator Play(IGameModeHandler handler, IList<int> roundWinners)
        {
            yield return GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            foreach (int winner in roundWinners)
            {
                handler.GetTeamScore(winner).rounds++;
                yield return GameModeManager.TriggerHook(GameModeHooks.HookPickStart);
                foreach (var player in PlayerManager.instance.players.Where(p => p.teamID != winner).OrderBy(p => p.playerID).ToList())
                {
                    CardChoiceVisuals.instance.Show(player.playerID, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);
                }
                yield return GameModeManager.TriggerHook(GameModeHooks.HookPickEnd);
            }
        }
    }

    public class GM_TeamDeathmatch : GM_Deathmatch { }
}
