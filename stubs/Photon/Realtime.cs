// Stand-in for Photon.Realtime (Photon PUN 2): players, rooms, regions, options, enums and the callback interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        internal Room room;
        public string NickName { get; set; }
        public int ActorNumber { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public bool IsLocal { get { return this == PhotonNetwork.LocalPlayer; } }
        public bool IsMasterClient { get { return room != null && room.MasterClientId == ActorNumber; } }

        public Player(string nickName, int actorNumber = 0)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
        }

        /// <summary>
        /// expectedValues is ignored here, so there is no check-and-set as on the Photon server,
        /// which applies the change only when the current values equal the expected ones; the merge
        /// happens at once and the update callback is raised during this call rather than when the
        /// server answers.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
        {
            if (propertiesToSet == null) return false;
            CustomProperties.Merge(propertiesToSet);
            if (room != null && room == PhotonNetwork.CurrentRoom)
            {
                Hashtable changed = propertiesToSet.Copy();
                PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(this, changed));
            }
            return true;
        }

        public override string ToString() { return string.Format("#{0:00} '{1}'", ActorNumber, NickName); }
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public virtual int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; } = true;
        public bool IsVisible { get; internal set; } = true;
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public override string ToString() { return "Room: '" + Name + "' " + PlayerCount + "/" + MaxPlayers + (IsOpen ? " open" : " closed"); }
    }

    public class Room : RoomInfo
    {
        int lastActor;
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; internal set; }
        public int PlayerTtl { get; internal set; }
        public override int PlayerCount { get { return Players.Count; } }

        public Room(string name, RoomOptions options)
        {
            options = options ?? new RoomOptions();
            Name = name;
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            PlayerTtl = options.PlayerTtl;
            if (options.CustomRoomProperties != null) CustomProperties = options.CustomRoomProperties.Copy();
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        }

        public Player GetPlayer(int id) { return Players.TryGetValue(id, out Player p) ? p : null; }
        internal bool IsFull { get { return MaxPlayers > 0 && PlayerCount >= MaxPlayers; } }

        /// <summary>
        /// As for player properties, expectedProperties is ignored and the change and its callback
        /// take effect within this call.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            if (propertiesToSet == null) return false;
            CustomProperties.Merge(propertiesToSet);
            if (this == PhotonNetwork.CurrentRoom)
            {
                Hashtable changed = propertiesToSet.Copy();
                PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            }
            return true;
        }

        internal void Add(Player p)
        {
            if (p.ActorNumber <= 0) p.ActorNumber = ++lastActor;
            else lastActor = Math.Max(lastActor, p.ActorNumber);
            Players[p.ActorNumber] = p;
            p.room = this;
            if (MasterClientId == 0) MasterClientId = p.ActorNumber;
        }

        // Returns the new master client when the leaving player was the master.
        internal Player Remove(Player p)
        {
            Players.Remove(p.ActorNumber);
            p.room = null;
            if (MasterClientId != p.ActorNumber) return null;
            MasterClientId = Players.Count == 0 ? 0 : Players.Keys.Min();
            return GetPlayer(MasterClientId);
        }

        // What a lobby member sees: only the properties listed in the lobby.
        internal RoomInfo Listing(bool removed)
        {
            var info = new RoomInfo { Name = Name, PlayerCount = PlayerCount, MaxPlayers = MaxPlayers, IsOpen = IsOpen, IsVisible = IsVisible, RemovedFromList = removed };
            foreach (string key in PropertiesListedInLobby)
                if (CustomProperties.ContainsKey(key)) info.CustomProperties[key] = CustomProperties[key];
            return info;
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsOpen = true;
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
        public int PlayerTtl;
        public bool CleanupCacheOnLeave = true;
    }

    public enum LobbyType { Default, SqlLobby, AsyncRandomLobby }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby(null, LobbyType.Default);
        public string Name;
        public LobbyType Type;
        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
    }

    public enum DisconnectCause { None, ExceptionOnConnect, ServerTimeout, ClientTimeout, DisconnectByServerLogic, InvalidRegion, DisconnectByClientLogic }

    public enum ClientState
    {
        PeerCreated, ConnectingToNameServer, ConnectedToNameServer, ConnectingToMasterServer, ConnectedToMasterServer,
        JoiningLobby, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected
    }

    public class Region
    {
        public string Code { get; private set; }
        public int Ping { get; set; }
        public Region(string code, int ping) { Code = code; Ping = ping; }
        public override string ToString() { return Code + " " + Ping + "ms"; }
    }

    public class RegionHandler
    {
        readonly List<Region> network;
        public List<Region> EnabledRegions { get; private set; }
        public Region BestRegion { get { return EnabledRegions.Where(r => r.Ping < int.MaxValue).OrderBy(r => r.Ping).FirstOrDefault(); } }

        internal RegionHandler(List<Region> network)
        {
            this.network = network;
            EnabledRegions = network.Select(r => new Region(r.Code, int.MaxValue)).ToList();
        }

        // Pings every region (the round trip the server's region table gives) and reports when done.
        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            foreach (Region r in EnabledRegions)
                r.Ping = network.FirstOrDefault(n => n.Code == r.Code)?.Ping ?? int.MaxValue;
            // The callback runs before this method returns, with pings copied from the given
            // region list; Photon sends real pings over the network and calls back later.
            onCompleteCallback?.Invoke(this);
            return true;
        }
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
    }

    public class AppSettings
    {
        public string AppVersion;
        public string FixedRegion;
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}
