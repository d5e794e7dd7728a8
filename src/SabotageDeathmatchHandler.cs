using RWF.GameModes;

namespace CardSabotage
{
    /// <summary>
    /// Deathmatch handler built on the RoundsWithFriends GM_Deathmatch game mode.
    /// </summary>
    public class SabotageDeathmatchHandler : RWFGameModeHandler<GM_Deathmatch>
    {
        private const string DeathmatchVideo = "https://github.com/olavim/RoundsWithFriends/raw/main/Media/Deathmatch.mp4";
    }
}
