// Stand-in for Photon.Pun.PhotonNetwork (Photon PUN 2): an in-process server for this one client; answers arrive as callbacks on the next Engine.onUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>
    /// A plain object made afresh by each reset, where PUN's ServerSettings is a ScriptableObject
    /// asset loaded from Resources.
    /// </summary>
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    // The server side: regions with their pings, the rooms of all clients, and the players of other clients.
    public class LocalServer
    {
        public List<Region> Regions = new List<Region> { new Region("eu", 40), new Region("us", 90), new Region("asia", 180) };
        public bool FailNextConnect;
        internal readonly List<Room> rooms = new List<Room>();

        internal Room Find(string name) { return rooms.FirstOrDefault(r => r.Name == name); }
        internal List<RoomInfo> Listing() { return rooms.Where(r => r.IsVisible).Select(r => r.Listing(false)).ToList(); }

        public Room AddRoom(string name, RoomOptions options, params Player[] players)
        {
            Room old = Find(name);
            if (old != null) rooms.Remove(old);
            var room = new Room(name, options);
            foreach (Player p in players) room.Add(p);
            rooms.Add(room);
            if (PhotonNetwork.InLobby && (room.IsVisible || old != null))
            {
                var list = new List<RoomInfo> { room.Listing(!room.IsVisible) };
                PhotonNetwork.Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            }
            return room;
        }

        public void RemoveRoom(string name)
        {
            Room room = Find(name);
            if (room == null) return;
            rooms.Remove(room);
            if (PhotonNetwork.InLobby && room.IsVisible)
            {
                var list = new List<RoomInfo> { room.Listing(true) };
                PhotonNetwork.Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            }
        }

        public Player PlayerEnters(Player player)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null) throw new InvalidOperationException("PlayerEnters needs the local client in a room.");
            room.Add(player);
            PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
            return player;
        }

        public void PlayerLeaves(Player player)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null || room.GetPlayer(player.ActorNumber) != player) throw new InvalidOperationException(player + " is not in the current room.");
            Player master = room.Remove(player);
            PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));
            if (master != null) PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnMasterClientSwitched(master));
        }
    }

    public static class PhotonNetwork
    {
        static readonly List<object> targets = new List<object>();
        static readonly List<Action> queue = new List<Action>();
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static ClientState state;
        static bool connected, offline;
        static int lastViewId;
        static (bool on, int instId, object[] data) spawn;

        public static LocalServer Server { get; private set; }
        public static ServerSettings PhotonServerSettings { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static Player LocalPlayer { get; private set; }
        public static Room CurrentRoom { get; private set; }
        public static string CloudRegion { get; private set; }

        static PhotonNetwork()
        {
            Reset();
            Engine.onUpdate += Dispatch;
            Engine.onReset += Reset;
        }

        static void Reset()
        {
            targets.Clear(); queue.Clear(); views.Clear();
            state = ClientState.PeerCreated;
            connected = offline = false;
            lastViewId = 0;
            spawn = default;
            Server = new LocalServer();
            PhotonServerSettings = new ServerSettings();
            AutomaticallySyncScene = false;
            LocalPlayer = new Player("", -1);
            CurrentRoom = null;
            CloudRegion = null;
        }

        public static bool IsConnected { get { return connected || offline; } }
        public static bool InLobby { get { return state == ClientState.JoinedLobby; } }
        public static bool InRoom { get { return state == ClientState.Joined && CurrentRoom != null; } }
        public static bool IsMasterClient { get { return offline || (CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber); } }
        public static Player[] PlayerList { get { return CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray(); } }
        /// <summary>
        /// Gives Unity's own clock while connected or offline, and 0 otherwise; PUN gives the
        /// synchronized server time while online.
        /// </summary>
        public static double Time { get { return IsConnected ? UnityEngine.Time.time : 0.0; } }
        /// <summary>
        /// Counts the players in every room of the local server, plus this client while it is
        /// connected outside a room, not the master server's statistics that PUN reports.
        /// </summary>
        public static int CountOfPlayers { get { return Server.rooms.Sum(r => r.PlayerCount) + (connected && CurrentRoom == null ? 1 : 0); } }
        /// <summary>
        /// Gives the fixed ping listed for the current region, or 0 when not connected or the
        /// region is unknown, rather than a measured round-trip time as in PUN.
        /// </summary>
        public static int GetPing() { return connected ? Server.Regions.FirstOrDefault(r => r.Code == CloudRegion)?.Ping ?? 0 : 0; }

        public static bool OfflineMode
        {
            get { return offline; }
            set
            {
                if (value == offline) return;
                if (connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
                offline = value;
                CurrentRoom = null;
                state = value ? ClientState.ConnectedToMasterServer : ClientState.Disconnected;
                // OnConnectedToMaster waits for the next dispatch here, while PUN calls it during
                // the setter.
                if (value) Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            }
        }

        // ---- dispatch ----
        internal static void Post(Action a) { queue.Add(a); }
        internal static void Callback<T>(Action<T> call) { Post(() => Send(call)); }

        static void Send<T>(Action<T> call)
        {
            foreach (object target in targets.ToList())
            {
                if (!(target is T t) || !targets.Contains(target)) continue;
                if (target is UnityEngine.Object o && o == null) { targets.Remove(target); continue; }
                try { call(t); }
                catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            }
        }

        static void Dispatch()
        {
            List<Action> now = queue.ToList();
            queue.Clear();
            foreach (Action a in now) a();
        }

        // Runs the answer on the next dispatch unless the client moved on meanwhile (e.g. disconnected).
        static void Answer(ClientState waiting, Action a) { Post(() => { if (state == waiting) a(); }); }

        public static void AddCallbackTarget(object target) { if (!targets.Contains(target)) targets.Add(target); }
        public static void RemoveCallbackTarget(object target) { targets.Remove(target); }

        // ---- connection ----
        static bool CanConnect(string op)
        {
            if (state == ClientState.PeerCreated || state == ClientState.Disconnected) return true;
            Debug.LogWarning(op + "() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }

        static bool Failed()
        {
            if (!Server.FailNextConnect) return false;
            Server.FailNextConnect = false;
            Disconnected(DisconnectCause.ExceptionOnConnect);
            return true;
        }

        static void Disconnected(DisconnectCause cause)
        {
            if (CurrentRoom != null) CurrentRoom.Remove(LocalPlayer);
            if (CurrentRoom != null && CurrentRoom.PlayerCount == 0) Server.rooms.Remove(CurrentRoom);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            connected = false;
            CloudRegion = null;
            state = ClientState.Disconnected;
            Send<IConnectionCallbacks>(t => t.OnDisconnected(cause));
        }

        public static bool ConnectUsingSettings()
        {
            string fixedRegion = PhotonServerSettings.AppSettings.FixedRegion;
            if (!string.IsNullOrEmpty(fixedRegion)) return ConnectToRegion(fixedRegion);
            if (!CanConnect("ConnectUsingSettings")) return false;
            state = ClientState.ConnectingToNameServer;
            Answer(state, () =>
            {
                if (Failed()) return;
                connected = true;
                state = ClientState.ConnectedToNameServer;
                var handler = new RegionHandler(Server.Regions);
                Send<IConnectionCallbacks>(t => t.OnRegionListReceived(handler));
                // No target picked a region: PUN pings them all and connects to the best one.
                if (state == ClientState.ConnectedToNameServer)
                    handler.PingMinimumOfRegions(h => ConnectToRegion(h.BestRegion.Code), null);
            });
            return true;
        }

        public static bool ConnectToRegion(string region)
        {
            bool first = state != ClientState.ConnectedToNameServer;
            if (first && !CanConnect("ConnectToRegion")) return false;
            state = ClientState.ConnectingToMasterServer;
            Answer(state, () =>
            {
                if (first && Failed()) return;
                if (!Server.Regions.Any(r => r.Code == region)) { Disconnected(DisconnectCause.InvalidRegion); return; }
                connected = true;
                CloudRegion = region;
                state = ClientState.ConnectedToMasterServer;
                Send<IConnectionCallbacks>(t => t.OnConnected());
                Send<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (state == ClientState.PeerCreated || state == ClientState.Disconnected || state == ClientState.Disconnecting) return;
            offline = false;
            state = ClientState.Disconnecting;
            Answer(state, () => Disconnected(DisconnectCause.DisconnectByClientLogic));
        }

        // ---- lobby ----
        public static bool JoinLobby()
        {
            if (state != ClientState.ConnectedToMasterServer || offline)
            {
                Debug.LogError("JoinLobby() failed. Can only join the lobby on the Master Server. Current state: " + state);
                return false;
            }
            state = ClientState.JoiningLobby;
            Answer(state, () =>
            {
                state = ClientState.JoinedLobby;
                List<RoomInfo> list = Server.Listing();
                Send<ILobbyCallbacks>(t => t.OnJoinedLobby());
                Send<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            });
            return true;
        }

        public static bool LeaveLobby()
        {
            if (state != ClientState.JoinedLobby) return false;
            state = ClientState.ConnectedToMasterServer;
            Callback<ILobbyCallbacks>(t => t.OnLeftLobby());
            return true;
        }

        // ---- rooms ----
        static bool OnMaster(string op)
        {
            if (state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby) return true;
            Debug.LogError(op + " failed. Client is on " + state + " (must be Master Server for matchmaking)");
            return false;
        }

        static void Enter(Room room)
        {
            // The local player always takes actor number 0 here, where Photon numbers actors from
            // 1.
            LocalPlayer.ActorNumber = 0;
            room.Add(LocalPlayer);
            CurrentRoom = room;
            state = ClientState.Joined;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!OnMaster("CreateRoom")) return false;
            ClientState back = state;
            state = ClientState.Joining;
            Answer(state, () =>
            {
                string name = roomName ?? Guid.NewGuid().ToString();
                if (!offline && Server.Find(name) != null)
                {
                    state = back;
                    Send<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                    return;
                }
                var room = new Room(name, roomOptions);
                if (!offline) Server.rooms.Add(room);
                Enter(room);
                Send<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                Send<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!OnMaster("JoinRoom")) return false;
            ClientState back = state;
            state = ClientState.Joining;
            Answer(state, () =>
            {
                Room room = offline ? new Room(roomName, null) : Server.Find(roomName);
                short code = room == null ? (short)32758 : !room.IsOpen ? (short)32764 : room.IsFull ? (short)32765 : (short)0;
                if (code != 0)
                {
                    state = back;
                    string message = code == 32758 ? "Game does not exist" : code == 32764 ? "Game closed" : "Game full";
                    Send<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
                    return;
                }
                Enter(room);
                Send<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties = null, int expectedMaxPlayers = 0)
        {
            if (!OnMaster("JoinRandomRoom")) return false;
            ClientState back = state;
            state = ClientState.Joining;
            Answer(state, () =>
            {
                Room room = offline ? new Room(null, null) : Server.rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && !r.IsFull
                    && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                    && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(kv => Equals(r.Listing(false).CustomProperties[kv.Key], kv.Value))));
                if (room == null)
                {
                    state = back;
                    Send<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(32760, "No match found"));
                    return;
                }
                Enter(room);
                Send<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>
        /// becomeInactive is ignored: the local player is always removed from the room, never kept
        /// inactive as PUN can when the room has a player time to live.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null || state != ClientState.Joined)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed to leave room: not in a room. State: " + state);
                return false;
            }
            state = ClientState.Leaving;
            Answer(state, () =>
            {
                CurrentRoom.Remove(LocalPlayer);
                if (CurrentRoom.PlayerCount == 0) Server.rooms.Remove(CurrentRoom);
                CurrentRoom = null;
                LocalPlayer.ActorNumber = -1;
                state = ClientState.ConnectingToMasterServer;
                Send<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Answer(ClientState.ConnectingToMasterServer, () =>
                {
                    state = ClientState.ConnectedToMasterServer;
                    Send<IConnectionCallbacks>(t => t.OnConnected());
                    Send<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        /// <summary>
        /// Loads at once and ignores AutomaticallySyncScene; PUN loads asynchronously, pauses its
        /// message queue and, as master with sync on, makes the other clients in the room load the
        /// same scene.
        /// </summary>
        public static void LoadLevel(int levelNumber) { SceneManager.LoadScene(levelNumber); }
        public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }

        // ---- events ----
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room");
                return false;
            }
            ReceiverGroup to = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            // No other client exists, so only the local client can get the event, on the next
            // dispatch, when the group is All or it is master and the group is MasterClient;
            // Others reaches nobody.
            if (to == ReceiverGroup.All || (to == ReceiverGroup.MasterClient && IsMasterClient))
            {
                var ev = new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber };
                Callback<IOnEventCallback>(t => t.OnEvent(ev));
            }
            return true;
        }

        // ---- views ----
        internal static PhotonView FindView(int id) { return views.TryGetValue(id, out PhotonView v) && v != null ? v : null; }
        internal static void Unregister(PhotonView v, int id) { if (views.TryGetValue(id, out PhotonView old) && ReferenceEquals(old, v)) views.Remove(id); }
        internal static void Register(PhotonView v, int oldId)
        {
            Unregister(v, oldId);
            if (v.ViewID != 0) views[v.ViewID] = v;
        }

        // A waking view without an id: a scene view, or one of an object PhotonNetwork.Instantiate is spawning.
        internal static void Allocate(PhotonView v)
        {
            // Ids come from one running counter shared by scene and spawned views, where PUN gives
            // scene views editor-set ids and spawned views ids from each actor's own block of
            // MAX_VIEW_IDS.
            v.ViewID = ++lastViewId;
            if (!spawn.on) return;
            if (spawn.instId == 0) spawn.instId = v.ViewID;
            v.SetInstantiated(LocalPlayer.ActorNumber, spawn.instId, spawn.data);
        }

        /// <summary>
        /// The group argument is ignored, and no instantiation event is sent to other clients as
        /// PUN does.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (CurrentRoom == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + state);
                return null;
            }
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            var saved = spawn;
            spawn = (true, 0, data);
            try
            {
                GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
                foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
                    if (v.ViewID == 0) Allocate(v);
                return go;
            }
            finally { spawn = saved; }
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
            Destroy(targetView.gameObject);
        }

        public static void Destroy(GameObject targetGo)
        {
            PhotonView view = targetGo == null ? null : targetGo.GetComponent<PhotonView>();
            if (view == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
            // Not the client's own: only the master may remove it, and only once its owner has left (IsMine then).
            if (!view.IsMine)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + view);
                return;
            }
            if (view.InstantiationId == 0)
            {
                Debug.LogError("Failed to 'network-remove' GameObject: " + view + " was not made by PhotonNetwork.Instantiate.");
                return;
            }
            // Destroys only the local copy: PUN also sends a destroy event to the room and clears
            // the object from the event cache.
            UnityEngine.Object.Destroy(targetGo);
        }
    }
}
