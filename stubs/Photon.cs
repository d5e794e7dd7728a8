// Stand-in for Photon PUN (networking). One process is one client, with no other clients; views
// are found by their ViewID while they are live.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsMasterClient;
        public static bool OfflineMode;
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

        public static PhotonView GetPhotonView(int viewID) => views.TryGetValue(viewID, out var view) ? view : null;
    }

    public class PhotonView : Component
    {
        private int viewID;
        public bool IsMine;

        public int ViewID
        {
            get => viewID;
            set { viewID = value; PhotonNetwork.views[value] = this; }
        }
    }
}
