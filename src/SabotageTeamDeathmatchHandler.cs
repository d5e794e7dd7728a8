/*
 * Builds the team deathmatch variant of a sabotage mode, passing the team lobby name, team id,
 * team flag, team description and preview video to the base handler.
 */
using RWF.GameModes;

namespace CardSabotage
{
    public class SabotageTeamDeathmatchHandler : RWFGameModeHandler<GM_TeamDeathmatch>
    {
        private const string TeamDeathmatchVideo = "https://github.com/olavim/RoundsWithFriends/raw/main/Media/TeamDeathmatch.mp4";

        public SabotageTeamDeathmatchHandler(SabotageMode mode)
            : base(SabotageGameModes.LobbyName(mode, true), SabotageGameModes.IdFor(mode, true), true,
                SabotageModeInfo.TeamDescription(mode), TeamDeathmatchVideo) { }
    }
}
