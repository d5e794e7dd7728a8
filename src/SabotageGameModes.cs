using RWF;
using RWF.GameModes;
using UnboundLib.GameModes;

namespace CardSabotage
{
    /// <summary>
    /// Handler ids and lobby names of the sabotage game modes.
    /// </summary>
    public static class SabotageGameModes
    {
        /// <summary>
        /// Each id is a prefix plus the enum member name, for example "CardSabotage_SwapPicks" or
        /// "CardSabotageTeam_SwapPicks". Renaming a member changes its id, and every client must
        /// derive the same id.
        /// </summary>
        private const string IdPrefix = "CardSabotage_";
        /// <summary>Team deathmatch sibling of each sabotage mode, so the vote runs per team.</summary>
        private const string TeamIdPrefix = "CardSabotageTeam_";

        public static string IdFor(SabotageMode mode, bool teamVote) =>
            (teamVote ? TeamIdPrefix : IdPrefix) + mode;

        /// <summary>What the lobby shows: "Sabotage: ..." or "Team Sabotage: ...".</summary>
        public static string LobbyName(SabotageMode mode, bool teamVote) =>
            (teamVote ? "Team Sabotage: " : "Sabotage: ") + SabotageModeInfo.DisplayName(mode);

        /// <summary>
        /// Reverses IdFor. A null or unknown id gives Off with teamVote false.
        /// </summary>
        public static SabotageMode ModeForHandler(string handlerId, out bool teamVote)
        {
            teamVote = false;
            if (handlerId == null) return SabotageMode.Off;
            foreach (var mode in SabotageModeInfo.Selectable)
            {
                if (handlerId == IdFor(mode, false)) return mode;
                if (handlerId == IdFor(mode, true)) { teamVote = true; return mode; }
            }
            return SabotageMode.Off;
        }

        /// <summary>
        /// Registers a deathmatch handler and a team deathmatch handler for every
        /// selectable sabotage mode.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register()
        {
            // Five selectable modes give five deathmatch handlers and five team deathmatch
            // handlers.
            foreach (var mode in SabotageModeInfo.Selectable)
                GameModeManager.AddHandler<GM_Deathmatch>(IdFor(mode, false), new SabotageDeathmatchHandler(mode));
            foreach (var mode in SabotageModeInfo.Selectable)
                GameModeManager.AddHandler<GM_TeamDeathmatch>(IdFor(mode, true), new SabotageTeamDeathmatchHandler(mode));
        }
    }
}
