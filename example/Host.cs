using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CardSabotage;
using Photon.Pun;
using RWF.GameModes;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The host's part: what the mod loader, the game and the players do around the plug-in.</summary>
    public static class Host
    {
        private static readonly MonoBehaviour runner = new GameObject("Host").AddComponent<MonoBehaviour>();

        /// <summary>Loads the plug-in beside UnboundLib and Rounds With Friends and runs its first frame.</summary>
        public static void Load()
        {
            Chainloader.PluginInfos["com.willis.rounds.unbound"] = new PluginInfo();
            Chainloader.PluginInfos["io.olavim.rounds.rwf"] = new PluginInfo();
            Chainloader.Load(typeof(CardSabotagePlugin).Assembly);
            PlayerLoop.Frame();
        }

        /// <summary>One local player per entry, on that team; this client is the host.</summary>
        public static void SetUp(IList<int> teams)
        {
            PlayerManager.instance = new PlayerManager();
            for (int i = 0; i < teams.Count; i++)
            {
                var view = new GameObject("Player " + i).AddComponent<PhotonView>();
                view.IsMine = true;
                PlayerManager.instance.players.Add(new Player { playerID = i, teamID = teams[i], data = new CharacterData { view = view } });
            }
            PhotonNetwork.IsMasterClient = PhotonNetwork.OfflineMode = true;
            CardChoice.instance = new CardChoice();
            CardChoiceVisuals.instance = new CardChoiceVisuals();
            MainCam.instance = new MainCam { cam = new GameObject("Main Camera").AddComponent<Camera>() };
        }

        /// <summary>Opens the Mod Options menu, prints its texts and clicks the toggle to the value.</summary>
        public static void SetBothPlayersPick(bool on)
        {
            var menu = new GameObject(CardSabotagePlugin.ModName);
            Unbound.Menus[CardSabotagePlugin.ModName](menu);
            foreach (var text in menu.GetComponents<Text>())
                Console.WriteLine("menu: " + text.text);
            var toggle = menu.GetComponent<Toggle>();
            toggle.isOn = on;
            toggle.onValueChanged(on);
        }

        public static void CompleteHandshake()
        {
            foreach (var callback in Unbound.Handshakes.Values) callback();
        }

        /// <summary>
        /// Plays a game under the handler id (a plain deathmatch if none is registered), one round per
        /// winning team, with scripted input; prints the screen's texts when they change.
        /// </summary>
        public static void Play(string mode, IList<int> winners)
        {
            if (!GameModeManager.handlers.ContainsKey(mode))
                GameModeManager.AddHandler<GM_Deathmatch>(mode, new RWFGameModeHandler<GM_Deathmatch>("Deathmatch", mode, false, "", ""));
            GameModeManager.SetGameMode(mode);
            var game = runner.StartCoroutine(GameModeManager.CurrentHandler.StartGame(winners));
            string screen = "";
            for (int sinceCardsOut = -1, frame = 0; !game.Done; frame++)
            {
                if (frame == 100000) throw new TimeoutException("the game did not end");
                sinceCardsOut = CardChoice.instance.CardsOut ? sinceCardsOut + 1 : -1;
                Press(sinceCardsOut);
                PlayerLoop.Frame();
                string now = string.Join("\n", GUI.Texts);
                if (now != screen && now != "") Console.WriteLine("screen: " + now.Replace("\n", "\n        "));
                screen = now;
            }
        }

        /// <summary>
        /// Once the cards are out, each player on the picking player's team presses Right as many
        /// times as its place in that team, then Jump: one press per two frames.
        /// </summary>
        private static void Press(int sinceCardsOut)
        {
            var players = PlayerManager.instance.players;
            var picker = players.Find(p => p.playerID == CardChoice.instance.pickrID);
            var team = players.Where(p => picker != null && p.teamID == picker.teamID).OrderBy(p => p.playerID).ToList();
            foreach (var player in players)
            {
                int place = team.IndexOf(player), press = sinceCardsOut / 2;
                bool down = place >= 0 && sinceCardsOut >= 0 && sinceCardsOut % 2 == 0;
                var actions = player.data.playerActions;
                actions.Right.WasPressed = down && press < place;
                actions.Right.Value = actions.Right.WasPressed ? 1f : 0f;
                actions.Jump.WasPressed = down && press == place;
            }
        }
    }
}
