// Stand-in for Photon.Pun views (Photon PUN 2): PhotonView ids, ownership and local RPCs, MonoBehaviourPun(Callbacks), PhotonStream.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
    public enum OwnershipOption { Fixed, Takeover, Request }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly double SentServerTime;
        public PhotonMessageInfo(Player sender, double sentServerTime, PhotonView view) { Sender = sender; SentServerTime = sentServerTime; photonView = view; }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        readonly List<object> data;
        int read;
        public bool IsWriting { get; private set; }
        public int Count { get { return data.Count; } }

        public PhotonStream(bool write, object[] incomingData = null)
        {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public void SendNext(object obj)
        {
            if (IsWriting) data.Add(obj);
            else Debug.LogError("Error: you cannot write/send to a stream that is in read mode");
        }

        public object ReceiveNext()
        {
            if (IsWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
            return read < data.Count ? data[read++] : null;
        }

        public object[] ToArray() { return data.ToArray(); }
    }

    public class PhotonView : MonoBehaviour
    {
        [NonSerialized] int viewId;
        [NonSerialized] int ownerActorNr;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        [field: NonSerialized] public int InstantiationId { get; private set; }
        [field: NonSerialized] public object[] InstantiationData { get; private set; }

        public int ViewID
        {
            get { return viewId; }
            set { int old = viewId; viewId = value; PhotonNetwork.Register(this, old); }
        }
        public int OwnerActorNr { get { return ownerActorNr; } }
        public Player Owner { get { return PhotonNetwork.CurrentRoom?.GetPlayer(ownerActorNr); } }
        // Owned by the local player; without an owner in the room (scene object, or its owner left) the master client controls it.
        public bool IsMine
        {
            get
            {
                Player owner = Owner;
                return owner != null ? owner.IsLocal : PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom;
            }
        }

        public static PhotonView Find(int viewID) { return PhotonNetwork.FindView(viewID); }

        internal void SetInstantiated(int owner, int instantiationId, object[] data)
        {
            ownerActorNr = owner;
            InstantiationId = instantiationId;
            InstantiationData = data;
        }

        protected internal override void OnEngineAwake() { if (viewId == 0) PhotonNetwork.Allocate(this); }
        protected internal override void OnEngineDestroy() { PhotonNetwork.Unregister(this, viewId); }

        public void TransferOwnership(Player newOwner) { TransferOwnership(newOwner.ActorNumber); }
        /// <summary>
        /// Only changes the owner stored on this view; PUN also tells the other clients about the
        /// new owner.
        /// </summary>
        public void TransferOwnership(int newOwnerId) { ownerActorNr = newOwnerId; }

        // Takeover moves ownership at once; Request would need the owner's client to answer, and Fixed refuses.
        public void RequestOwnership()
        {
            if (OwnershipTransfer == OwnershipOption.Takeover) ownerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            bool local = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer
                || target == RpcTarget.AllBufferedViaServer || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            // Only runs the method on this client, and only for the All targets or for
            // MasterClient when this client is the master; PUN also sends the call to the other
            // players and keeps buffered calls for later joiners, so Others and OthersBuffered do
            // nothing here.
            if (local) ExecuteRpc(methodName, parameters ?? new object[0]);
        }

        void ExecuteRpc(string methodName, object[] args)
        {
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, this);
            bool found = false, called = false;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                    found = true;
                    object[] callArgs = Match(m.GetParameters(), args, info);
                    if (callArgs == null) continue;
                    called = true;
                    try { m.Invoke(mb, callArgs); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    break;
                }
            }
            if (!found)
                Debug.LogError("RPC method '" + methodName + "' not found on object with PhotonView " + viewId + ". Implement as non-static. Apply [PunRPC]. Components on children are not found.");
            else if (!called)
                Debug.LogError("PhotonView with ID " + viewId + " has no (non-static) method '" + methodName + "' that takes " + args.Length + " argument(s): "
                    + string.Join(",", args.Select(a => a == null ? "null" : a.GetType().Name)));
        }

        static object[] Match(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
        {
            bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !withInfo) return null;
            for (int i = 0; i < args.Length; i++)
            {
                Type t = ps[i].ParameterType;
                if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return null;
            }
            return withInfo ? args.Concat(new object[] { info }).ToArray() : args;
        }

        public override string ToString() { return string.Format("View {0} on {1} {2}", viewId, gameObject != null ? gameObject.name : "null", InstantiationId == 0 ? "(scene)" : ""); }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        [NonSerialized] PhotonView cachedView;
        public PhotonView photonView
        {
            get
            {
                if (cachedView == null) cachedView = GetComponent<PhotonView>();
                return cachedView;
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnRegionListReceived(RegionHandler regionHandler) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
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
