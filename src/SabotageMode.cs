using UnboundLib;

namespace CardSabotage
{
    /// <summary>
    /// Member names become part of the handler ids, so renaming a member changes its lobby id.
    /// </summary>
    public enum SabotageMode
    {
        /// <summary>
        /// Off is not in Selectable, so it has no lobby handler; ModeForHandler returns it for any
        /// other id.
        /// </summary>
        Off,
        /// <summary>Every player picks a card for someone other than themselves.</summary>
        SwapPicks,
        /// <summary>The player who won the last round picks cards for the losers.</summary>
        WinnersRevenge,
        /// <summary>The player who lost the last round picks cards for the winners.</summary>
        LosersRevenge,
        /// <summary>Random pairing: the card you get is a card someone else picks for you.</summary>
        SabotageEveryone,
        /// <summary>The losing player picks TWICE: a card for themselves and a card for the winner.</summary>
        LosersChoice,
    }

    public static class SabotageModeInfo
    {
        /// <summary>
        /// Only these modes get handlers, registered in this order.
        /// </summary>
        public static readonly SabotageMode[] Selectable =
        {
            SabotageMode.SwapPicks,
            SabotageMode.WinnersRevenge,
            SabotageMode.LosersRevenge,
            SabotageMode.SabotageEveryone,
            SabotageMode.LosersChoice,
        };

        /// <summary>
        /// Off and any value not listed fall through to "Off".
        /// </summary>
        public static string DisplayName(SabotageMode mode)
        {
            switch (mode)
            {
                case SabotageMode.SwapPicks:        return "Swap Picks";
                case SabotageMode.WinnersRevenge:   return "Winner's Revenge";
                case SabotageMode.LosersRevenge:    return "Loser's Revenge";
                case SabotageMode.SabotageEveryone: return "Sabotage Everyone";
                case SabotageMode.LosersChoice:     return "Loser's Choice";
                default:                            return "Off";
            }
        }

        /// <summary>
        /// Lobby text for the per-player variants; the default branch covers Off.
        /// </summary>
        public static string Description(SabotageMode mode)
        {
            switch (mode)
            {
                case SabotageMode.SwapPicks:        return "Everyone picks a card for an opponent";
                case SabotageMode.WinnersRevenge:   return "The round winner picks the loser's card";
                case SabotageMode.LosersRevenge:    return "The round loser picks the winner's card";
                case SabotageMode.SabotageEveryone: return "Random opponents pick each other's cards";
                case SabotageMode.LosersChoice:     return "The round loser picks their own card, then picks the winner's card";
                default:                            return "Vanilla picking";
            }
        }

        /// <summary>Descriptions of the team-vote variants.</summary>
        public static string TeamDescription(SabotageMode mode)
        {
            // Covers the same modes as Description, worded for teams.
            switch (mode)
            {
                case SabotageMode.SwapPicks:        return "Every team votes on a card for an opposing team";
                case SabotageMode.WinnersRevenge:   return "The winning team votes on the losing team's card";
                case SabotageMode.LosersRevenge:    return "The losing team votes on the winning team's card";
                case SabotageMode.SabotageEveryone: return "Teams vote on a card for a random opposing team";
                case SabotageMode.LosersChoice:     return "The losing team votes on its own card, then on the winning team's card";
                default:                            return "Vanilla picking";
            }
        }
    }
}
