/*
 * Command-line driver for the plug-in. It checks the arguments and loads the plug-in through Host,
 * then lists every registered game-mode handler and seats one player per TEAMS entry. It can apply
 * the both-players-pick setting, then completes one client handshake and plays one round per
 * WINNERS entry under MODE. Finally it prints each player's cards. It exits with 2 after printing
 * usage on bad input, and with 0 otherwise.
 */
using System;
using System.Linq;
using Example;
using UnboundLib.GameModes;

const string usage = "usage: dotnet run --project example -- MODE TEAMS WINNERS [--both-players-pick on|off]\n" +
    "  MODE     a handler id, e.g. CardSabotage_WinnersRevenge or CardSabotageTeam_SwapPicks\n" +
    "  TEAMS    each player's team, e.g. 0,1,2\n" +
    "  WINNERS  the team that wins each round, e.g. 0,2";

// Turns every non-number or negative entry into -1, so one sentinel check covers both. For
// example, "0,x,-3" gives [0,-1,-1].
int[] Ids(string list) => list.Split(',').Select(s => int.TryParse(s, out int id) && id >= 0 ? id : -1).ToArray();

// Only two argument shapes are accepted: three positionals, or those three followed by exactly
// "--both-players-pick on" or "--both-players-pick off".
bool valid = args.Length == 3 || args.Length == 5 && args[3] == "--both-players-pick" && (args[4] == "on" || args[4] == "off");
var teams = valid ? Ids(args[1]) : null;
var winners = valid ? Ids(args[2]) : null;
if (!valid || teams.Contains(-1) || winners.Contains(-1))
{
    Console.Error.WriteLine(usage);
    return 2;
}

Host.Load();
Console.WriteLine("Lobby game modes:");
foreach (var kv in GameModeManager.handlers)
    Console.WriteLine($"  {kv.Key}: {kv.Value.Name} - {kv.Value.Description}");

Host.SetUp(teams);
// The setting is only touched when the flag was given, so otherwise the loaded config value stays
// in force.
if (args.Length == 5) Host.SetBothPlayersPick(args[4] == "on");
Console.WriteLine("A client completes the handshake.");
Host.CompleteHandshake();

Host.Play(args[0], winners);
foreach (var player in PlayerManager.instance.players)
    Console.WriteLine($"player {player.playerID} (team {player.teamID}): {string.Join(", ", player.data.currentCards)}");
return 0;
