// Stand-in for the game ROUNDS itself: players, the card choice that deals cards and takes the
// picking player's input, its visuals, and the card that applies itself to a player or a team.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using InControl;
using Photon.Pun;
using UnityEngine;

public enum PickerType { Team, Player }

public class Player
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class CharacterData
{
    public PhotonView view;
    public PlayerActions playerActions = new PlayerActions();
    /// <summary>The names of the cards the player holds.</summary>
    public readonly List<string> currentCards = new List<string>();
}

public class PlayerActions
{
    public PlayerAction Left = new PlayerAction();
    public PlayerAction Right = new PlayerAction();
    public PlayerAction Jump = new PlayerAction();
}

public class PlayerManager
{
    public static PlayerManager instance;
    public readonly List<Player> players = new List<Player>();
}

public class MainCam
{
    public static MainCam instance;
    public Camera cam;
}

public class CardVisuals : Component
{
    public bool isSelected;
    public void ChangeSelected(bool setSelected) => isSelected = setSelected;
}

public class ApplyCardStats : Component
{
    /// <summary>Gives this card to the player, or with PickerType.Team to every player of that team.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Pick(int pickerID, PickerType pickerType)
    {
        foreach (var player in PlayerManager.instance.players.Where(p => (pickerType == PickerType.Team ? p.teamID : p.playerID) == pickerID))
        {
            player.data.currentCards.Add(gameObject.name);
            Console.WriteLine($"card {gameObject.name} -> player {player.playerID}");
        }
    }
}

public class CardChoiceVisuals
{
    public static CardChoiceVisuals instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(int pickerID, bool animateIn) => Console.WriteLine($"cards shown to player {pickerID}");

    internal void RPCA_SetCurrentSelected(int index) => Console.WriteLine($"card {index} selected");
}

public class CardChoice
{
    public static CardChoice instance;
    /// <summary>Dealt in turn; eleven names, so each pick of five shows a new set.</summary>
    private static readonly string[] deck = { "Big Bullet", "Quick Reload", "Barrage", "Shield Charge", "Buckshot",
        "Bouncy", "Glass Cannon", "Huge", "Poison", "Tactical Reload", "Scavenger" };
    private static int dealt;
    private static int lastViewID;

    public int pickrID = -1;
    private PickerType pickerType;
    private readonly List<GameObject> spawnedCards = new List<GameObject>();
    private readonly Transform[] children;
    private bool isPlaying;
    private int selected;

    public CardChoice()
    {
        children = Enumerable.Range(0, 5).Select(i =>
        {
            var slot = new GameObject("Card slot " + i).transform;
            slot.position = new Vector3((i - 2) * 3f, 0f, 10f);
            return slot;
        }).ToArray();
    }

    /// <summary>For the host's part: a pick is open and all its cards are out.</summary>
    public bool CardsOut => pickrID != -1 && !isPlaying && spawnedCards.Count == children.Length;

    /// <summary>Deals one card per slot, a frame each, then takes the picker's input until the pick ends.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator DoPick(int picks, int pickerID, PickerType pickerType)
    {
        pickrID = pickerID;
        this.pickerType = pickerType;
        selected = 0;
        isPlaying = true;
        foreach (var slot in children)
        {
            yield return null;
            var card = new GameObject(deck[dealt++ % deck.Length]);
            card.transform.position = slot.position;
            card.AddComponent<PhotonView>().ViewID = ++lastViewID;
            card.AddComponent<ApplyCardStats>();
            card.AddComponent<CardVisuals>();
            spawnedCards.Add(card);
        }
        isPlaying = false;

        while (pickrID != -1)
        {
            var actions = PlayerManager.instance.players.Find(p => p.playerID == pickrID).data.playerActions;
            if (actions.Right.WasPressed || actions.Left.WasPressed)
            {
                selected = Math.Clamp(selected + (actions.Right.WasPressed ? 1 : -1), 0, spawnedCards.Count - 1);
                CardChoiceVisuals.instance.RPCA_SetCurrentSelected(selected);
            }
            if (actions.Jump.WasPressed) DoPlayerSelect();
            yield return null;
        }
        foreach (var card in spawnedCards) PhotonNetwork.views.Remove(card.GetComponent<PhotonView>().ViewID);
        spawnedCards.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoPlayerSelect() => Pick(spawnedCards[selected], true);

    public void Pick(GameObject card, bool clear)
    {
        card.GetComponent<ApplyCardStats>().Pick(pickrID, pickerType);
        pickrID = -1;
    }
}
