/*
 * Builds the Mod Options page with three lines of text and one toggle for EveryoneReceivesCard.
 * The toggle updates the live state, saves it to the config, and asks PushSettings to send it on.
 */
using UnboundLib.Utils.UI;
using UnityEngine;

namespace CardSabotage
{
    internal static class SabotageMenu
    {
        public static void Build(GameObject menu)
        {
            MenuHandler.CreateText("CARD SABOTAGE", menu, out var _, 60);
            MenuHandler.CreateText("Choose a mode in the lobby's game mode list: the \"Sabotage: ...\" entries.", menu, out var _, 28);
            MenuHandler.CreateText("Only the host can change the setting below. Everyone uses the host's value.", menu, out var _, 24);

            MenuHandler.CreateToggle(
                SabotageState.EveryoneReceivesCard,
                "Both Players Pick - in Winner's/Loser's Revenge, the other player still picks a card for themselves",
                menu,
                isOn =>
                {
                    SabotageState.EveryoneReceivesCard = isOn;
                    CardSabotagePlugin.ConfigEveryoneReceives.Value = isOn;
                    // This only sends from the host. On a client the change stays local until the
                    // host's value arrives and replaces it.
                    CardSabotagePlugin.PushSettings();
                },
                24);
        }
    }
}
