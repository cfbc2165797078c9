// Stand-in for PUN 2's PhotonView and its helpers: view IDs and ownership, RPCs ([PunRPC] methods
// found by reflection on the view's GameObject), PhotonStream / PhotonMessageInfo / IPunObservable for
// serialization, IPunOwnershipCallbacks, and the MonoBehaviourPun / MonoBehaviourPunCallbacks bases.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    /// <summary>Marks a method that can be called by PhotonView.RPC.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunOwnershipCallbacks
    {
        void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
        void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest);
    }

    /// <summary>Who sent an RPC or serialized data, and for which view.</summary>
    public struct PhotonMessageInfo
    {
        /// <summary>
        /// Only the sender and the view are carried here; PUN's PhotonMessageInfo also tells when
        /// the message was sent (SentServerTime), which this stub does not offer.
        /// </summary>
        public readonly Player Sender;
        public readonly PhotonView photonView;

        internal PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }
    }

    /// <summary>The values an observed component writes (owner) or reads (others) in OnPhotonSerializeView.</summary>
    public class PhotonStream
    {
        private readonly List<object> data;
        private int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData != null ? new List<object>(incomingData) : new List<object>();
        }

        public bool IsWriting { get; }

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                Debug.LogError("Error: you cannot write/send to a stream that's in reading mode");
                return;
            }
            data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("Error: you cannot read this stream for you are writing it!");
                return null;
            }
            // Reading past the last value logs an error and gives null here, whereas PUN indexes
            // its read buffer directly and so throws an IndexOutOfRangeException.
            if (readIndex >= data.Count)
            {
                Debug.LogError($"Error: ReceiveNext() read past the end of the stream ({data.Count} values).");
                return null;
            }
            return data[readIndex++];
        }

        public object[] ToArray() => data.ToArray();
    }

    /// <summary>
    /// Identifies an object on the network: ViewID, owner, RPCs and the observed components. A view that
    /// was not network-instantiated gets a scene ViewID (1..999, no owner) on Awake if it has none.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The components whose OnPhotonSerializeView is called (as set in the inspector).</summary>
        public List<Component> ObservedComponents = new List<Component>();

        [NonSerialized] private int viewId;
        [NonSerialized] private Player owner;
        [NonSerialized] private int ownerActorNr;
        [NonSerialized] internal bool isInstantiated;
        [NonSerialized] internal GameObject instantiationRoot;

        /// <summary>Host: may be set on a scene view before it wakes (otherwise a free scene ID is given).</summary>
        public int ViewID
        {
            get => viewId;
            set
            {
                if (value == viewId) return;
                if (viewId != 0) PhotonNetwork.UnregisterView(this, viewId);
                viewId = value;
                if (value != 0 && gameObject != null && !gameObject.isAsset) PhotonNetwork.RegisterView(this);
            }
        }

        /// <summary>The player who instantiated the view; null for a scene view.</summary>
        public Player Owner => owner;

        public int OwnerActorNr => ownerActorNr;

        /// <summary>Owned by the local player; for a view without owner, true for the master client or when not in a room.</summary>
        public bool IsMine
        {
            get
            {
                if (owner != null) return owner.IsLocal && ownerActorNr > 0 && ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;
                return PhotonNetwork.CurrentRoom == null || PhotonNetwork.IsMasterClient;
            }
        }

        public static PhotonView Find(int viewID) => PhotonNetwork.FindView(viewID);

        private void Awake()
        {
            if (viewId == 0) ViewID = PhotonNetwork.AllocateViewId(0);
            else PhotonNetwork.RegisterView(this);
        }

        private void OnDestroy()
        {
            if (viewId != 0 && ReferenceEquals(PhotonNetwork.FindView(viewId), this))
            {
                PhotonNetwork.UnregisterView(this, viewId);
            }
        }

        internal void SetupInstantiated(int id, Player instantiatedBy, GameObject root)
        {
            ViewID = id;
            owner = instantiatedBy;
            ownerActorNr = instantiatedBy.ActorNumber;
            isInstantiated = true;
            instantiationRoot = root;
        }

        /// <summary>
        /// Targets that include this client run here: All / AllBuffered at once, AllViaServer /
        /// AllBufferedViaServer on the next frame, MasterClient at once when this client is master.
        /// Others / OthersBuffered reach nobody (there is no other client).
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSend(methodName)) return;
            object[] args = parameters ?? Array.Empty<object>();
            switch (target)
            {
                case RpcTarget.All:
                // AllBuffered takes the same path as All, so this method keeps nothing for players
                // who join later, unlike PUN, which buffers such RPCs on the server and replays
                // them to new joiners.
                case RpcTarget.AllBuffered:
                    RpcInvoker.Execute(this, methodName, args, PhotonNetwork.LocalPlayer);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    PhotonServer.EchoRpc(this, methodName, args);
                    break;
                case RpcTarget.MasterClient:
                    // When this client is not the master the call is dropped without a message
                    // here, whereas PUN sends it on to the master client.
                    if (PhotonNetwork.IsMasterClient) RpcInvoker.Execute(this, methodName, args, PhotonNetwork.LocalPlayer);
                    break;
            }
        }

        /// <summary>Runs here (at once) only when the target is the local player.</summary>
        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!CanSend(methodName)) return;
            if (targetPlayer == null)
            {
                Debug.LogError($"RPC \"{methodName}\" was not sent: the target player is null.");
                return;
            }
            object[] args = parameters ?? Array.Empty<object>();
            if (ReferenceEquals(targetPlayer, PhotonNetwork.LocalPlayer))
            {
                RpcInvoker.Execute(this, methodName, args, PhotonNetwork.LocalPlayer);
            }
        }

        private bool CanSend(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                Debug.LogError("RPC method name cannot be null or empty.");
                return false;
            }
            if (viewId < 1)
            {
                Debug.LogError($"Illegal view ID:{viewId} method: {methodName} GO:{name}");
                return false;
            }
            if (!PhotonNetwork.IsConnected)
            {
                Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
                return false;
            }
            if (PhotonNetwork.CurrentRoom == null)
            {
                Debug.LogWarning($"RPCs can only be sent in rooms. Call of \"{methodName}\" gets executed locally only, if at all.");
                return false;
            }
            return true;
        }

        public override string ToString() => $"View {viewId}{(owner == null ? " (scene)" : " on " + owner)} on {(gameObject != null ? gameObject.name : "null")}";
    }

    /// <summary>Finds and calls [PunRPC] methods and observed components, as PUN does on receipt.</summary>
    internal static class RpcInvoker
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        private static MethodInfo[] RpcMethods(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                    if (seen.Add(m.GetBaseDefinition())) list.Add(m);
                }
            }
            found = list.ToArray();
            cache[(type, name)] = found;
            return found;
        }

        internal static void Execute(PhotonView view, string methodName, object[] args, Player sender)
        {
            if (!Object.IsAlive(view))
            {
                Debug.LogWarning($"Received RPC \"{methodName}\" for a PhotonView that does not exist anymore.");
                return;
            }
            PhotonMessageInfo info = new PhotonMessageInfo(sender, view);
            int found = 0;
            int called = 0;
            foreach (MonoBehaviour mb in view.gameObject.GetComponents<MonoBehaviour>())
            {
                if (!Object.IsAlive(mb)) continue;
                foreach (MethodInfo method in RpcMethods(mb.GetType(), methodName))
                {
                    found++;
                    if (!TryBind(method, args, info, out object[] callArgs)) continue;
                    called++;
                    try
                    {
                        method.Invoke(mb, callArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, mb);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, mb);
                    }
                }
            }
            if (found == 0)
            {
                Debug.LogError($"RPC method '{methodName}({ArgTypes(args)})' not found on object with PhotonView {view.ViewID}. Implement as non-static. Apply [PunRPC]. Components on children are not found.");
            }
            else if (called == 0)
            {
                Debug.LogError($"RPC method '{methodName}' found on object with PhotonView {view.ViewID} but has wrong parameters. Implement as '{methodName}({ArgTypes(args)})'. PhotonMessageInfo is optional as final parameter.");
            }
        }

        internal static void Serialize(PhotonView view, PhotonStream stream, Player sender)
        {
            if (!Object.IsAlive(view) || view.ObservedComponents == null) return;
            PhotonMessageInfo info = new PhotonMessageInfo(sender, view);
            foreach (Component component in view.ObservedComponents.ToArray())
            {
                if (!(component is IPunObservable observable) || !Object.IsAlive(component)) continue;
                try
                {
                    observable.OnPhotonSerializeView(stream, info);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, component);
                }
            }
        }

        private static bool TryBind(MethodInfo method, object[] args, PhotonMessageInfo info, out object[] callArgs)
        {
            callArgs = null;
            ParameterInfo[] ps = method.GetParameters();
            int n = args.Length;
            bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
            if (!withInfo && ps.Length != n) return false;
            object[] result = new object[ps.Length];
            for (int i = 0; i < n; i++)
            {
                if (!Convert(args[i], ps[i].ParameterType, out result[i])) return false;
            }
            if (withInfo) result[n] = info;
            callArgs = result;
            return true;
        }

        private static bool Convert(object arg, Type type, out object value)
        {
            value = arg;
            if (arg == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(arg)) return true;
            if (type.IsEnum && Enum.GetUnderlyingType(type) == arg.GetType())
            {
                value = Enum.ToObject(type, arg);
                return true;
            }
            return false;
        }

        private static string ArgTypes(object[] args) => string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
    }

    /// <summary>A MonoBehaviour with a cached photonView (the PhotonView on this object or a parent).</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        [NonSerialized] private PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponentInParent<PhotonView>(true);
                return pvCache;
            }
        }
    }

    /// <summary>Registers for PUN callbacks while enabled; override the callbacks needed.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
