// Stand-in for Photon's server (the Photon Cloud master and game servers), which is not rebuilt: an
// in-process simulation with ONE local client. It keeps the rooms and their players (no RPCs are
// buffered: no late-joining client is simulated), and delivers every answer and event to the client on a later frame (queued, dispatched in
// order at Engine.FrameStarted), as the real client receives them. Other players are simulated by the
// host through the members below.
// Host-facing members: Reachable, DropConnection, AddPlayer, SetPlayerProperties, SetRoomProperties,
// RemovePlayer, OpenRoom, Rooms, Instantiate, SendRpc, SendSerialization, Reset.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Photon.Realtime
{
    /// <summary>
    /// Host: the stand-in for Photon's server. Changes the host makes to the room the local client is in
    /// reach the client on the next frame (with the matching callback), in order with the client's own
    /// operations; changes to other rooms apply at once (no client sees them).
    /// </summary>
    public static class PhotonServer
    {
        private sealed class Pending
        {
            internal int tick;
            internal int epoch;
            internal Action action;
            internal bool answer;
        }

        private const int Unbound = -1;

        private static readonly List<Pending> queue = new List<Pending>();
        private static readonly List<Room> rooms = new List<Room>();
        private static int ticks;
        private static int epoch;
        private static bool connectPending;
        private static int connectRequestTick;
        private static float nextSerializeTime;

        static PhotonServer()
        {
            Engine.FrameStarted += Tick;
        }

        /// <summary>Runs the static constructor, which hooks the server into the frame loop.</summary>
        internal static void Hook()
        {
        }

        /// <summary>Host: whether the server answers; while false, a connect stays in ConnectingToMasterServer and the answers to other operations wait.</summary>
        public static bool Reachable = true;

        /// <summary>Host: the rooms on the server, oldest first.</summary>
        public static IReadOnlyList<Room> Rooms => rooms.ToArray();

        private static Room GetRoom(string name) => rooms.FirstOrDefault(r => r.Name == name);

        /// <summary>Host: the connection is lost with that cause: on the next frame the client leaves any room silently, is Disconnected and OnDisconnected(cause) is called.</summary>
        public static void DropConnection(DisconnectCause cause)
        {
            Enqueue(Unbound, () =>
            {
                ClientState state = PhotonNetwork.NetworkClientState;
                if (state == ClientState.PeerCreated || state == ClientState.Disconnected) return;
                EndConnection();
                PhotonNetwork.RaiseCallbacks(t => t.OnDisconnected(cause));
            });
        }

        /// <summary>Host: another player joins the room the local client is in; on the next frame OnPlayerEnteredRoom is called. Returns that player.</summary>
        public static Player AddPlayer(string nickName)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null)
            {
                Debug.LogError("PhotonServer.AddPlayer: the local client is not in a room; pass the room to join.");
                return null;
            }
            return AddPlayer(room, nickName);
        }

        /// <summary>Host: another player joins that room (not checked against IsOpen or MaxPlayers). Returns that player.</summary>
        public static Player AddPlayer(Room room, string nickName)
        {
            if (room == null || !rooms.Contains(room))
            {
                Debug.LogError("PhotonServer.AddPlayer: the room is not on the server.");
                return null;
            }
            Player player = new Player(room.nextActorNumber++, nickName, false);
            ForRoom(room, () =>
            {
                if (!rooms.Contains(room))
                {
                    Debug.LogWarning($"PhotonServer.AddPlayer: room '{room.Name}' was closed before {player} could join.");
                    return;
                }
                room.AddPlayer(player);
                if (IsClientIn(room)) PhotonNetwork.RaiseCallbacks(t => t.OnPlayerEnteredRoom(player));
            });
            return player;
        }

        /// <summary>Host: another player leaves its room: its network-instantiated objects are destroyed, the next player becomes master if needed (OnMasterClientSwitched), then OnPlayerLeftRoom.</summary>
        public static void RemovePlayer(Player player)
        {
            if (player == null || player.IsLocal)
            {
                Debug.LogError("PhotonServer.RemovePlayer: pass another player (the local client leaves with LeaveRoom, Disconnect or DropConnection).");
                return;
            }
            Room room = player.room;
            if (room == null)
            {
                Debug.LogWarning($"PhotonServer.RemovePlayer: {player} is not in a room.");
                return;
            }
            ForRoom(room, () =>
            {
                if (player.room != room) return;
                bool notify = IsClientIn(room);
                if (notify) DestroyInstantiated(v => v.OwnerActorNr == player.ActorNumber && v.Owner == player);
                Player newMaster = room.RemovePlayer(player);
                if (room.PlayerCount == 0) rooms.Remove(room);
                if (!notify) return;
                if (newMaster != null) PhotonNetwork.RaiseCallbacks(t => t.OnMasterClientSwitched(newMaster));
                PhotonNetwork.RaiseCallbacks(t => t.OnPlayerLeftRoom(player));
            });
        }

        /// <summary>Host: another player sets a player's custom properties (null removes a key); OnPlayerPropertiesUpdate follows on the next frame when the local client is in that room.</summary>
        public static void SetPlayerProperties(Player player, Hashtable properties)
        {
            if (player == null || properties == null) return;
            Hashtable changes = Props.StringKeysOnly(properties);
            if (player.room == null)
            {
                Props.Merge(player.CustomProperties, changes);
                return;
            }
            ForRoom(player.room, () => ApplyPlayerProperties(player, changes));
        }

        /// <summary>Host: another player sets a room's custom properties (null removes a key); OnRoomPropertiesUpdate follows on the next frame when the local client is in that room.</summary>
        public static void SetRoomProperties(Room room, Hashtable properties)
        {
            if (room == null || properties == null) return;
            Hashtable changes = Props.StringKeysOnly(properties);
            ForRoom(room, () => ApplyRoomProperties(room, changes));
        }

        /// <summary>Host: a room opened by another player (e.g. a friend's private room), with that player inside as master. Null if the name is taken.</summary>
        public static Room OpenRoom(string name, RoomOptions options, TypedLobby lobby, string ownerNickName)
        {
            if (string.IsNullOrEmpty(name) || GetRoom(name) != null)
            {
                Debug.LogError($"PhotonServer.OpenRoom: a room named '{name}' already exists or the name is empty.");
                return null;
            }
            Room room = new Room(name, options, lobby);
            room.AddPlayer(new Player(room.nextActorNumber++, ownerNickName, false));
            rooms.Add(room);
            return room;
        }

        /// <summary>
        /// Host: another player network-instantiates a prefab (from PhotonNetwork.PrefabPool) in the local
        /// client's room; the object arrives now, owned by that player (ViewIDs owner.ActorNumber * 1000 + n).
        /// </summary>
        public static GameObject Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (owner == null || !PhotonNetwork.InRoom || owner.room != PhotonNetwork.CurrentRoom)
            {
                Debug.LogError("PhotonServer.Instantiate: the owner must be a player in the room the local client is in.");
                return null;
            }
            return PhotonNetwork.NetworkInstantiate(owner, prefabName, position, rotation);
        }

        /// <summary>Host: another player's RPC reaches the local client on the next frame (PhotonMessageInfo.Sender is that player).</summary>
        public static void SendRpc(Player sender, PhotonView view, string methodName, params object[] parameters)
        {
            Enqueue(Unbound, () =>
            {
                if (view == null)
                {
                    Debug.LogWarning($"Received RPC \"{methodName}\" for a PhotonView that does not exist anymore.");
                    return;
                }
                RpcInvoker.Execute(view, methodName, parameters ?? Array.Empty<object>(), sender);
            });
        }

        /// <summary>Host: serialized data from the view's owner reaches the local client on the next frame; its observed components read it (OnPhotonSerializeView with a reading stream).</summary>
        public static void SendSerialization(PhotonView view, params object[] data)
        {
            Enqueue(Unbound, () =>
            {
                if (view == null) return;
                RpcInvoker.Serialize(view, new PhotonStream(false, data ?? Array.Empty<object>()), view.Owner);
            });
        }

        /// <summary>Host: forgets rooms, players, queued messages and the connection: back to a fresh, disconnected client (new LocalPlayer, empty prefab pool, default settings).</summary>
        public static void Reset()
        {
            queue.Clear();
            rooms.Clear();
            epoch++;
            connectPending = false;
            nextSerializeTime = 0f;
            Reachable = true;
            PhotonNetwork.ResetClient();
        }

        // ---------------- client operations (called by PhotonNetwork) ----------------

        internal static void Connect()
        {
            connectPending = true;
            connectRequestTick = ticks;
        }

        internal static void Disconnect()
        {
            epoch++;
            connectPending = false;
            Enqueue(epoch, () =>
            {
                EndConnection();
                PhotonNetwork.RaiseCallbacks(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        internal static void JoinLobby(TypedLobby lobby)
        {
            Answer(() =>
            {
                if (PhotonNetwork.NetworkClientState == ClientState.JoiningLobby) PhotonNetwork.NetworkClientState = ClientState.JoinedLobby;
                PhotonNetwork.CurrentLobby = lobby;
                PhotonNetwork.RaiseCallbacks(t => t.OnJoinedLobby());
            });
        }

        internal static void JoinRandomRoom(TypedLobby lobby, ClientState back)
        {
            Answer(() =>
            {
                Room room = rooms.FirstOrDefault(r => r.lobby.SameAs(lobby) && r.IsOpen && r.IsVisible && !r.IsFull && r.PlayerCount > 0);
                if (room == null)
                {
                    PhotonNetwork.NetworkClientState = back;
                    PhotonNetwork.RaiseCallbacks(t => t.OnJoinRandomFailed(32760, "No match found"));
                    return;
                }
                EnterRoom(room, false);
            });
        }

        internal static void CreateRoom(string name, RoomOptions options, TypedLobby lobby, ClientState back)
        {
            Answer(() =>
            {
                if (GetRoom(name) != null)
                {
                    PhotonNetwork.NetworkClientState = back;
                    PhotonNetwork.RaiseCallbacks(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                    return;
                }
                Room room = new Room(name, options, lobby);
                rooms.Add(room);
                EnterRoom(room, true);
            });
        }

        internal static void JoinRoom(string name, ClientState back)
        {
            Answer(() =>
            {
                Room room = GetRoom(name);
                short code = 0;
                string message = null;
                if (room == null)
                {
                    code = 32758;
                    message = "Game does not exist";
                }
                else if (!room.IsOpen)
                {
                    code = 32764;
                    message = "Game closed";
                }
                else if (room.IsFull)
                {
                    code = 32765;
                    message = "Game full";
                }
                if (code != 0)
                {
                    PhotonNetwork.NetworkClientState = back;
                    PhotonNetwork.RaiseCallbacks(t => t.OnJoinRoomFailed(code, message));
                    return;
                }
                EnterRoom(room, false);
            });
        }

        internal static void LeaveRoom()
        {
            Answer(() =>
            {
                LeaveRoomSilently();
                PhotonNetwork.NetworkClientState = ClientState.ConnectingToMasterServer;
                Connect();
                PhotonNetwork.RaiseCallbacks(t => t.OnLeftRoom());
            });
        }

        internal static void SendRoomProperties(Room room, Hashtable changes)
        {
            Answer(() => ApplyRoomProperties(room, changes));
        }

        internal static void SendPlayerProperties(Player player, Hashtable changes)
        {
            Answer(() => ApplyPlayerProperties(player, changes));
        }

        /// <summary>An RPC for all (via the server) comes back on the next frame.</summary>
        internal static void EchoRpc(PhotonView view, string methodName, object[] parameters)
        {
            Player sender = PhotonNetwork.LocalPlayer;
            Answer(() =>
            {
                if (view == null)
                {
                    Debug.LogWarning($"Received RPC \"{methodName}\" for a PhotonView that does not exist anymore.");
                    return;
                }
                RpcInvoker.Execute(view, methodName, parameters, sender);
            });
        }

        // ---------------- dispatch ----------------

        private static void Tick()
        {
            ticks++;
            while (queue.Count > 0 && queue[0].tick < ticks)
            {
                Pending next = queue[0];
                if (next.answer && !Reachable) break;
                queue.RemoveAt(0);
                if (next.epoch != Unbound && next.epoch != epoch) continue;
                try
                {
                    next.action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (connectPending && Reachable && ticks > connectRequestTick && PhotonNetwork.NetworkClientState == ClientState.ConnectingToMasterServer)
            {
                connectPending = false;
                PhotonNetwork.NetworkClientState = ClientState.ConnectedToMasterServer;
                PhotonNetwork.RaiseCallbacks(t => t.OnConnectedToMaster());
            }

            SerializeViews();
        }

        private static void SerializeViews()
        {
            float interval = 1f / Mathf.Max(1, PhotonNetwork.SerializationRate);
            if (!PhotonNetwork.InRoom)
            {
                nextSerializeTime = 0f;
                return;
            }
            if (nextSerializeTime - Time.time > interval) nextSerializeTime = Time.time;
            if (Time.time + 1E-05f < nextSerializeTime) return;
            nextSerializeTime = Time.time + interval;
            foreach (PhotonView view in PhotonNetwork.LiveViews())
            {
                if (!view.isActiveAndEnabled || !view.IsMine) continue;
                if (view.ObservedComponents == null || view.ObservedComponents.Count == 0) continue;
                RpcInvoker.Serialize(view, new PhotonStream(true, null), PhotonNetwork.LocalPlayer);
            }
        }

        private static void Enqueue(int boundEpoch, Action action, bool answer = false)
        {
            // Touching PhotonNetwork makes sure the client exists before its first answer.
            PhotonNetwork.EnsureCreated();
            queue.Add(new Pending { tick = ticks, epoch = boundEpoch, action = action, answer = answer });
        }

        /// <summary>An answer to one of the client's operations: lost if the connection ends first.</summary>
        private static void Answer(Action action) => Enqueue(epoch, action, true);

        /// <summary>A change to a room: queued when the local client is in that room, otherwise applied at once.</summary>
        private static void ForRoom(Room room, Action action)
        {
            if (PhotonNetwork.CurrentRoom == room) Enqueue(Unbound, action);
            else action();
        }

        private static bool IsClientIn(Room room) => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom == room;

        private static void ApplyPlayerProperties(Player player, Hashtable changes)
        {
            Props.Merge(player.CustomProperties, changes);
            if (player.room != null && IsClientIn(player.room))
            {
                Hashtable changed = Props.Copy(changes);
                PhotonNetwork.RaiseCallbacks(t => t.OnPlayerPropertiesUpdate(player, changed));
            }
        }

        private static void ApplyRoomProperties(Room room, Hashtable changes)
        {
            Props.Merge(room.CustomProperties, changes);
            if (IsClientIn(room))
            {
                Hashtable changed = Props.Copy(changes);
                PhotonNetwork.RaiseCallbacks(t => t.OnRoomPropertiesUpdate(changed));
            }
        }

        private static void EnterRoom(Room room, bool created)
        {
            Player local = PhotonNetwork.LocalPlayer;
            local.ActorNumber = -1;
            room.AddPlayer(local);
            PhotonNetwork.CurrentRoom = room;
            PhotonNetwork.NetworkClientState = ClientState.Joined;
            if (created) PhotonNetwork.RaiseCallbacks(t => t.OnCreatedRoom());
            PhotonNetwork.RaiseCallbacks(t => t.OnJoinedRoom());
        }

        /// <summary>The local client leaves its room without callbacks: everything network-instantiated is destroyed locally.</summary>
        private static void LeaveRoomSilently()
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null) return;
            DestroyInstantiated(v => true);
            Player local = PhotonNetwork.LocalPlayer;
            room.RemovePlayer(local);
            if (room.PlayerCount == 0) rooms.Remove(room);
            PhotonNetwork.CurrentRoom = null;
            local.ActorNumber = -1;
        }

        private static void EndConnection()
        {
            epoch++;
            connectPending = false;
            LeaveRoomSilently();
            PhotonNetwork.NetworkClientState = ClientState.Disconnected;
        }

        private static void DestroyInstantiated(Func<PhotonView, bool> filter)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (PhotonView view in PhotonNetwork.LiveViews())
            {
                if (!view.isInstantiated || !filter(view)) continue;
                GameObject root = view.instantiationRoot;
                if (root != null && !roots.Contains(root)) roots.Add(root);
            }
            foreach (GameObject root in roots) PhotonNetwork.LocalDestroy(root);
        }
    }
}
