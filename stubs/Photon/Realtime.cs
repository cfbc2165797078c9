// Stand-in for Photon.Realtime (Photon's load-balancing client): players, rooms, room options,
// lobbies, the client states and disconnect causes, and the client/peer settings the game writes.
// The rooms and players live in the in-process server simulation (PhotonServer.cs).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    /// <summary>A player in a room; the local player exists from the start and keeps its nickname and properties between rooms.</summary>
    public class Player
    {
        internal Room room;

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName ?? "";
            IsLocal = isLocal;
        }

        /// <summary>The player's number in the current room (-1 for the local player while not in a room).</summary>
        public int ActorNumber { get; internal set; }

        public string NickName { get; set; }

        public bool IsLocal { get; }

        public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber && room.players.ContainsKey(ActorNumber);

        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        /// <summary>
        /// In a room the change goes to the server and is applied when it answers (a later frame), then
        /// OnPlayerPropertiesUpdate is called. A null value removes the key. The local player out of a room
        /// changes its own properties at once, without a callback.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Hashtable changes = Props.StringKeysOnly(propertiesToSet);
            Room current = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : null;
            if (current != null && room == current)
            {
                PhotonServer.SendPlayerProperties(this, changes);
                return true;
            }
            if (IsLocal)
            {
                Props.Merge(CustomProperties, changes);
                return true;
            }
            Debug.LogError($"SetCustomProperties failed for player {this}: the player is not in the room this client is in.");
            return false;
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    /// <summary>A room on the server; CurrentRoom is the room the local client is in.</summary>
    public class Room
    {
        internal readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        internal int nextActorNumber = 1;
        internal readonly TypedLobby lobby;
        private bool isOpen;
        private bool isVisible;

        internal Room(string name, RoomOptions options, TypedLobby lobby)
        {
            Name = name;
            this.lobby = lobby ?? TypedLobby.Default;
            options = options ?? new RoomOptions();
            MaxPlayers = options.MaxPlayers;
            isOpen = options.IsOpen;
            isVisible = options.IsVisible;
            if (options.CustomRoomProperties != null)
            {
                Props.Merge(CustomProperties, Props.StringKeysOnly(options.CustomRoomProperties));
            }
        }

        public string Name { get; }

        /// <summary>0 means no limit.</summary>
        public int MaxPlayers { get; internal set; }

        /// <summary>Changed at once (the server is told), as in PUN.</summary>
        public bool IsOpen
        {
            get => isOpen;
            set => isOpen = value;
        }

        /// <summary>Changed at once (the server is told), as in PUN.</summary>
        public bool IsVisible
        {
            get => isVisible;
            set => isVisible = value;
        }

        public int PlayerCount => players.Count;

        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        internal int MasterClientId { get; set; }

        internal bool IsFull => MaxPlayers > 0 && players.Count >= MaxPlayers;

        internal Player[] SortedPlayers => players.Values.OrderBy(p => p.ActorNumber).ToArray();

        /// <summary>The players in the room by actor number.</summary>
        public IReadOnlyDictionary<int, Player> Players => players;

        public Player GetPlayer(int id) => players.TryGetValue(id, out Player p) ? p : null;

        /// <summary>
        /// Only while the local client is in this room: the change is applied when the server answers (a
        /// later frame), then OnRoomPropertiesUpdate is called. A null value removes the key.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom != this)
            {
                Debug.LogError($"Room.SetCustomProperties failed: the client is not in room '{Name}' (state: {PhotonNetwork.NetworkClientState}).");
                return false;
            }
            PhotonServer.SendRoomProperties(this, Props.StringKeysOnly(propertiesToSet));
            return true;
        }

        internal Player AddPlayer(Player player)
        {
            if (player.ActorNumber <= 0) player.ActorNumber = nextActorNumber++;
            else if (player.ActorNumber >= nextActorNumber) nextActorNumber = player.ActorNumber + 1;
            players[player.ActorNumber] = player;
            player.room = this;
            if (MasterClientId == 0 || !players.ContainsKey(MasterClientId)) MasterClientId = player.ActorNumber;
            return player;
        }

        /// <summary>Removes the player; returns the new master when the master changed (null otherwise).</summary>
        internal Player RemovePlayer(Player player)
        {
            if (!players.Remove(player.ActorNumber)) return null;
            if (player.room == this) player.room = null;
            if (player.ActorNumber != MasterClientId) return null;
            MasterClientId = players.Count == 0 ? 0 : players.Keys.Min();
            return GetPlayer(MasterClientId);
        }

        public override string ToString() => $"Room: '{Name}' {(IsVisible ? "visible" : "hidden")},{(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
    }

    /// <summary>Options for CreateRoom.</summary>
    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public int MaxPlayers;
        public Hashtable CustomRoomProperties;
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2,
        AsyncRandomLobby = 3
    }

    /// <summary>A lobby by name and type; rooms are listed and matched per lobby.</summary>
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();

        private TypedLobby()
        {
            Name = "";
            Type = LobbyType.Default;
        }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name ?? "";
            Type = type;
        }

        public string Name { get; }
        public LobbyType Type { get; }

        internal bool SameAs(TypedLobby other)
        {
            other = other ?? Default;
            return (Name ?? "") == (other.Name ?? "") && Type == other.Type;
        }

        public override string ToString() => $"lobby '{Name}'[{Type}]";
    }

    public enum ClientState
    {
        PeerCreated,
        Authenticating,
        Authenticated,
        JoiningLobby,
        JoinedLobby,
        DisconnectingFromMasterServer,
        ConnectingToGameServer,
        ConnectedToGameServer,
        Joining,
        Joined,
        Leaving,
        DisconnectingFromGameServer,
        ConnectingToMasterServer,
        Disconnecting,
        Disconnected,
        ConnectedToMasterServer,
        ConnectingToNameServer,
        ConnectedToNameServer,
        DisconnectingFromNameServer,
        ConnectWithFallbackProtocol
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        DnsExceptionOnConnect,
        ServerAddressInvalid,
        Exception,
        ServerTimeout,
        ClientTimeout,
        DisconnectByServerLogic,
        DisconnectByServerReasonUnknown,
        InvalidAuthentication,
        CustomAuthenticationFailed,
        AuthenticationTicketExpired,
        MaxCcuReached,
        InvalidRegion,
        OperationNotAllowedInCurrentState,
        DisconnectByClientLogic,
        DisconnectByOperationLimit,
        DisconnectByDisconnectMessage,
        ApplicationQuit
    }

    /// <summary>The client object behind PhotonNetwork; only its peer settings are used.</summary>
    public class LoadBalancingClient
    {
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
    }

    /// <summary>The connection's settings, kept as plain values.</summary>
    public class LoadBalancingPeer
    {
        /// <summary>Milliseconds without an answer before the connection counts as lost (not simulated).</summary>
        public int DisconnectTimeout { get; set; } = 10000;

        public DebugLevel DebugOut { get; set; } = DebugLevel.ERROR;
    }

    /// <summary>Custom property helpers: only string keys are kept, a null value removes the key.</summary>
    internal static class Props
    {
        internal static Hashtable StringKeysOnly(Hashtable source)
        {
            Hashtable result = new Hashtable();
            foreach (DictionaryEntry entry in source)
            {
                if (entry.Key is string) result[entry.Key] = entry.Value;
            }
            return result;
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (DictionaryEntry entry in changes)
            {
                if (entry.Value == null) target.Remove(entry.Key);
                else target[entry.Key] = entry.Value;
            }
        }

        internal static Hashtable Copy(Hashtable source)
        {
            Hashtable result = new Hashtable();
            foreach (DictionaryEntry entry in source) result[entry.Key] = entry.Value;
            return result;
        }
    }
}
