using BepInEx.Configuration;
using UnityEngine;

namespace CardSabotage
{
    /// <summary>
    /// Pairs the player who chooses a card with the player who receives it.
    /// </summary>
    public struct PickAssignment
    {
        public int PickerId;
        public int RecipientId;
        public bool Skip;
    }

    public enum SabotageMode
    {
        Off,
        SwapPicks,
        WinnersRevenge,
        LosersRevenge,
        SabotageEveryone,
        LosersChoice,
    }
}
