/*
 * Drives the main-menu side of a Photon PUN multiplayer game: connecting to a Photon region,
 * listing rooms in a filterable server browser, creating or joining rooms, and showing the
 * pre-game lobby until the master client loads the chosen map. Unity UI events call the public
 * methods, and PUN calls the overridden callbacks as the connection moves from connected to
 * master, to lobby, to room and back. The callbacks and UI methods share state through fields:
 * isConnecting, isConnected and tryConnect drive the retry timer in Update; leave and create pick
 * the panel shown after a room is left; and the room and player dictionaries mirror the UI
 * entries. StartConnect must run before any room-list callback, because it creates the
 * dictionaries that those callbacks fill and clear. Steam supplies the player name, ID and avatar
 * when it is initialized, and Easy Save (ES3) holds the saved progress point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using Michsky.UI.Zone;
using UnityEngine.Audio;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LaunchManager : MonoBehaviourPunCallbacks
{
    [System.Serializable]
    public class Region
    {
        public string region;
        public string location;
        public string regionCode;
    }

    [System.Serializable]
    public class Map
    {
        public string mapName;
        public Sprite mapPreview;
        public int maxPlayers;
    }
    
    #region Public Variables
    /// <summary>
    /// When true, the third map (index 2) appears in the create-server list, and rooms on
    /// "Training" or "Development" maps appear in the browser.
    /// </summary>
    public bool debug;
    public bool isConnecting;
    public bool isConnected;
    /// <summary>
    /// Set by OnLeaveRoom and consumed by the next OnConnected, which uses it to reopen the create
    /// or browser panel instead of the first panel.
    /// </summary>
    public bool leave;
    #endregion
    #region Private Variables
    [Header("PointSave")]
    private bool saveGame;
    /// <summary>
    /// Progress value placed in the "pointSave" room property; it is 0 for a new game or the value
    /// loaded from fileSave when continuing.
    /// </summary>
    public int pointSave;
    public GameObject continueButton;
    #endregion
    #region Hidden Variables
    [Header("Info")]
    public string currentRegion; 
    public string gameVersion;
    public string playerName;
    public string playerId;
    /// <summary>
    /// Player limit for the room about to be created, stepped between 1 and maxPlayers by
    /// BackMaxPlayers and ForwardMaxPlayers.
    /// </summary>
    public int currentMaxPlayers;
    public int maxPlayers;
    public string currentRoomName;
    public string currentPassword;
    public Map[] maps;
    [Header("Regions")]
    public Region[] regions;
    private bool regionsLoaded;
    /// <summary>
    /// When true, the next OnDisconnected connects again to currentRegion instead of leaving the
    /// player on the splash screen.
    /// </summary>
    public bool reconnect;
    public GameObject regionPrefab, regionContent;
    public TextMeshProUGUI regionInfo;
    #endregion
    #region Server Browser
    [Header("Server Browser")]
    public string serverCurrentMap;
    public GameObject serverBrowserContent, serverPrefab;
    public TextMeshProUGUI serversCounterText;
    public Text playersCounterText;
    public Dropdown filterMapsDropdown;
    public SwitchManager filterStatusSwitchManager, filterPasswordSwitchManager;
    #endregion
    #region Create Server
    [Header("Create Server")]
    public string createCurrentMap;
    public TextMeshProUGUI mapContentTitle;
    public GameObject mapPrefab, mapContent;
    public TMP_InputField roomNameInputField;
    public TextMeshProUGUI maxPlayersText;
    public SwitchManager hasPasswordToggle;
    public TMP_InputField passwordText;
    private bool mapsLoaded;
    #endregion
    #region Join Password
    [Header("Join Password")]
    public TMP_InputField joinPasswordText;
    public TextMeshProUGUI messagePasswordText;
    #endregion
    #region Lobby
    [Header("Lobby")]
    public GameObject lobbyBrowserContent;
    public GameObject lobbyPlayerPrefab, startGameButton;
    public TextMeshProUGUI lobbyPlayersCounterText;
    #endregion
    #region Stats
    [Header("Stats")]
    public TextMeshProUGUI namePlayerText;
    public Image avatarImage;
    private Texture2D avatarTexture;
    public TextMeshProUGUI daysLivedText;
    public TextMeshProUGUI totalDeadText;
    public TextMeshProUGUI totalSurvivedText;
    public int totalDays, totalDead, totalSurvived;
    public TextMeshProUGUI achievementProgress;
    public TextMeshProUGUI gameProgressText;
    public Image gameProgressImage;
    #endregion
    #region Others
    [Header("Others")]
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI loadingText;
    public GameObject canvas, volumeDepth;
    public float prewHour;
    #endregion
    [Header("")]
    #region System components
    public GameObject logo;
    public GameObject splashScreen;
    public TimedAction timedAction;
    public Animator splashScreenAnimator;
    public Animator mainPanelsAnimator;
    public MainPanelManager mainPanelManager;
    public SettingsManager settingsManager;
    public AudioMixerSnapshot air, pause;
    #endregion
    #region Private properties
    private Dictionary<string, RoomInfo> cachedRoomList;       // RoomInfo contains the info about the room
    private Dictionary<string, GameObject> roomListEntries;    // GameObject is the actual copy of the room from the Prefab inherited in the server browser
    private Dictionary<int, GameObject> playerListEntries;     // Integer is the ActorNumber of the player
    /// <summary>
    /// index counts every map visited while CreateServer builds the map buttons, skipped ones
    /// included, so 0 and 2 always mean the first and third entries of maps.
    /// </summary>
    private int mapIndex, index;
    /// <summary>
    /// True after a room is joined; OnMasterClientSwitched uses it so the start button is only
    /// refreshed while in a room's lobby.
    /// </summary>
    private bool lobby;
    /// <summary>
    /// Set by CreateServer and cleared by Home; it decides whether leaving a room returns to the
    /// create panel (5) or the browser panel (7).
    /// </summary>
    public bool create;
    #endregion
    #region Private fields
    private bool key;
    private float time;
    /// <summary>
    /// Starts true so the Update timer stays idle until Connect clears it; the timer sets it back
    /// to true so it runs only once per failed connection.
    /// </summary>
    private bool tryConnect = true;
    #endregion
    #region Steam stats
    [Header("Steam stats")]
    private Callback<UserStatsReceived_t> requestResult;
    private Callback<UserStatsStored_t> storeResult;
    #endregion
    /// <summary>
    /// Easy Save file that holds the "PointSave" key checked in OnConnected and loaded in
    /// CreateServer.
    /// </summary>
    public string fileSave = "PointSave.es3";

    private void Start()
    {
        // Moves the audio mixer to the "air" snapshot over one second.
        air.TransitionTo(1f);
        settingsManager.enabled = true;
        canvas.SetActive(true);

        if (filterMapsDropdown != null)
        {
            // The filter dropdown gets "All Maps" first and then one option per map, so choosing
            // "All Maps" gives value 0 when the dropdown starts empty, and FilterMaps treats value
            // 0 as showing every map.
            filterMapsDropdown.options.Add (new Dropdown.OptionData() {text = "All Maps"});
            foreach (Map map in maps)
            {
                filterMapsDropdown.options.Add (new Dropdown.OptionData() {text = map.mapName});
            }
            serverCurrentMap = filterMapsDropdown.options[filterMapsDropdown.value].text;
        }
        
        // Runs whether or not a dropdown exists, so serverCurrentMap ends up as the first map's
        // name; FilterMaps reads the dropdown again before it filters.
        serverCurrentMap = maps[0].mapName;
        // Confining and showing the cursor
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
        // if we have the Prefs then we'll use them  as default
        if(PlayerPrefs.HasKey("region"))
        {      
            currentRegion = PlayerPrefs.GetString("region");
            // A stored region code of "cn" is replaced with "asia"; OnDisconnected does the same
            // before it reconnects.
            if(currentRegion == "cn") currentRegion = "asia";
        }

        // Active function
        mainPanelsAnimator.Play("Invisible");
        // The splash screen stays up until a connection exists; the StartConnect button on it
        // starts the process.
        splashScreen.SetActive(!isConnected);
    }

    private void Update()
    {
        // Runs only after a connection attempt ended without success: Connect cleared tryConnect,
        // and OnDisconnected cleared isConnecting. After more than 2 seconds it hides the splash
        // and opens panel 10.
        if(!isConnecting && !isConnected && !tryConnect) 
        {
            time += Time.deltaTime;
            if(time > 2f)
            {
                time = 0;
                isConnecting = false;
                splashScreen.SetActive(false);
                mainPanelManager.PanelAnim(10);
                tryConnect = true;
            }
        }
    }

    public void StartConnect()
    {
        volumeDepth.SetActive(true);
        splashScreenAnimator.Play("Loading");
        // The version label text becomes the Photon AppVersion in Connect, and Photon only matches
        // clients that share an AppVersion.
        gameVersion = versionText.text;
        // Both dictionaries are created here, so ClearRoomListView and UpdateRoomListView depend
        // on StartConnect having run first.
        cachedRoomList = new Dictionary<string, RoomInfo>();
        roomListEntries = new Dictionary<string, GameObject>();
        // With scene sync on, the PhotonNetwork.LoadLevel call made by the master client in
        // LoadLevel also moves the other players in the room.
        PhotonNetwork.AutomaticallySyncScene = true;
        Connect();
    }

    public void CurrentMap(string nameMap)
    {
        createCurrentMap = nameMap;
        // Every map is checked and none are skipped, so if two maps share a name the later one
        // sets the limits; an unknown name leaves maxPlayers and currentMaxPlayers as they were.
        foreach (Map map in maps)
        {
            if (map.mapName == createCurrentMap)
            {
                // Both the cap and the chosen count reset to the map's limit; for example, a
                // 4-player map shows "4", and ForwardMaxPlayers cannot go past it.
                maxPlayers = map.maxPlayers;
                currentMaxPlayers = map.maxPlayers;
                maxPlayersText.text = maxPlayers.ToString();
            }
        }
    }
    
    public void Connect()
    {
        isConnecting = true;
        tryConnect = false;
        // While already connected, this only changes the flags and opens no new connection.
        if(!PhotonNetwork.IsConnected)
        {
            // username
            if(SteamManager.Initialized) {
                playerName = SteamFriends.GetPersonaName();
                namePlayerText.text = playerName;
                playerId = SteamUser.GetSteamID().ToString();
                avatarImage.sprite = GetSteamAvatarSprite(playerId);
            }

            // When Steam is not initialized or gives an empty name, a name such as "Player 4821"
            // is made from Random.Range(1000, 10000), which gives four digits from 1000 to 9999.
            if(playerName == null || playerName.Length == 0)
                playerName = "Player " + UnityEngine.Random.Range(1000, 10000);
            
            // player nickname
            PhotonNetwork.LocalPlayer.NickName = playerName;
            
            PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = gameVersion;
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    #region Public Methods    
    public void ActivateStartGameButton()
    {
        // Only the master client sees the start button, because StartGame's level load is the one
        // that syncs to the others.
        if(PhotonNetwork.IsMasterClient) startGameButton.SetActive(true);
        else startGameButton.SetActive(false);
    }

    // clear the list when we loading or leaving the scene
    private void ClearRoomListView()
    {
        // Destroys every browser entry so that UpdateRoomListView can rebuild the whole list from
        // the cache.
        foreach(GameObject entry in roomListEntries.Values)
        {
            Destroy(entry.gameObject);
        }
        roomListEntries.Clear();
    }

    private void UpdateRoomListView()
    {
        // Each cached room gets a fresh entry. The "map", "lobby" and "password" properties are
        // cast directly, so this relies on every listed room carrying them as int, bool and
        // string, as OnCreateRoomButtonClicked sets them.
        foreach(RoomInfo info in cachedRoomList.Values)
        {
            GameObject entry = Instantiate(serverPrefab);
            entry.transform.SetParent(serverBrowserContent.transform);
            entry.transform.localScale = Vector3.one;

            mapIndex = (int)info.CustomProperties["map"];
            string nameMap = maps[mapIndex].mapName;
            bool lobby = (bool)info.CustomProperties["lobby"];

            entry.GetComponent<ServerButton>().Initialize(this, info.Name, (byte)info.PlayerCount, info.MaxPlayers, nameMap, lobby, (string)info.CustomProperties["password"]);
            // Keyed by room name, which matches the cachedRoomList key, so each room has one
            // entry.
            roomListEntries.Add(info.Name, entry);
        }
        // Shows the server-wide player count next to the number of cached rooms, for example "12
        // PLAYERS / 3 SERVERS"; FilterMaps then hides entries that do not match the current
        // filters.
        serversCounterText.text = PhotonNetwork.CountOfPlayers.ToString() + " PLAYERS / " + cachedRoomList.Count.ToString() + " SERVERS";
        FilterMaps();
    }   

    private void UpdateCachedRoomList(List<RoomInfo> roomList)
    {
        // Photon sends only the rooms that changed, so the cache holds the combined state: a
        // closed, hidden or removed room is dropped if it is present, and any other room is
        // inserted or overwritten by name.
        foreach(RoomInfo info in roomList)
        {
            // removing rooms from cached room list if they are no longer available
            if(!info.IsOpen || !info.IsVisible || info.RemovedFromList)
            {
                if(cachedRoomList.ContainsKey(info.Name))
                {
                    cachedRoomList.Remove(info.Name);
                }
            }
            // adding new rooms to cached room list
            else
            {
                if(cachedRoomList.ContainsKey(info.Name))
                {
                    cachedRoomList[info.Name] = info;
                }
                else
                {
                    cachedRoomList.Add(info.Name, info);
                }
            }
        }
    }
    #endregion
    #region Steam Methods
    /// <summary>
    /// Builds a sprite from the medium Steam avatar of the given 64-bit Steam ID string; it returns
    /// null when Steam reports no image size or the RGBA copy fails.
    /// </summary>
    public static Sprite GetSteamAvatarSprite(string playerId)
    {
        ulong cSteamID = ulong.Parse(playerId);   // avoids parsing constantly

        CSteamID id = SteamUser.GetSteamID();
        id.m_SteamID = cSteamID;
        int imageId = SteamFriends.GetMediumFriendAvatar(id);
        Texture2D avatarTexture = null;
        
        if(SteamUtils.GetImageSize(imageId, out uint width, out uint height))
        {
            // The buffer holds 4 bytes (RGBA) per pixel, so a 64×64 avatar needs 64·64·4 = 16384
            // bytes.
            byte[] image = new byte[width * height * 4];
            if(SteamUtils.GetImageRGBA(imageId, image, (int)(width * height * 4))) {
                avatarTexture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
                avatarTexture.LoadRawTextureData(image);
                avatarTexture.Apply();
            }
        }

        Sprite sprite = null;
        if(avatarTexture != null) {
            Rect rect = new Rect(0, 0, avatarTexture.width, -avatarTexture.height);
            sprite = Sprite.Create(avatarTexture, rect, new Vector2(0.5f, 0.5f), 100.0f);
        }       
        return sprite;
    }
    #endregion
    #region Callbacks
    public override void OnConnected()
    {
        // The continue button is shown only when the save file already holds a progress point.
        if(ES3.KeyExists("PointSave", fileSave)) continueButton.SetActive(true);

        // Call Animation in Connected
        if(!isConnected)
        {
            timedAction.TimedEventOn();
            mainPanelManager.PanelAnim(0);
            logo.SetActive(false);
        }

        // Leaving a room brings the client back through OnConnected, and the create flag then
        // decides whether the create panel or the server browser opens.
        if(leave)
        {
            if(create)
            {
                mainPanelManager.PanelAnim(5);
            }
            else
            {
                mainPanelManager.PanelAnim(7);
            }
        }
        
        leave = false;

        // Set Custom Properties
        Hashtable properties = new Hashtable
        {
            { "dead", false }, { "playerId", playerId }
        };
        PhotonNetwork.LocalPlayer.SetCustomProperties(properties);
    }

    public override void OnConnectedToMaster()
    {
        // stuff we do before, need to call this back to recall
        splashScreen.SetActive(false);       
        
        // we only want to do things if we are in the process of connecting
        if(isConnecting)
        { 
            isConnected = true;
            isConnecting = false;
            regionInfo.text = "CURRENT REGION: " + PhotonNetwork.CloudRegion + " PING: " + PhotonNetwork.GetPing();
            
            if(!PhotonNetwork.InLobby)
            {
                PhotonNetwork.JoinLobby();
            }
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // The order matters: old entries go first, the cache takes the changes, and then every
        // entry is rebuilt, so no room appears twice.
        ClearRoomListView();
        UpdateCachedRoomList(roomList);
        UpdateRoomListView();
    }

    public override void OnRegionListReceived(RegionHandler regionHandler)
    {
        // With no region saved, every region is pinged and OnRegionPingCompleted connects to the
        // best one; otherwise the saved region is used directly.
        if(currentRegion == null || currentRegion == "")
        {
            regionHandler.PingMinimumOfRegions(OnRegionPingCompleted, null);
            return;
        }
        PhotonNetwork.ConnectToRegion(currentRegion);
    }
    
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        // When a random join fails, a room is created instead, with its player limit taken from
        // the "Development" map; an unknown name falls back to map index 0 in GetMapIndex.
        CurrentMap("Development");
        OnCreateRoomButtonClicked();
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // Any failed join drops the connection and reloads the first scene, which shows the splash
        // screen again.
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene(0);
    }

    public override void OnJoinedRoom()
    {
        loadingText.text = "";
        mainPanelManager.PanelAnim(6);
        lobby = true;
        ActivateStartGameButton();

        // The dictionary may be null here because ClearPlayerListEntries sets it to null on leave
        // and on disconnect.
        if(playerListEntries == null) playerListEntries = new Dictionary<int, GameObject>();
        
        // One lobby row is added per player already in the room, keyed by ActorNumber so that
        // OnPlayerLeftRoom can find it and destroy it.
        foreach(Player player in PhotonNetwork.PlayerList)
        {
            GameObject entry = Instantiate(lobbyPlayerPrefab);
            entry.transform.SetParent(lobbyBrowserContent.transform);
            entry.transform.localScale = Vector3.one;

            string playerId = (string)player.CustomProperties["playerId"];
            Sprite avatar = null;
            // An avatar is fetched only for a non-empty ID while Steam is running; otherwise the
            // row gets a null sprite.
            if(playerId != "" && SteamManager.Initialized)
                avatar = GetSteamAvatarSprite(playerId);

            entry.GetComponent<LobbyPlayer>().Initialize(player.ActorNumber, player.NickName, avatar);
            playerListEntries.Add(player.ActorNumber, entry);
        }
        UpdatePlayerCountInRoom();
    }

    /// <summary>
    /// Adds one lobby row for the player who joined, using the same steps as OnJoinedRoom.
    /// </summary>
    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        GameObject entry = Instantiate(lobbyPlayerPrefab);
        entry.transform.SetParent(lobbyBrowserContent.transform);
        entry.transform.localScale = Vector3.one;

        string playerId = (string)newPlayer.CustomProperties["playerId"];
        Sprite avatar = null;
        if(playerId != "" && SteamManager.Initialized)
            avatar = GetSteamAvatarSprite(playerId);

        entry.GetComponent<LobbyPlayer>().Initialize(newPlayer.ActorNumber, newPlayer.NickName, avatar);
        playerListEntries.Add(newPlayer.ActorNumber, entry);
        UpdatePlayerCountInRoom();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Looks up the row by ActorNumber, the same key used when the row was added.
        Destroy(playerListEntries[otherPlayer.ActorNumber].gameObject);
        playerListEntries.Remove(otherPlayer.ActorNumber);
        UpdatePlayerCountInRoom();
    }

    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player updatePlayer, Hashtable changedProps)
    {
        if(changedProps.ContainsKey(updatePlayer.ActorNumber)) { }

        UpdatePlayerCountInRoom();
    }

    public void UpdatePlayerCountInRoom()
    {
        // Shows the room fill, for example "PLAYERS: 3 / 4".
        lobbyPlayersCounterText.text = "PLAYERS: " + PhotonNetwork.CurrentRoom.PlayerCount + " / " + PhotonNetwork.CurrentRoom.MaxPlayers;
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        if(lobby) ActivateStartGameButton();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Lobby rows are removed on every disconnect, so a later join builds them again from
        // scratch.
        ClearPlayerListEntries();
        isConnected = false;

        //Call Events
        if(mainPanelsAnimator != null) mainPanelsAnimator.Play("Invisible");
        if(splashScreen != null) splashScreen.SetActive(true);
        if(splashScreenAnimator != null) splashScreenAnimator.Play("Loading");

        // Reconnect to region selected
        if(reconnect)
        {
            Debug.Log("Reconnect");
            // The browser and the cache are both cleared because rooms from the old region do not
            // belong to the new one; isConnecting is set so that OnConnectedToMaster finishes the
            // setup.
            ClearRoomListView();
            cachedRoomList.Clear();
            reconnect = false;
            isConnecting = true;
            if(currentRegion == "cn") currentRegion = "asia";
            PhotonNetwork.ConnectToRegion(currentRegion);
        }
        else isConnecting = false;
    }
    #endregion
    #region Functions that can be linked to the UI
    public void Home()
    {
        create = false;
    }

    public void Play()
    {
        // Panel 6 is the room lobby and panel 0 is the first panel after connecting.
        if(PhotonNetwork.InRoom) mainPanelManager.PanelAnim(6);
        else mainPanelManager.PanelAnim(0);
    }

    public void CreateServer(bool _saveGame)
    {
        create = true;

        // The map buttons are built only once per scene. The third map is left out unless debug is
        // set, and the first map's button is marked active as the default choice.
        if(!mapsLoaded)
        {
            foreach (Map mapData in maps)
            {
                if(index != 2 || debug)
                {
                    GameObject map = Instantiate(mapPrefab);
                    map.transform.SetParent(mapContent.transform);
                    map.transform.localScale = Vector3.one;
                    string nameMap = mapData.mapName;
                    Sprite mapIconDisable = mapData.mapPreview;
                    int player = mapData.maxPlayers;
                    map.GetComponent<MapButton>().Initialize(this, nameMap, player.ToString(), mapIconDisable);
                    if(index == 0) map.GetComponent<MapButton>().SetActive();
                }
                index++;
            }
            mapsLoaded = true;
        }

        saveGame = _saveGame;

        // A new game starts at point 0; a continued game loads the point that OnConnected found in
        // fileSave, and CreateRoom then copies it into the room.
        if(!saveGame)
        {
            pointSave = 0;
            mapContentTitle.text = "New Game";
        }
        else
        {
            pointSave = ES3.Load<int>("PointSave", fileSave);
            mapContentTitle.text = "Continue Game";
        }
        print("PointSave " + pointSave);
        mainPanelManager.PanelAnim(5);
    }

    public void StartGame()
    {
        mainPanelManager.PanelAnim(8);
        loadingText.text = "LOADING LEVEL";
        // Switches audio to the pause snapshot while the level loads.
        pause.TransitionTo(0.1f);
        StartCoroutine(LoadLevel());
    }

    IEnumerator LoadLevel()
    {
        // Waits half a second after the loading panel appears, then marks the room as no longer in
        // its lobby so that browsers show its status change, and loads the map scene named by the
        // room's "map" index.
        yield return new WaitForSeconds(0.5f);
        Hashtable properties = new Hashtable
        {
            { "lobby", false }
        };
        PhotonNetwork.CurrentRoom.SetCustomProperties(properties);
        PhotonNetwork.LoadLevel(maps[(int)PhotonNetwork.CurrentRoom.CustomProperties["map"]].mapName);
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void OnLeaveRoom()
    {
        Debug.Log("OnLeaveRoom");
        // The leave flag makes the next OnConnected reopen the create or browser panel instead of
        // the first panel.
        leave = true;
        mainPanelManager.PanelAnim(8);
        loadingText.text = "LEAVE ROOM";
        if(PhotonNetwork.InRoom) PhotonNetwork.LeaveRoom(true);
        ClearPlayerListEntries();
    }

    /// <summary>
    /// Destroys every lobby row and sets the dictionary to null; OnJoinedRoom creates it again.
    /// When it is already null, nothing happens.
    /// </summary>
    public void ClearPlayerListEntries()
    {
        if(playerListEntries != null)
        {
            foreach(GameObject entry in playerListEntries.Values)
            {
                Destroy(entry.gameObject);
            }
            playerListEntries.Clear();
            playerListEntries = null;
        }
    }

    //Button
    public void OnCreateRoomButtonClicked()
    {
        mainPanelManager.PanelAnim(8);
        loadingText.text = "CREATING SERVER";
        // set the room name
        string roomName = roomNameInputField.text;
        // An empty name field gives a random name such as "Room 5372".
        roomName = roomName.Equals(string.Empty) ? "Room " + UnityEngine.Random.Range(1000, 10000) : roomName;
        mapIndex = GetMapIndex(createCurrentMap);

        // custom rooms
        string[] roomPropsInLobby = { "lobby", "map", "password" };
        RoomOptions options = new RoomOptions 
        {
            CleanupCacheOnLeave = false,
            MaxPlayers = (byte)currentMaxPlayers,
            CustomRoomProperties = new Hashtable() 
            { 
                { "lobby", true }, { "map", mapIndex }, { "password", passwordText.text }, { "pointSave", pointSave }
            },
            CustomRoomPropertiesForLobby = roomPropsInLobby
        };
        
        PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
    }
    #endregion

    // maps
    public int GetMapIndex(string mapName) {
        // Returns the first map with a matching name; an unknown name returns 0, the same value as
        // the first map.
        for (int i = 0; i < maps.Length; i++)
        {
            if (maps[i].mapName == mapName) return i;
        }
        return 0;
    }

    public void OnHasPasswordClicked()
    {
        // Turning the password switch off clears the password field, so the room is created with
        // whatever text the field holds after that.
        if(!hasPasswordToggle.isOn) passwordText.text = null;
    }

    public void ServerJoinPassword(string roomName, string password)
    {
        // Saves the chosen room and its password for ServerJoinPasswordConnect and opens the
        // password panel.
        mainPanelManager.PanelAnim(11);
        currentRoomName = roomName;
        currentPassword = password;
    }
    public void ServerJoinPasswordConnect()
    {
        // The typed text is checked against the password read from the room list before JoinRoom
        // is called; if it does not match, no join is attempted.
        if(currentPassword == joinPasswordText.text) 
        {
            mainPanelManager.PanelAnim(8);
            loadingText.text = "JOINING SERVER";
            PhotonNetwork.JoinRoom(currentRoomName);
        }
        else messagePasswordText.text = "PASSWORD IS INCORRECT";
    }
    public void ServerJoinPasswordClose()
    {
        mainPanelManager.PanelAnim(7);
    }

    public void BackMaxPlayers()
    {
        // The count never drops below 1; with a count of 2, one press gives 1 and the next press
        // does nothing.
        if(currentMaxPlayers > 1)
        {
            currentMaxPlayers--;
            maxPlayersText.text = currentMaxPlayers.ToString();
        }
    }

    public void ForwardMaxPlayers()
    {
        // The count never goes above the selected map's maxPlayers; with a cap of 4 and a count of
        // 4, the press is ignored.
        if(currentMaxPlayers < maxPlayers)
        {
            currentMaxPlayers++;
            maxPlayersText.text = currentMaxPlayers.ToString();
        }
    }

    public void FilterMaps()
    {
        if(roomListEntries != null)
        {
            // Reads the current dropdown choice first, because serverCurrentMap was set to the
            // first map's name in Start.
            serverCurrentMap = filterMapsDropdown.options[filterMapsDropdown.value].text;

            foreach(GameObject entry in roomListEntries.Values)
            {
                bool state = false;
                entry.gameObject.SetActive(state);
                string nameMap = entry.GetComponent<ServerButton>().mapText.text;

                // An entry is shown when "All Maps" is chosen or its map text matches the
                // selection. It is then hidden if the status filter is on and its status is false,
                // or if the password filter is on and it has a password.
                if(filterMapsDropdown.value == 0 || nameMap == serverCurrentMap) state = true;
                if(filterStatusSwitchManager.isOn && !entry.GetComponent<ServerButton>().status) state = false;
                if(filterPasswordSwitchManager.isOn && entry.GetComponent<ServerButton>().password) state = false;
                // Rooms on the Training and Development maps, in any letter case, are hidden
                // unless debug is set, whatever the other filters say.
                if(nameMap.ToUpper() == "TRAINING" && !debug || nameMap.ToUpper() == "DEVELOPMENT" && !debug) state = false;

                entry.gameObject.SetActive(state); 
            }
        }
    }

    public void OnRegionButtonClicked()
    {
        // Region buttons are created once and passed this manager so that they can call back into
        // it.
        if(!regionsLoaded)
        {
            foreach (Region regionData in regions)
            {
                GameObject region = Instantiate(regionPrefab);
                region.transform.SetParent(regionContent.transform);
                region.transform.localScale = Vector3.one;

                region.GetComponent<RegionButton>().Initialize(this, regionData.region,  regionData.location, regionData.regionCode);
            }
            regionsLoaded = true;
        }
    }

    private void OnRegionPingCompleted(RegionHandler regionHandler)
    {
        // Saves the region with the best ping as the current region, so that a later reconnect
        // uses the same one.
        currentRegion = regionHandler.BestRegion.Code;
        PhotonNetwork.ConnectToRegion(regionHandler.BestRegion.Code);
    }
}
