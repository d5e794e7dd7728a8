// Stand-in for the UnboundLib mod: registrations kept for the host's part, game-mode handlers and
// hooks, RPCs to other clients (there are none: each send is printed and kept), Mod Options widgets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnboundLib
{
    public static class Unbound
    {
        public static readonly Dictionary<string, string[]> Credits = new Dictionary<string, string[]>();
        public static readonly Dictionary<string, Action<GameObject>> Menus = new Dictionary<string, Action<GameObject>>();
        public static readonly Dictionary<string, Action> Handshakes = new Dictionary<string, Action>();

        public static void RegisterCredits(string modName, string[] credits, string[] linkTexts, string[] linkURLs) =>
            Credits[modName] = credits;

        /// <summary>
        /// Only guiAction is kept, and buttonAction, parent and showInPauseMenu are ignored.
        /// UnboundLib also adds a button for the mod under Mod Options.
        /// </summary>
        public static void RegisterMenu(string name, Action buttonAction, Action<GameObject> guiAction, GameObject parent, bool showInPauseMenu) =>
            Menus[name] = guiAction;

        public static void RegisterHandshake(string modId, Action callback) => Handshakes[modId] = callback;
    }
}

namespace UnboundLib.GameModes
{
    public class TeamScore
    {
        public int rounds;
    }

    public interface IGameModeHandler
    {
        string Name { get; }
        string Description { get; }
        string VideoURL { get; }
        TeamScore GetTeamScore(int teamID);
        /// <summary>Plays a game of one round per entry, each won by that team.</summary>
        IEnumerator StartGame(IList<int> roundWinners);
    }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPickStart = "PickStart";
        public const string HookPickEnd = "PickEnd";
    }

    public static class GameModeManager
    {
        public static readonly Dictionary<string, IGameModeHandler> handlers = new Dictionary<string, IGameModeHandler>();
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static string CurrentHandlerID { get; private set; }
        public static IGameModeHandler CurrentHandler => handlers[CurrentHandlerID];

        public static void AddHandler<TGameMode>(string id, IGameModeHandler handler) => handlers[id] = handler;

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.ContainsKey(key)) hooks[key] = new List<Func<IGameModeHandler, IEnumerator>>();
            hooks[key].Add(action);
        }

        public static void SetGameMode(string id) => CurrentHandlerID = id;

        /// <summary>Runs the hooks of a key one after another, each given the current handler.</summary>
        public static IEnumerator TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) yield break;
            foreach (var hook in list.ToList())
                yield return hook(CurrentHandler);
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }

    public static class NetworkingManager
    {
        public static readonly List<(string Method, object[] Args)> Sent = new List<(string, object[])>();

        /// <summary>
        /// The call is only recorded and printed. In UnboundLib the named method is run on every
        /// other client in the room through Photon.
        /// </summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data)
        {
            Sent.Add((methodName, data));
            Console.WriteLine($"RPC_Others {targetType.Name}.{methodName}({string.Join(", ", data.Select(Show))})");
        }

        private static string Show(object arg) =>
            arg is Array array ? "[" + string.Join(",", array.Cast<object>()) + "]" : Convert.ToString(arg);
    }
}

namespace UnboundLib.Utils.UI
{
    /// <summary>Each widget is added to the menu object, where the host's part reads or clicks it.</summary>
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out Text uGUI, int fontSize)
        {
            // The Text is added to parent itself, and parent is returned. UnboundLib creates a new
            // text object under parent and returns that object.
            uGUI = parent.AddComponent<Text>();
            uGUI.text = text;
            return parent;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, Action<bool> onValueChangedAction, int fontSize)
        {
            CreateText(text, parent, out _, fontSize);
            var toggle = parent.AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.onValueChanged = onValueChangedAction;
            return parent;
        }
    }
}
