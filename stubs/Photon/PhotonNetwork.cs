// Stand-in for Photon.Pun.PhotonNetwork (PUN 2's static client API): connection state, lobbies,
// rooms, callbacks to registered targets, network instantiation through the prefab pool, network
// destroy and buffered-RPC removal. The server side is simulated in-process (PhotonServer.cs); every
// answer arrives on a later frame.
// Host-facing members: PrefabPool (a DefaultPool whose ResourceCache the host fills), SerializationRate.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    /// <summary>Supplies the prefabs for PhotonNetwork.Instantiate; must return the instance inactive.</summary>
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>The default prefab pool: clones the prefab registered under the name (Unity's Resources supply them in the game).</summary>
    public class DefaultPool : IPunPrefabPool
    {
        /// <summary>Host: prefab assets by the name PhotonNetwork.Instantiate is called with.</summary>
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                Debug.LogError($"DefaultPool failed to load \"{prefabId}\". Make sure it's in a \"Resources\" folder. Or use PhotonNetwork.PrefabPool.");
                return null;
            }
            // The clone is made inactive, so the caller can set it up before Awake runs.
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }

    public static class PhotonNetwork
    {
        /// <summary>
        /// Here PhotonNetwork.Time is Unity's frame clock plus this offset, so it starts near 1000
        /// seconds and does not wrap. In PUN it is the server's clock, which every client of a room
        /// reads alike, and it wraps around when its millisecond counter overflows.
        /// </summary>
        private const double ServerTimeOffset = 1000.0;

        private static readonly List<object> callbackTargets = new List<object>();
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static readonly Dictionary<int, int> lastViewNumber = new Dictionary<int, int>();

        static PhotonNetwork()
        {
            PhotonServer.Hook();
        }

        internal static void EnsureCreated()
        {
        }

        // ---------------- state ----------------

        /// <summary>The local player; exists before connecting, its NickName can be set any time.</summary>
        public static Player LocalPlayer { get; private set; } = new Player(-1, "", true);

        public static ClientState NetworkClientState { get; internal set; } = ClientState.PeerCreated;

        public static bool IsConnected => NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected;

        public static bool IsConnectedAndReady
        {
            get
            {
                switch (NetworkClientState)
                {
                    case ClientState.PeerCreated:
                    case ClientState.Disconnected:
                    case ClientState.Disconnecting:
                    case ClientState.DisconnectingFromGameServer:
                    case ClientState.DisconnectingFromMasterServer:
                    case ClientState.DisconnectingFromNameServer:
                    case ClientState.Authenticating:
                    case ClientState.ConnectingToGameServer:
                    case ClientState.ConnectingToMasterServer:
                    case ClientState.ConnectingToNameServer:
                    case ClientState.ConnectWithFallbackProtocol:
                    case ClientState.Joining:
                    case ClientState.Leaving:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public static bool InRoom => NetworkClientState == ClientState.Joined;

        public static Room CurrentRoom { get; internal set; }

        public static TypedLobby CurrentLobby { get; internal set; }

        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;

        /// <summary>The players of the current room sorted by ActorNumber (empty when not in a room).</summary>
        public static Player[] PlayerList => CurrentRoom != null ? CurrentRoom.SortedPlayers : Array.Empty<Player>();

        /// <summary>Server time in seconds: the frame clock plus a fixed offset, so it only moves forward.</summary>
        public static double Time => UnityEngine.Time.time + ServerTimeOffset;

        public static bool AutomaticallySyncScene { get; set; }

        public static float KeepAliveInBackground { get; set; } = 60f;

        /// <summary>How often per second the owner's views call OnPhotonSerializeView.</summary>
        public static int SerializationRate { get; set; } = 10;

        public static LoadBalancingClient NetworkingClient { get; private set; } = new LoadBalancingClient();

        /// <summary>Host: the pool PhotonNetwork.Instantiate takes prefabs from; by default a DefaultPool whose ResourceCache the host fills.</summary>
        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();

        /// <summary>The live, registered PhotonViews.</summary>
        public static IEnumerable<PhotonView> PhotonViewCollection => LiveViews();

        private static bool OnMasterServer =>
            NetworkClientState == ClientState.ConnectedToMasterServer ||
            NetworkClientState == ClientState.JoiningLobby ||
            NetworkClientState == ClientState.JoinedLobby;

        private static bool InLobby => NetworkClientState == ClientState.JoinedLobby || NetworkClientState == ClientState.JoiningLobby;

        // ---------------- connection ----------------

        /// <summary>Starts connecting; on a later frame (if PhotonServer.Reachable) the client is on the master server and OnConnectedToMaster is called.</summary>
        public static bool ConnectUsingSettings()
        {
            if (NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected)
            {
                Debug.LogError($"ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: {NetworkClientState}");
                return false;
            }
            NetworkClientState = ClientState.ConnectingToMasterServer;
            PhotonServer.Connect();
            return true;
        }

        /// <summary>State Disconnecting now; on a later frame Disconnected (leaving any room silently) and OnDisconnected(DisconnectByClientLogic).</summary>
        public static void Disconnect()
        {
            if (NetworkClientState == ClientState.PeerCreated || NetworkClientState == ClientState.Disconnected || NetworkClientState == ClientState.Disconnecting) return;
            NetworkClientState = ClientState.Disconnecting;
            PhotonServer.Disconnect();
        }

        // ---------------- matchmaking ----------------

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (!OnMasterServer)
            {
                Debug.LogError($"JoinLobby failed. Client is not on the Master Server or not ready (state: {NetworkClientState}).");
                return false;
            }
            TypedLobby lobby = typedLobby ?? TypedLobby.Default;
            CurrentLobby = lobby;
            NetworkClientState = ClientState.JoiningLobby;
            PhotonServer.JoinLobby(lobby);
            return true;
        }

        /// <summary>Joins an open, visible, not full room of the lobby the client is in (or the default lobby); else OnJoinRandomFailed.</summary>
        public static bool JoinRandomRoom()
        {
            if (!OnMasterServer)
            {
                Debug.LogError($"JoinRandomRoom failed. Client is not on the Master Server or not ready (state: {NetworkClientState}).");
                return false;
            }
            TypedLobby lobby = InLobby ? CurrentLobby ?? TypedLobby.Default : TypedLobby.Default;
            PhotonServer.JoinRandomRoom(lobby, BeginJoin());
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!OnMasterServer)
            {
                Debug.LogError($"CreateRoom failed. Client is not on the Master Server or not ready (state: {NetworkClientState}).");
                return false;
            }
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            TypedLobby lobby = typedLobby ?? (InLobby ? CurrentLobby ?? TypedLobby.Default : TypedLobby.Default);
            RoomOptions options = new RoomOptions();
            if (roomOptions != null)
            {
                options.MaxPlayers = roomOptions.MaxPlayers;
                options.IsOpen = roomOptions.IsOpen;
                options.IsVisible = roomOptions.IsVisible;
                // Only these four options reach the simulated server, and any other setting in the
                // given RoomOptions is dropped here. PUN sends the whole RoomOptions to the server
                // when it creates a room.
                options.CustomRoomProperties = roomOptions.CustomRoomProperties != null ? Props.Copy(roomOptions.CustomRoomProperties) : null;
            }
            PhotonServer.CreateRoom(name, options, lobby, BeginJoin());
            return true;
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!OnMasterServer)
            {
                Debug.LogError($"JoinRoom failed. Client is not on the Master Server or not ready (state: {NetworkClientState}).");
                return false;
            }
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            PhotonServer.JoinRoom(roomName, BeginJoin());
            return true;
        }

        /// <summary>State Leaving now; on a later frame OnLeftRoom (state ConnectingToMasterServer), then on the next OnConnectedToMaster.</summary>
        public static bool LeaveRoom(bool becomingInactive = true)
        {
            if (CurrentRoom == null)
            {
                Debug.LogWarning($"PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one. State: {NetworkClientState}");
                return false;
            }
            if (NetworkClientState != ClientState.Joined)
            {
                Debug.LogError($"LeaveRoom() is not allowed in state {NetworkClientState}.");
                return false;
            }
            // The becomingInactive argument is ignored in this stub. In PUN it decides whether the
            // player stays in the room as an inactive actor (when the room keeps players for a
            // PlayerTtl) or leaves it for good.
            NetworkClientState = ClientState.Leaving;
            PhotonServer.LeaveRoom();
            return true;
        }

        private static ClientState BeginJoin()
        {
            ClientState back = NetworkClientState == ClientState.JoiningLobby ? ClientState.JoinedLobby : NetworkClientState;
            NetworkClientState = ClientState.Joining;
            return back;
        }

        /// <summary>Loads the scene through SceneManager.LoadScene (AutomaticallySyncScene is only kept as a flag).</summary>
        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        // ---------------- callbacks ----------------

        public static void AddCallbackTarget(object target)
        {
            if (target == null || target is PhotonView || callbackTargets.Contains(target)) return;
            callbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target)
        {
            if (target != null) callbackTargets.Remove(target);
        }

        /// <summary>Calls the callback on every registered MonoBehaviourPunCallbacks, skipping those removed or destroyed meanwhile.</summary>
        internal static void RaiseCallbacks(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (object target in callbackTargets.ToArray())
            {
                // Only targets that are MonoBehaviourPunCallbacks are called here. A registered
                // object that implements only PUN's callback interfaces, such as
                // IMatchmakingCallbacks, stays in the list but never hears anything, whereas PUN
                // calls every registered target through each callback interface it implements.
                if (!(target is MonoBehaviourPunCallbacks mb) || !callbackTargets.Contains(target)) continue;
                if (!Object.IsAlive(mb)) continue;
                try
                {
                    call(mb);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---------------- views ----------------

        internal static IEnumerable<PhotonView> LiveViews()
        {
            foreach (int id in views.Where(p => !Object.IsAlive(p.Value)).Select(p => p.Key).ToArray()) views.Remove(id);
            return views.Values.ToArray();
        }

        internal static PhotonView FindView(int viewId) => views.TryGetValue(viewId, out PhotonView view) && Object.IsAlive(view) ? view : null;

        internal static void RegisterView(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out PhotonView old) && !ReferenceEquals(old, view) && Object.IsAlive(old))
            {
                Debug.LogError($"PhotonView ID duplicate found: {view.ViewID}. New: {view} old: {old}. Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'. Destroying old entry, adding new.");
            }
            // On a duplicate ViewID this stub only replaces the table entry, and the older view's
            // object stays alive. PUN also removes the old object locally after logging the same
            // error.
            views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view, int viewId)
        {
            if (views.TryGetValue(viewId, out PhotonView current) && ReferenceEquals(current, view)) views.Remove(viewId);
        }

        /// <summary>A free ViewID: actorNumber * 1000 + n (n 1..999); actor 0 for scene views.</summary>
        internal static int AllocateViewId(int actorNumber)
        {
            int last = lastViewNumber.TryGetValue(actorNumber, out int l) ? l : 0;
            for (int i = 1; i <= 999; i++)
            {
                int n = (last + i - 1) % 999 + 1;
                int id = actorNumber * 1000 + n;
                if (FindView(id) == null)
                {
                    lastViewNumber[actorNumber] = n;
                    return id;
                }
            }
            Debug.LogError($"AllocateViewID() failed. The player with actor number {actorNumber} has no ViewIDs left.");
            return 0;
        }

        // ---------------- instantiate and destroy ----------------

        /// <summary>
        /// Clones the prefab registered under that name (see PrefabPool) inactive, gives its PhotonViews
        /// ViewIDs owned by the local player, then activates it (Awake sees photonView.IsMine).
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (CurrentRoom == null || !InRoom)
            {
                Debug.LogError($"Can not Instantiate before the client joined/created a room. State: {NetworkClientState}");
                return null;
            }
            return NetworkInstantiate(LocalPlayer, prefabName, position, rotation);
        }

        internal static GameObject NetworkInstantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (PrefabPool == null)
            {
                Debug.LogError("PhotonNetwork.PrefabPool is null.");
                return null;
            }
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            if (go.activeSelf) Debug.LogWarning($"PrefabPool.Instantiate() should return an inactive GameObject. {PrefabPool.GetType().Name} returned an active object. PrefabId: {prefabName}");
            PhotonView[] photonViews = go.GetComponentsInChildren<PhotonView>(true);
            if (photonViews.Length == 0)
            {
                Debug.LogError($"PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: {prefabName}");
                Object.Destroy(go);
                return null;
            }
            foreach (PhotonView view in photonViews)
            {
                view.SetupInstantiated(AllocateViewId(owner.ActorNumber), owner, go);
            }
            go.SetActive(true);
            return go;
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because it's null.");
                return;
            }
            PhotonView[] photonViews = targetGo.GetComponentsInChildren<PhotonView>(true);
            if (photonViews.Length == 0)
            {
                Debug.LogError($"Failed to 'network-remove' GameObject because has no PhotonView components: {targetGo}");
                return;
            }
            if (CurrentRoom != null && !photonViews[0].IsMine)
            {
                Debug.LogError($"Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: {photonViews[0]}");
                return;
            }
            LocalDestroy(targetGo);
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null)
            {
                Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
                return;
            }
            Destroy(targetView.gameObject);
        }

        /// <summary>Unregisters the object's views at once and destroys it (end of frame).</summary>
        internal static void LocalDestroy(GameObject go)
        {
            PhotonView[] photonViews = go.GetComponentsInChildren<PhotonView>(true);
            bool instantiated = false;
            foreach (PhotonView view in photonViews)
            {
                instantiated |= view.isInstantiated;
                UnregisterView(view, view.ViewID);
            }
            if (instantiated && PrefabPool != null) PrefabPool.Destroy(go);
            else Object.Destroy(go);
        }

        /// <summary>Owner or master client only; the stand-in server buffers no RPCs, so nothing else happens.</summary>
        public static void RemoveRPCs(PhotonView targetPhotonView)
        {
            if (targetPhotonView == null) return;
            if (!IsConnected)
            {
                Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
                return;
            }
            if (!targetPhotonView.IsMine && !IsMasterClient)
            {
                Debug.LogError($"Error: PhotonNetwork.RemoveRPCs({targetPhotonView}) only possible for your own views or, as master client, for others.");
            }
        }

        // ---------------- reset ----------------

        internal static void ResetClient()
        {
            callbackTargets.RemoveAll(t => t is Object o && !Object.IsAlive(o));
            LiveViews();
            lastViewNumber.Clear();
            LocalPlayer = new Player(-1, "", true);
            NetworkClientState = ClientState.PeerCreated;
            CurrentRoom = null;
            CurrentLobby = null;
            AutomaticallySyncScene = false;
            KeepAliveInBackground = 60f;
            SerializationRate = 10;
            NetworkingClient = new LoadBalancingClient();
            PrefabPool = new DefaultPool();
        }
    }
}
