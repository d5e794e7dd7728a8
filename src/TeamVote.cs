/*
 * Runs a team vote over which offered card the picking team takes. Run builds a session for the
 * picker team with its lowest player ID as lead, marks the pick in SabotageState and starts the
 * lead's card pick. Update then has the lead's client broadcast the spawned card view IDs, reads
 * left/right and jump input from local voters, and lets the host tally the votes. The result RPC
 * starts a roll animation on every client that gets it, after which the lead's client picks the
 * winning card. State lives in static Session and pending fields, so RPCs that arrive before Run
 * are buffered and replayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using InControl;
using Sonigon;

namespace CardSabotage
{
    /// <summary>
    /// Per-pick vote state shared by Update, the RPC handlers and the roll coroutine; it exists
    /// only while Run is executing.
    /// </summary>
    internal class VoteSession
    {
        public int PickerTeam;
        public int RecipientTeam;
        /// <summary>
        /// Lowest player ID in the picker team; this player's client announces the cards and makes
        /// the final pick.
        /// </summary>
        public int LeadId;
        public List<int> Voters;
        /// <summary>
        /// Voter player ID to chosen card index; a later vote from the same voter overwrites the
        /// earlier one.
        /// </summary>
        public readonly Dictionary<int, int> Votes = new Dictionary<int, int>();
        /// <summary>
        /// Voter ID to the card index its cursor rests on, filled only for voters local to this
        /// client.
        /// </summary>
        public readonly Dictionary<int, int> Cursors = new Dictionary<int, int>();
        /// <summary>
        /// Last stick direction per voter (-1, 0 or 1), so the cursor moves once per push rather
        /// than on every frame the stick is held.
        /// </summary>
        public readonly Dictionary<int, int> LastStick = new Dictionary<int, int>();
        public List<GameObject> Cards;
        /// <summary>
        /// Unscaled time when the cards arrived; the vote window counts from here, separately on
        /// each client.
        /// </summary>
        public float CardsReadyTime;
        public bool CardsReady => Cards != null;
        public bool ResolveSent;
        public bool Resolved;
        public int Winner = -1;
        /// <summary>
        /// Card indices that shared the highest vote count; Winner is one of them.
        /// </summary>
        public int[] Tied;
        public bool Rolling;
        /// <summary>
        /// Card index highlighted by the roll; -1 until rolling starts, which leaves every card
        /// unhighlighted.
        /// </summary>
        public int RollIndex = -1;
        /// <summary>
        /// Set by Run's finally block; Update, OnGUI and the roll coroutine stop once it is true.
        /// </summary>
        public bool Finished;
    }

    internal class TeamVoteController : MonoBehaviour
    {
        public const float VoteSeconds = 20f;

        internal static TeamVoteController Instance;
        internal static VoteSession Session;

        /// <summary>
        /// RPCs can arrive before this client's Run has created a session, so votes, card IDs and
        /// the result are parked here and replayed by Run.
        /// </summary>
        private static readonly List<KeyValuePair<int, int>> pendingVotes = new List<KeyValuePair<int, int>>();
        private static int[] pendingCardIds;
        private static int[] pendingTied;
        private static int pendingWinner = -1;
        private static readonly System.Random rng = new System.Random();

        private GUIStyle labelStyle;
        private GUIStyle headerStyle;

        /// <summary>
        /// ApplyResult is static but must start a coroutine on a live component, which it reaches
        /// through Instance.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        internal static void ClearPending()
        {
            pendingCardIds = null;
            pendingVotes.Clear();
            pendingTied = null;
            pendingWinner = -1;
        }

        /// <summary>
        /// Members are sorted so every client chooses the same lead. An empty team ends at once
        /// without touching SabotageState.
        /// </summary>
        public static IEnumerator Run(int pickerTeam, int recipientTeam)
        {
            var members = PlayerManager.instance.players
                .Where(p => p.teamID == pickerTeam)
                .Select(p => p.playerID)
                .OrderBy(id => id)
                .ToList();
            if (members.Count == 0)
                yield break;

            var session = new VoteSession
            {
                PickerTeam = pickerTeam,
                RecipientTeam = recipientTeam,
                LeadId = members[0],
                Voters = members,
            };
            Session = session;
            SabotageState.CurrentPickerId = session.LeadId;
            SabotageState.CurrentRecipientId = recipientTeam;
            SabotageState.RecipientIsTeam = true;
            SabotageState.PickInProgress = true;

            // Replay order matters: cards first so the roll can use them, then votes, then the
            // result; pending state is cleared so it cannot carry into the next pick.
            if (pendingCardIds != null)
                ApplyCards(session, pendingCardIds);
            foreach (var kv in pendingVotes)
                session.Votes[kv.Key] = kv.Value;
            if (pendingTied != null)
                ApplyResult(session, pendingTied, pendingWinner);
            ClearPending();

            try
            {
                CardChoiceVisuals.instance.Show(session.LeadId, true);
                // Only the lead runs the actual pick; the rest of the team steers it through votes
                // and RollAndPick.
                yield return CardChoice.instance.DoPick(1, session.LeadId, PickerType.Player);
            }
            finally
            {
                session.Finished = true;
                Session = null;
                SabotageState.RecipientIsTeam = false;
                SabotageState.PickInProgress = false;
                SabotageState.CurrentPickerId = -1;
                SabotageState.CurrentRecipientId = -1;
            }
        }

        /// <summary>
        /// True only if the player exists and its Photon view belongs to this client; a missing
        /// player counts as not local.
        /// </summary>
        private static bool IsLocal(int playerId)
        {
            var player = SabotageUtil.GetPlayer(playerId);
            return player != null && player.data != null && player.data.view != null && player.data.view.IsMine;
        }

        private static bool IsHost => PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient;

        /// <summary>
        /// The lead's client keeps trying to announce cards until they are ready; after that, local
        /// input is read and the host checks for resolution until a result arrives, and highlights
        /// refresh every frame.
        /// </summary>
        private void Update()
        {
            var s = Session;
            if (s == null || s.Finished) return;

            if (!s.CardsReady && IsLocal(s.LeadId))
                TryAnnounceCards();
            if (!s.CardsReady) return;

            if (!s.Resolved)
            {
                HandleLocalInput(s);
                if (IsHost)
                    TryResolve(s);
            }

            UpdateHighlights(s);
        }

        /// <summary>
        /// Reads CardChoice's private fields by reflection and waits until every slot is spawned
        /// and the spawn animation has stopped; e.g. 3 children with only 2 spawned cards means
        /// trying again next frame.
        /// </summary>
        private static void TryAnnounceCards()
        {
            var cc = Traverse.Create(CardChoice.instance);
            var spawned = cc.Field("spawnedCards").GetValue<List<GameObject>>();
            var children = cc.Field("children").GetValue<Transform[]>();
            var isPlaying = cc.Field("isPlaying").GetValue<bool>();
            if (spawned == null || children == null || isPlaying) return;
            if (spawned.Count == 0 || spawned.Count < children.Length) return;
            if (spawned.Any(c => c == null)) return;

            var ids = spawned.Select(c => c.GetComponent<PhotonView>().ViewID).ToArray();
            NetworkingManager.RPC_Others(typeof(TeamVoteController), nameof(RPC_VoteCards), ids);
            // Applied locally too, since RPC_Others skips the sender.
            RPC_VoteCards(ids);
        }

        private static void HandleLocalInput(VoteSession s)
        {
            int n = s.Cards.Count;
            foreach (var id in s.Voters)
            {
                if (!IsLocal(id)) continue;
                var actions = SabotageUtil.GetPlayer(id).data.playerActions;
                if (actions == null) continue;

                // A new voter's cursor starts mid-row: with 5 cards at index 2, with 4 cards also
                // at index 2.
                if (!s.Cursors.TryGetValue(id, out var cursor))
                    cursor = n / 2;

                int stick = 0;
                if (actions.Right.Value > 0.7f) stick = 1;
                // Left is checked last, so it wins when both directions pass 0.7.
                if (actions.Left.Value > 0.7f) stick = -1;
                s.LastStick.TryGetValue(id, out var prevStick);
                // Moves only on a change of direction, so holding right steps once; the clamp
                // keeps the cursor within 0..n-1.
                if (stick != 0 && stick != prevStick)
                    cursor = Mathf.Clamp(cursor + stick, 0, n - 1);
                s.LastStick[id] = stick;
                s.Cursors[id] = cursor;

                if (actions.Jump.WasPressed)
                {
                    // No-op re-votes are skipped outright.
                    if (!(s.Votes.TryGetValue(id, out var current) && current == cursor))
                    {
                        NetworkingManager.RPC_Others(typeof(TeamVoteController), nameof(RPC_CastVote), id, cursor);
                        RPC_CastVote(id, cursor);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves once every voter still present has voted or the vote window has passed;
        /// ResolveSent makes it run only once.
        /// </summary>
        private static void TryResolve(VoteSession s)
        {
            if (s.ResolveSent) return;

            var connected = s.Voters.Where(v => SabotageUtil.GetPlayer(v) != null).ToList();
            bool allVoted = connected.All(v => s.Votes.ContainsKey(v));
            bool timedOut = Time.unscaledTime - s.CardsReadyTime > VoteSeconds;
            if (!allVoted && !timedOut) return;

            s.ResolveSent = true;

            int n = s.Cards.Count;
            var counts = new int[n];
            // Out-of-range indices are ignored. Votes from players who have left still count; only
            // the all-voted check drops them.
            foreach (var kv in s.Votes)
                if (kv.Value >= 0 && kv.Value < n) counts[kv.Value]++;
            int max = counts.Max();
            // With no votes, max is 0 and every card ties. E.g. counts {2,0,2} give tied {0,2},
            // and the winner is drawn at random from those two.
            var tied = Enumerable.Range(0, n).Where(i => counts[i] == max).ToArray();
            int winner = tied[rng.Next(tied.Length)];

            // The host draws the winner and sends it, so every client rolls onto the same card.
            NetworkingManager.RPC_Others(typeof(TeamVoteController), nameof(RPC_VoteResult), tied, winner);
            RPC_VoteResult(tied, winner);
        }

        [UnboundRPC]
        public static void RPC_VoteCards(int[] viewIds)
        {
            if (Session == null)
            {
                pendingCardIds = viewIds;
                return;
            }
            ApplyCards(Session, viewIds);
        }

        /// <summary>
        /// Only the first card list is kept. View IDs this client cannot resolve become null
        /// entries, which later code skips.
        /// </summary>
        private static void ApplyCards(VoteSession s, int[] viewIds)
        {
            if (s.CardsReady) return;
            s.Cards = viewIds.Select(id =>
            {
                var pv = PhotonNetwork.GetPhotonView(id);
                return pv != null ? pv.gameObject : null;
            }).ToList();
            s.CardsReadyTime = Time.unscaledTime;
        }

        [UnboundRPC]
        public static void RPC_CastVote(int voterId, int cardIndex)
        {
            if (Session == null)
            {
                pendingVotes.Add(new KeyValuePair<int, int>(voterId, cardIndex));
                return;
            }
            // Votes arriving after the result are dropped, so the shown tallies stop changing.
            if (Session.Resolved) return;
            Session.Votes[voterId] = cardIndex;
        }

        [UnboundRPC]
        public static void RPC_VoteResult(int[] tied, int winner)
        {
            if (Session == null)
            {
                pendingTied = tied;
                pendingWinner = winner;
                return;
            }
            ApplyResult(Session, tied, winner);
        }

        private static void ApplyResult(VoteSession s, int[] tied, int winner)
        {
            // Keeps a repeated or replayed result from starting a second roll.
            if (s.Resolved) return;
            s.Resolved = true;
            s.Tied = tied;
            s.Winner = winner;
            Instance.StartCoroutine(Instance.RollAndPick(s));
        }

        /// <summary>
        /// Waits up to 5 seconds for cards, spins through the tied cards when there is more than
        /// one, then has only the lead's client pick.
        /// </summary>
        private IEnumerator RollAndPick(VoteSession s)
        {
            float waited = 0f;
            while (!s.CardsReady && waited < 5f && !s.Finished)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }

            s.Rolling = true;
            if (s.Tied.Length > 1)
            {
                int len = s.Tied.Length;
                int winnerPos = Array.IndexOf(s.Tied, s.Winner);
                // At least 3 laps and about 16 ticks. E.g. tied {0,2}, winner 2: len 2, winnerPos
                // 1, laps max(3,8)=8, steps 17; k=17 gives Tied[17%2]=Tied[1]=2, the winner.
                int laps = Mathf.Max(3, Mathf.CeilToInt(16f / len));
                int steps = laps * len + winnerPos;
                // Ease-out: fast start, decelerate onto the winner.
                for (int k = 0; k <= steps; k++)
                {
                    if (s.Finished) yield break;
                    s.RollIndex = s.Tied[k % len];
                    Tick(s.RollIndex);
                    float t = (float)k / steps;
                    // Delay grows with the cube of progress, from 0.035s up to 0.55s.
                    yield return new WaitForSecondsRealtime(Mathf.Lerp(0.035f, 0.55f, t * t * t));
                }
            }
            s.RollIndex = s.Winner;
            Tick(s.Winner);
            yield return new WaitForSecondsRealtime(s.Tied.Length > 1 ? 1.1f : 0.7f);
            s.Rolling = false;

            // Stops if Run ended or a newer session replaced this one during the roll.
            if (s.Finished || Session != s) yield break;
            if (!IsLocal(s.LeadId)) yield break;

            var picked = s.Winner >= 0 && s.Winner < s.Cards.Count ? s.Cards[s.Winner] : null;
            // Falls back to the first surviving card when the winning index is out of range or its
            // object is gone.
            if (picked == null)
                picked = s.Cards.FirstOrDefault(c => c != null);
            if (picked == null) yield break;

            SetHighlight(s, -1);
            CardChoice.instance.Pick(picked, false);
            CardChoice.instance.pickrID = -1;
        }

        /// <summary>
        /// Calls CardChoiceVisuals' private RPCA_SetCurrentSelected by reflection to move its
        /// selection marker; a failure is logged so the roll continues.
        /// </summary>
        private static void Tick(int index)
        {
            try
            {
                Traverse.Create(CardChoiceVisuals.instance).Method("RPCA_SetCurrentSelected", index).GetValue();
            }
            catch (Exception e)
            {
                CardSabotagePlugin.Log("Roll tick failed: " + e.Message);
            }
        }

        /// <summary>
        /// Before the result, every card under any local cursor is highlighted; after it, only the
        /// roll's current card.
        /// </summary>
        private static void UpdateHighlights(VoteSession s)
        {
            if (s.Resolved)
            {
                SetHighlight(s, s.RollIndex);
                return;
            }
            var active = new HashSet<int>(s.Cursors.Values);
            for (int i = 0; i < s.Cards.Count; i++)
                SetSelected(s.Cards[i], active.Contains(i));
        }

        private static void SetHighlight(VoteSession s, int index)
        {
            for (int i = 0; i < s.Cards.Count; i++)
                SetSelected(s.Cards[i], i == index);
        }

        private static void SetSelected(GameObject card, bool on)
        {
            if (card == null) return;
            var visuals = card.GetComponentInChildren<CardVisuals>();
            if (visuals != null)
                visuals.ChangeSelected(on);
        }

        /// <summary>
        /// Draws a header for the current phase and, during voting, a label under each card with
        /// its vote count, voters and local cursors.
        /// </summary>
        private void OnGUI()
        {
            var s = Session;
            if (s == null || s.Finished) return;
            EnsureStyles();

            string header;
            if (!s.CardsReady)
                header = "TEAM " + (s.PickerTeam + 1) + " IS VOTING...";
            else if (s.Rolling && s.Tied != null && s.Tied.Length > 1)
                header = "TIE! ROLLING...";
            else if (s.Resolved)
                header = "CARD CHOSEN";
            else
            {
                // Seconds left, rounded up and never negative.
                int left = Mathf.Max(0, Mathf.CeilToInt(VoteSeconds - (Time.unscaledTime - s.CardsReadyTime)));
                header = $"VOTE: LEFT/RIGHT TO MOVE, JUMP TO VOTE   {s.Votes.Count}/{s.Voters.Count} VOTED   {left}s";
            }
            GUI.Label(new Rect(0f, 70f, Screen.width, 40f), header, headerStyle);

            if (!s.CardsReady || s.Resolved) return;

            var cam = MainCam.instance != null && MainCam.instance.cam != null ? MainCam.instance.cam : Camera.main;
            if (cam == null) return;
            for (int i = 0; i < s.Cards.Count; i++)
            {
                var card = s.Cards[i];
                if (card == null) continue;
                var sp = cam.WorldToScreenPoint(card.transform.position);
                // A negative z means the card is behind the camera.
                if (sp.z < 0f) continue;

                // Players are shown as P plus their ID plus one, so player 0 appears as P1.
                var voters = s.Votes.Where(kv => kv.Value == i).Select(kv => "P" + (kv.Key + 1)).ToList();
                var cursors = s.Cursors.Where(kv => kv.Value == i).Select(kv => "P" + (kv.Key + 1)).ToList();

                string label = voters.Count + (voters.Count == 1 ? " VOTE" : " VOTES");
                if (voters.Count > 0)
                    label += "\n" + string.Join(" ", voters);
                if (cursors.Count > 0)
                    label += "\n^ " + string.Join(" ", cursors);

                // GUI y runs from the top while screen y runs from the bottom, so it is flipped,
                // then moved down by a fifth of the screen height to sit below the card.
                float y = Screen.height - sp.y + Screen.height * 0.2f;
                GUI.Label(new Rect(sp.x - 110f, y, 220f, 90f), label, labelStyle);
            }
        }

        /// <summary>
        /// Styles are built once on the first OnGUI call, since GUI.skin can only be read inside
        /// OnGUI.
        /// </summary>
        private void EnsureStyles()
        {
            if (labelStyle != null) return;
            labelStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.UpperCenter,
                fontSize = 22,
                fontStyle = FontStyle.Bold,
            };
            labelStyle.normal.textColor = new Color(1f, 0.85f, 0.3f);
            headerStyle = new GUIStyle(labelStyle)
            {
                fontSize = 24,
                alignment = TextAnchor.MiddleCenter,
            };
            headerStyle.normal.textColor = Color.white;
        }
    }
}
