/*
 * Builds a free-for-all deathmatch mode for one sabotage mode, passing its lobby name, id,
 * non-team flag, description and preview video to the base handler.
 */
using RWF.GameModes;

namespace CardSabotage
{
    public class SabotageDeathmatchHandler : RWFGameModeHandler<GM_Deathmatch>
    {
        private const string DeathmatchVideo = "https://github.com/olavim/RoundsWithFriends/raw/main/Media/Deathmatch.mp4";

        public SabotageDeathmatchHandler(SabotageMode mode)
            : base(SabotageGameModes.LobbyName(mode, false), SabotageGameModes.IdFor(mode, false), false,
                SabotageModeInfo.Description(mode), DeathmatchVideo) { }
    }
}
