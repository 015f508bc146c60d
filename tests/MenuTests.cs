/*
 * Drives the launch menu's LaunchManager against PhotonNetwork.Server, which each test seeds with
 * rooms, players, regions or a failed connect. The test then advances time with Engine.Step or
 * Engine.Run and reads back the panel index, the texts and the generated rows. Room builds a room
 * that another client appears to have made, and the small helpers read the server, map and
 * lobby-player rows out of their content containers. Actions go through the manager's public
 * handlers in the order a user would click them. Most results are checked only after the engine
 * has advanced, because joins, lists and scene loads complete during those steps.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    // A room another client made, listed in the lobby.
    static Room Room(string name, int map, bool lobby = true, string password = "", params Player[] players)
    {
        // All three keys are listed in CustomRoomPropertiesForLobby so they travel with the
        // lobby's room list, where the server rows read the map, status and password columns.
        var props = new Hashtable { { "lobby", lobby }, { "map", map }, { "password", password } };
        var options = new RoomOptions { MaxPlayers = 4, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "lobby", "map", "password" } };
        // With no players given, one "Host" player is added, which is why Beta in the counter test
        // shows "1 / 4".
        return PhotonNetwork.Server.AddRoom(name, options, players.Length > 0 ? players : new[] { new Player("Host") });
    }

    static ServerButton[] Servers(LaunchManager m) { return m.serverBrowserContent.GetComponentsInChildren<ServerButton>(); }
    /// <summary>
    /// Names are sorted and joined with commas so assertions ignore row order, e.g.
    /// "Locked,Open,Playing".
    /// </summary>
    static string Shown(LaunchManager m) { return string.Join(",", Servers(m).Select(s => s.roomName).OrderBy(n => n)); }
    /// <summary>
    /// Single throws on a missing or duplicated name, so either case fails the test.
    /// </summary>
    static ServerButton Server(LaunchManager m, string name) { return Servers(m).Single(s => s.roomName == name); }
    static MapButton[] MapRows(LaunchManager m) { return m.mapContent.GetComponentsInChildren<MapButton>(); }
    static MapButton MapRow(LaunchManager m, string name) { return MapRows(m).Single(b => b.currentNameMap == name); }
    /// <summary>
    /// Lobby names stay in row order, unsorted, so tests can check the order players joined in.
    /// </summary>
    static string Lobby(LaunchManager m) { return string.Join(",", m.lobbyBrowserContent.GetComponentsInChildren<LobbyPlayer>().Select(p => p.playerNameText.text)); }
    /// <summary>
    /// Panels are compared as raw indices of the main panel manager.
    /// </summary>
    static int Panel(LaunchManager m) { return m.mainPanelManager.currentPanelIndex; }

    [Fact]
    public void StartConnectNamesThePlayerJoinsTheLobbyAndShowsTheMainPanel()
    {
        // Menu(false) leaves the splash screen up, so StartConnect is called by hand here.
        var m = Menu(false);
        Assert.True(m.splashScreen.activeSelf);
        m.StartConnect();
        Engine.Run(0.5f);
        // The generated nickname is "Player" followed by exactly four digits.
        Assert.Matches(@"^Player \d{4}$", PhotonNetwork.LocalPlayer.NickName);
        Assert.True(PhotonNetwork.InLobby);
        // eu is picked with ping 40 from the server's region table; the region test shows us at
        // 90.
        Assert.Equal("CURRENT REGION: eu PING: 40", m.regionInfo.text);
        Assert.Equal(0, Panel(m));
        Assert.False(m.splashScreen.activeSelf);
        Assert.False(m.continueButton.activeSelf);
    }

    [Fact]
    public void AFailedFirstConnectShowsPanel10AfterTwoSecondsAndConnectRetries()
    {
        // Only the next connect fails, so the later Connect call goes through.
        PhotonNetwork.Server.FailNextConnect = true;
        var m = Menu();
        Engine.Run(1f);
        Assert.NotEqual(10, Panel(m));
        // After 1 s the panel is not yet 10, but by 2.2 s it is, which brackets a two-second
        // delay.
        Engine.Run(1.2f);
        Assert.Equal(10, Panel(m));
        Assert.False(m.splashScreen.activeSelf);
        m.Connect();
        Engine.Run(0.5f);
        Assert.True(PhotonNetwork.InLobby);
        Assert.Equal(0, Panel(m));
    }

    [Fact]
    public void WithASaveContinueShowsAndContinueGameCreatesTheRoomAtThatPoint()
    {
        // A save under key PointSave in PointSave.es3 must exist before Menu() for the continue
        // button to show.
        ES3.Save("PointSave", 2, "PointSave.es3");
        var m = Menu();
        Assert.True(m.continueButton.activeSelf);
        // true selects the continue path: its title is "Continue Game", where false gives "New
        // Game".
        m.CreateServer(true);
        Assert.Equal("Continue Game", m.mapContentTitle.text);
        m.roomNameInputField.text = "Mine";
        m.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        Assert.Equal("Mine", PhotonNetwork.CurrentRoom.Name);
        // The saved value 2 reaches the room as the pointSave property.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.CustomProperties["pointSave"]);
    }

    [Fact]
    public void RoomListUpdateListsEachRoomWithItsDetailsAndTheCounter()
    {
        var m = Menu();
        Room("Alpha", 1, true, "", new Player("A"), new Player("B"));
        Room("Beta", 3, false, "secret");
        Engine.Step();
        var a = Server(m, "Alpha");
        // Map 1 shows as Sewer, lobby true as IN LOBBY, an empty password as NO.
        Assert.Equal(new[] { "Alpha", "Sewer", "2 / 4", "IN LOBBY", "NO" }, new[] { a.serverNameText.text, a.mapText.text, a.playersText.text, a.statusText.text, a.passwordText.text });
        var b = Server(m, "Beta");
        Assert.Equal(new[] { "Island", "1 / 4", "IN GAME", "YES" }, new[] { b.mapText.text, b.playersText.text, b.statusText.text, b.passwordText.text });
        // The counter text is checked as a whole for the two listed rooms.
        Assert.Equal("4 PLAYERS / 2 SERVERS", m.serversCounterText.text);
    }

    [Fact]
    public void RemovedAndClosedRoomsDropOutAndTheFiltersHideRows()
    {
        var m = Menu();
        Room("Open", 0);
        Room("Locked", 1, true, "pw");
        Room("Playing", 3, false);
        Room("Dev", 2);
        Room("Gone", 0);
        Room("Closed", 0);
        // Gone is removed before any step, so it never reaches the list.
        PhotonNetwork.Server.RemoveRoom("Gone");
        // Closed is added again with IsOpen false, and it is expected to drop out of the list.
        PhotonNetwork.Server.AddRoom("Closed", new RoomOptions { MaxPlayers = 4, IsOpen = false }, new Player("Host"));
        Engine.Step();
        // Dev, on map 2, is hidden while debug is off.
        Assert.Equal("Locked,Open,Playing", Shown(m));
        m.filterStatusSwitchManager.isOn = true;
        // Switch changes only take effect when FilterMaps runs; the status filter hides Playing,
        // whose lobby flag is false.
        m.FilterMaps();
        Assert.Equal("Locked,Open", Shown(m));
        m.filterPasswordSwitchManager.isOn = true;
        // The password filter additionally hides Locked, leaving only Open.
        m.FilterMaps();
        Assert.Equal("Open", Shown(m));
        m.filterStatusSwitchManager.isOn = m.filterPasswordSwitchManager.isOn = false;
        // Dropdown value 2 keeps only Locked, the map-1 room.
        m.filterMapsDropdown.value = 2;
        m.FilterMaps();
        Assert.Equal("Locked", Shown(m));
        m.filterMapsDropdown.value = 0;
        // Setting debug and running FilterMaps brings Dev back, and with the dropdown at 0 no map
        // filter applies.
        m.debug = true;
        m.FilterMaps();
        Assert.Equal("Dev,Locked,Open,Playing", Shown(m));
    }

    [Fact]
    public void CreateServerListsTheMapsAndCreatesTheRoomWithItsProperties()
    {
        var m = Menu();
        m.CreateServer(false);
        Engine.Step();
        // CreateServer switches to panel 5.
        Assert.Equal(5, Panel(m));
        Assert.Equal("New Game", m.mapContentTitle.text);
        Assert.Equal(new[] { "Forest", "Sewer", "Island" }, MapRows(m).Select(b => b.currentNameMap));
        // Without debug, three maps are listed, and the first row starts selected with its border
        // on.
        Assert.Equal(new[] { true, false, false }, MapRows(m).Select(b => b.borderMapImage.enabled));
        Assert.Equal("Forest", m.createCurrentMap);
        // Pressing a row moves both createCurrentMap and the border to that row.
        MapRow(m, "Island").mapButton.Press();
        Assert.Equal("Island", m.createCurrentMap);
        Assert.Equal(new[] { false, false, true }, MapRows(m).Select(b => b.borderMapImage.enabled));
        m.passwordText.text = "pw";
        m.OnCreateRoomButtonClicked();
        // Panel 8 and the loading text appear at once, before the engine has run.
        Assert.Equal(8, Panel(m));
        Assert.Equal("CREATING SERVER", m.loadingText.text);
        Engine.Run(0.5f);
        var room = PhotonNetwork.CurrentRoom;
        // No room name was typed, so the name is "Room" followed by four digits.
        Assert.Matches(@"^Room \d{4}$", room.Name);
        Assert.Equal(4, room.MaxPlayers);
        // Island is stored as map 3, and pointSave is 0 because no save exists.
        Assert.Equal(new object[] { true, 3, "pw", 0 }, new[] { "lobby", "map", "password", "pointSave" }.Select(k => room.CustomProperties[k]));
    }

    [Fact]
    public void MaxPlayersStayWithinTheMapsRangeAndThePasswordClearsWhenOff()
    {
        var m = Menu();
        m.debug = true;
        m.CreateServer(false);
        Engine.Step();
        // debug adds Development as a fourth map row.
        Assert.Equal(4, MapRows(m).Length);
        MapRow(m, "Development").mapButton.Press();
        // Development starts at 8 players, and ForwardMaxPlayers stops at that maximum.
        Assert.Equal("8", m.maxPlayersText.text);
        m.ForwardMaxPlayers();
        Assert.Equal(8, m.currentMaxPlayers);
        // Nine steps back from 8 stop at 1 instead of going lower.
        for (int i = 0; i < 9; i++) m.BackMaxPlayers();
        Assert.Equal("1", m.maxPlayersText.text);
        m.ForwardMaxPlayers();
        Assert.Equal("2", m.maxPlayersText.text);
        m.passwordText.text = "pw";
        m.hasPasswordToggle.isOn = true;
        // Turning the toggle on keeps the typed password; turning it off clears it.
        m.OnHasPasswordClicked();
        Assert.Equal("pw", m.passwordText.text);
        m.hasPasswordToggle.isOn = false;
        m.OnHasPasswordClicked();
        Assert.Equal("", m.passwordText.text);
        m.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        // The room uses the chosen 2 players, and Development is stored as map 2.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.Equal(2, PhotonNetwork.CurrentRoom.CustomProperties["map"]);
    }

    [Fact]
    public void AServerButtonWithoutPasswordJoinsTheRoom()
    {
        var m = Menu();
        Room("Alpha", 1);
        Engine.Step();
        Engine.Step();
        Server(m, "Alpha").joinRoomButton.Press();
        // The press switches to panel 8 and copies the room's map, 1 = Sewer, into
        // createCurrentMap before the join completes.
        Assert.Equal(8, Panel(m));
        Assert.Equal("Sewer", m.createCurrentMap);
        Engine.Run(0.5f);
        Assert.Equal("Alpha", PhotonNetwork.CurrentRoom.Name);
        // Once the join completes, panel 6 shows.
        Assert.Equal(6, Panel(m));
    }

    [Fact]
    public void APasswordRoomAsksForThePasswordAndAFailedRandomJoinCreatesARoom()
    {
        var m = Menu();
        Room("Locked", 0, true, "pw");
        Room("Playing", 0, false);
        Engine.Step();
        Engine.Step();
        // A room whose lobby flag is false does not react to the press, and the panel stays 0.
        Server(m, "Playing").joinRoomButton.Press();
        Assert.Equal(0, Panel(m));
        Server(m, "Locked").joinRoomButton.Press();
        // A password room opens panel 11 instead of joining.
        Assert.Equal(11, Panel(m));
        m.joinPasswordText.text = "nope";
        m.ServerJoinPasswordConnect();
        Engine.Run(0.5f);
        // A wrong password shows the message and leaves the client outside any room.
        Assert.Equal("PASSWORD IS INCORRECT", m.messagePasswordText.text);
        Assert.False(PhotonNetwork.InRoom);
        m.joinPasswordText.text = "pw";
        m.ServerJoinPasswordConnect();
        Engine.Run(0.5f);
        Assert.Equal("Locked", PhotonNetwork.CurrentRoom.Name);

        m.OnLeaveRoom();
        Engine.Run(0.5f);
        // Leaving a joined room lands on panel 7.
        Assert.Equal(7, Panel(m));
        PhotonNetwork.Server.RemoveRoom("Locked");
        PhotonNetwork.Server.RemoveRoom("Playing");
        // With both rooms removed, the random join fails and a room gets created, with map 2 and 8
        // players, the Development values from the create test.
        PhotonNetwork.JoinRandomRoom();
        Engine.Run(0.5f);
        Assert.Equal(2, PhotonNetwork.CurrentRoom.CustomProperties["map"]);
        Assert.Equal(8, PhotonNetwork.CurrentRoom.MaxPlayers);
    }

    [Fact]
    public void AJoinThatFailsDisconnectsAndReloadsTheMenu()
    {
        var m = Menu();
        Room("Alpha", 0);
        Engine.Run(0.1f);
        Server(m, "Alpha").joinRoomButton.Press();
        // The room disappears right after the press, so the join fails.
        PhotonNetwork.Server.RemoveRoom("Alpha");
        Engine.Run(0.5f);
        Assert.False(PhotonNetwork.IsConnected);
        // A different LaunchManager instance shows that the Menu scene was loaded again after the
        // disconnect.
        Assert.NotSame(m, Find<LaunchManager>());
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheLobbyListsPlayersFollowsEnteringAndLeavingAndTheMaster()
    {
        var m = Menu();
        Player host = new Player("Host"), ann = new Player("Ann");
        Room("Alpha", 0, true, "", host, ann);
        Engine.Step();
        PhotonNetwork.JoinRoom("Alpha");
        Engine.Run(0.5f);
        string me = PhotonNetwork.LocalPlayer.NickName;
        // The local player is listed after the two players already in the room.
        Assert.Equal("Host,Ann," + me, Lobby(m));
        Assert.Equal("PLAYERS: 3 / 4", m.lobbyPlayersCounterText.text);
        // The start button stays hidden while another player is master.
        Assert.False(m.startGameButton.activeSelf);
        PhotonNetwork.Server.PlayerEnters(new Player("Bob"));
        Engine.Step();
        Assert.Equal("Host,Ann," + me + ",Bob", Lobby(m));
        Assert.Equal("PLAYERS: 4 / 4", m.lobbyPlayersCounterText.text);
        PhotonNetwork.Server.PlayerLeaves(host);
        Engine.Step();
        // When Host leaves, Ann, the next in order, is master, so the button remains hidden.
        Assert.Equal("Ann," + me + ",Bob", Lobby(m));
        Assert.False(m.startGameButton.activeSelf);
        PhotonNetwork.Server.PlayerLeaves(ann);
        Engine.Step();
        Assert.Equal("PLAYERS: 2 / 4", m.lobbyPlayersCounterText.text);
        // After Ann leaves, the local player is master and the start button appears.
        Assert.True(m.startGameButton.activeSelf);
    }

    [Fact]
    public void StartGameLoadsTheChosenMapAndClosesTheLobby()
    {
        var m = Menu();
        m.CreateServer(false);
        Engine.Step();
        MapRow(m, "Sewer").mapButton.Press();
        m.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        Assert.True(m.startGameButton.activeSelf);
        m.StartGame();
        // Panel 8 with "LOADING LEVEL" shows right away, and the load finishes within the next
        // second.
        Assert.Equal(8, Panel(m));
        Assert.Equal("LOADING LEVEL", m.loadingText.text);
        Engine.Run(1f);
        // The lobby flag turns false, so the room would list as IN GAME, and the Sewer scene is
        // active.
        Assert.Equal(false, PhotonNetwork.CurrentRoom.CustomProperties["lobby"]);
        Assert.Equal("Sewer", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void APasswordJoinerWhoBecomesMasterStartsThatRoomsMap()
    {
        var m = Menu();
        var host = new Player("Host");
        Room("Locked", 1, true, "pw", host);
        Engine.Run(0.04f);
        Server(m, "Locked").joinRoomButton.Press();
        m.joinPasswordText.text = "pw";
        m.ServerJoinPasswordConnect();
        Engine.Run(0.5f);
        m.CreateServer(false); // browsing the create panel picks its own map
        PhotonNetwork.Server.PlayerLeaves(host);
        Engine.Step();
        // The room's map 1, Sewer, is loaded, not the Forest default that CreateServer selected.
        m.StartGame();
        Engine.Run(1f);
        Assert.Equal("Sewer", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LeavingTheRoomClearsThePlayerList()
    {
        var m = Menu();
        m.CreateServer(false);
        // No row was pressed, so the room uses the default first map.
        m.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        // A freshly created room lists one row, the local player.
        Assert.Single(m.lobbyBrowserContent.GetComponentsInChildren<LobbyPlayer>());
        m.OnLeaveRoom();
        Assert.Equal("LEAVE ROOM", m.loadingText.text);
        Engine.Run(0.5f);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Empty(m.lobbyBrowserContent.GetComponentsInChildren<LobbyPlayer>());
        // Leaving a self-created room returns to panel 5 and resets the leave flag.
        Assert.Equal((5, false), (Panel(m), m.leave));
    }

    [Fact]
    public void ARegionButtonStoresTheRegionAndReconnectsThere()
    {
        var m = Menu();
        m.OnRegionButtonClicked();
        // A second click must not duplicate rows: three regions are expected.
        m.OnRegionButtonClicked();
        Engine.Step();
        var regions = m.regionContent.GetComponentsInChildren<RegionButton>();
        Assert.Equal(new[] { "Europe Amsterdam eu", "USA Washington us", "Asia Singapore asia" }, regions.Select(r => r.regionText.text + " " + r.locationText.text + " " + r.regionCodeString));
        // Row 1 is us, by the order asserted above.
        regions[1].regionButton.Press();
        Engine.Run(0.5f);
        // The choice is stored under PlayerPrefs key "region" and used to reconnect.
        Assert.Equal("us", PlayerPrefs.GetString("region"));
        Assert.Equal("us", PhotonNetwork.CloudRegion);
        Assert.True(PhotonNetwork.InLobby);
        Assert.Equal("CURRENT REGION: us PING: 90", m.regionInfo.text);
    }

    [Fact]
    public void TheStoredRegionIsUsedAndWithoutOneTheBestPingedRegion()
    {
        PlayerPrefs.SetString("region", "cn");
        Menu();
        // A stored code missing from the region list, cn here, ends up on asia.
        Assert.Equal("asia", PhotonNetwork.CloudRegion);
        Scenes.Register();
        PlayerPrefs.DeleteKey("region");
        // Raising eu's ping to 300 makes us the best-pinged region when nothing is stored.
        PhotonNetwork.Server.Regions[0].Ping = 300;
        Menu();
        Assert.Equal("us", PhotonNetwork.CloudRegion);
    }

    [Fact]
    public void QuitAsksTheApplicationToQuit()
    {
        Menu(false).Quit();
        // Only the quit request flag is checked; no scene or connection state is involved.
        Assert.True(Application.quitRequested);
    }
}
