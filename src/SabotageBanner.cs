/*
 * Draws a red, bold, centred label near the top of the screen on every GUI pass while a sabotage
 * pick is open. For a team vote it reads the open TeamVoteController session; otherwise it looks
 * up the current picker and recipient players. Ids are shown one-based, so player 0 appears as
 * PLAYER 1.
 */
using UnityEngine;

namespace CardSabotage
{
    /// <summary>
    /// "PLAYER X IS SABOTAGING PLAYER Y", drawn near the top of the screen while a
    /// sabotage pick is in progress. Pure IMGUI, no assets.
    /// </summary>
    internal class SabotageBanner : MonoBehaviour
    {
        private GUIStyle style;

        private void OnGUI()
        {
            if (!SabotageState.Active || !SabotageState.PickInProgress) return;

            if (SabotageState.RecipientIsTeam)
            {
                var vote = TeamVoteController.Session;
                if (vote == null) return;
                EnsureStyle();
                string label = vote.PickerTeam == vote.RecipientTeam
                    ? $"TEAM {vote.PickerTeam + 1} IS VOTING ON ITS OWN CARD"
                    : $"TEAM {vote.PickerTeam + 1} IS SABOTAGING TEAM {vote.RecipientTeam + 1}";
                GUI.Label(new Rect(0, 20, Screen.width, 50), label, style);
                return;
            }

            var picker = SabotageUtil.GetPlayer(SabotageState.CurrentPickerId);
            var recipient = SabotageUtil.GetPlayer(SabotageState.CurrentRecipientId);
            // Draws nothing if either id is not in the player list, including the -1 that
            // ResetPickPhase and RunPlan leave between picks.
            if (picker == null || recipient == null) return;

            EnsureStyle();

            string text = picker.playerID == recipient.playerID
                ? "PICK YOUR OWN CARD"
                : $"PLAYER {picker.playerID + 1} IS SABOTAGING PLAYER {recipient.playerID + 1}";

            GUI.Label(new Rect(0, 20, Screen.width, 50), text, style);
        }

        /// <summary>
        /// GUI.skin can only be read inside OnGUI, so the style is built on the first draw and
        /// reused afterwards.
        /// </summary>
        private void EnsureStyle()
        {
            if (style != null) return;
            style = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 28,
                fontStyle = FontStyle.Bold,
            };
            style.normal.textColor = new Color(1f, 0.35f, 0.3f);
        }
    }
}
