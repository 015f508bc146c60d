/*
 * Runs the level scene through the same menu path a user takes, or loads it directly to reach its
 * offline debug start, and checks spawning, cutscenes, the pause menu, room events, restart,
 * leaving, and the cassette deck that saves the scene. Forest re-registers scene index 1 with
 * extra objects, and so must be called before Level loads it; Saved gives the SaveManager one of
 * each kind of object it stores. Saving goes through a deck's RPCs into PointSave.es3, read back
 * with ES3.Load, and the continue tests write that file first.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scenes;

public class LevelTests : GameTest
{
    /// <summary>
    /// Every save and load in these tests uses this one Easy Save file, so a save test only has to
    /// check the keys in it.
    /// </summary>
    const string File = "PointSave.es3";

    // The first map's scene as the example builds it, plus what `extra` adds to it.
    static void Forest(Action<LevelManager> extra)
    {
        // The builder runs when the scene loads, so `extra` finds the level's LevelManager already
        // built.
        SceneManager.Register(1, "Forest", () => { BuildLevel(); extra(Find<LevelManager>()); });
    }

    // The objects a level's SaveManager keeps: a door, a gate animator, a timeline and a box.
    static void Saved(LevelManager level)
    {
        var save = level.saveManager;
        // Saved keys join the object's name with what is kept: Door gives DoorPosition,
        // DoorRotation and DoorEnable, Gate gives GateState, Cutscene gives CutsceneActivated, Box
        // gives BoxIsKinematic.
        save.transforms = new[] { new GameObject("Door").transform };
        save.animators = new[] { Add<Animator>(null, "Gate") };
        save.playTimelines = new[] { Child(null, "Cutscene", typeof(PhotonView), typeof(PlayableDirector)).AddComponent<PlayTimeline>() };
        save.rigidbodies = new[] { Add<Rigidbody>(null, "Box") };
    }

    // A tape deck as its scene holds it: hinge, deck trigger, cassette mesh, sound, the SaveManager's view.
    static PhotonView Deck(SaveManager save, int point)
    {
        var go = Child(null, "CassettePlayer", typeof(PhotonView), typeof(HingeJoint));
        var deck = go.AddComponent<CassettePlayer>();
        deck.pointSave = point;
        deck.triggerDeck = Child(go, "TriggerDeck");
        deck.cassetteMesh = Child(go, "Cassette");
        deck.cassetteMesh.SetActive(false);
        deck.audioSource = go.AddComponent<AudioSource>();
        // The save clip lasts 2.538 s, and the deck ignores button 1 until it ends, which is why
        // one test waits 2.6 s.
        deck.audioSource.clip = Clip("Save", 2.538f);
        // The deck reaches the SaveManager through this view to send the Save call.
        deck.saveManagerPhotonView = save.photonView;
        return go.GetComponent<PhotonView>();
    }

    // An offline level start that finds another host's open debug room.
    static LevelManager JoinHostsRoom()
    {
        // The props a listed room carries; only lobby, map and password are shown to the lobby.
        var props = new Hashtable { { "lobby", true }, { "map", 1 }, { "password", "" }, { "pointSave", 0 } };
        // The room is owned by actor 7, so the local client that joins is not master and the room
        // then holds two players.
        PhotonNetwork.Server.AddRoom("DebugMap 1234", new RoomOptions { MaxPlayers = 8, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "lobby", "map", "password" } }, new Player("Host", 7));
        SceneManager.LoadScene(1);
        Engine.Run(1f);
        return Find<LevelManager>();
    }

    static void Event(byte code, object data)
    {
        // Data goes as a one-element array to all receivers, the local client too, and the step
        // dispatches it.
        PhotonNetwork.RaiseEvent(code, new[] { data }, new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions());
        Engine.Step();
    }

    [Fact]
    public void EnteringTheRoomsLevelSpawnsTheMinePlayerAtThePointSaveWithMenuAndRestart()
    {
        var level = Level();
        var player = level.playerController;
        Vector3 offset = player.transform.position - level.spawnPoints[0].position;
        Assert.Equal(0, level.pointSave);
        // The player spawns within 0.5 of spawn point 0 on x and z.
        Assert.True(Mathf.Abs(offset.x) <= 0.5f && Mathf.Abs(offset.z) <= 0.5f);
        Assert.True(player.photonView.IsMine);
        Assert.Same(level, player.levelManager);
        // The room's creator is master, so it gets the restart button, the menu and the settings
        // manager.
        Assert.True(level.isMaster && level.restartButton.activeSelf && level.menu.activeSelf && level.settingsManager.enabled);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void ANewGameWithAFirstCutscenePlaysItAndSpawnsThePlayerWhenItCallsSpawnPlayer()
    {
        Forest(l =>
        {
            l.firstCutscene = Add<PlayableDirector>(null, "FirstCutscene");
            // playOnAwake is off so the level itself starts the cutscene; the 10 s length keeps it
            // playing through the test.
            l.firstCutscene.playOnAwake = false;
            l.firstCutscene.playableAsset = new PlayableAsset { duration = 10.0 };
        });
        var level = Level();
        Assert.Equal(PlayState.Playing, level.firstCutscene.state);
        // While the cutscene plays the mixer is on the Air snapshot and no player exists;
        // SpawnPlayer pauses it, switches to Pause and spawns.
        Assert.Equal("Air", mixer.currentSnapshot.name);
        Assert.Null(level.playerController);
        level.SpawnPlayer();
        Assert.Equal(PlayState.Paused, level.firstCutscene.state);
        Assert.Equal("Pause", mixer.currentSnapshot.name);
        Assert.NotNull(level.playerController);
    }

    [Fact]
    public void ALevelStartedOfflineDebugConnectsCreatesADebugRoomAndSpawnsThePlayer()
    {
        SceneManager.LoadScene(1);
        Engine.Run(1f);
        var level = Find<LevelManager>();
        Assert.True(level.debug);
        // With no menu before it the level connects by itself, names the player and room with
        // Debug prefixes and gives the player an int playerId.
        Assert.StartsWith("DebugPlayer ", PhotonNetwork.LocalPlayer.NickName);
        Assert.StartsWith("DebugMap ", PhotonNetwork.CurrentRoom.Name);
        Assert.IsType<int>(PhotonNetwork.LocalPlayer.CustomProperties["playerId"]);
        Assert.Equal(Vector3.zero, level.playerController.transform.position);
        Assert.True(level.restartButton.activeSelf);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AnOfflineLevelJoinsAnOpenDebugRoomInsteadOfCreatingOne()
    {
        JoinHostsRoom();
        Assert.Equal("DebugMap 1234", PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
        var level = Find<LevelManager>();
        // A client that joined another's room gets no restart button.
        Assert.False(level.restartButton.activeSelf);
        Assert.NotNull(level.playerController);
    }

    [Fact]
    public void ThePauseMenuFreesTheCursorBlursAndStopsThePlayerUntilClosed()
    {
        var level = Level();
        var player = level.playerController;
        level.MenuActive();
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && level.bManagerModal.isBlurred);
        // The menu opens on panel 1 and closing it returns to panel 0.
        Assert.Equal(1, level.mainPanelManager.currentPanelIndex);
        Vector3 start = player.transform.position;
        Input.SetAxis("Vertical", 1f);
        Engine.Run(0.5f);
        // The Vertical axis stays held, so the player stands still only because the menu is open
        // and walks more than 0.2 once it closes.
        Assert.Equal(start, player.transform.position);
        level.MenuActive();
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked && !level.bManagerModal.isBlurred);
        Assert.Equal(0, level.mainPanelManager.currentPanelIndex);
        Engine.Run(0.5f);
        Assert.True(Vector3.Distance(start, player.transform.position) > 0.2f);
    }

    [Fact]
    public void EventTwoLogsAMessageRowAndEventOneChangesTheLocalPlayersHealth()
    {
        var level = Level();
        Event(2, "Saving...");
        Assert.Equal(1, level.messageLog.childCount);
        Assert.Equal("Saving...", level.messageLog.GetChild(0).GetComponent<Message>().textMesh.text);
        // Health starts at 100: -25 leaves 75, and -80 more would go below zero, so it stops at 0
        // and the player dies.
        Event(1, -25);
        Assert.Equal(75f, level.playerController.health);
        Event(1, -80);
        Assert.Equal(0f, level.playerController.health);
        Assert.True(level.playerController.dead);
    }

    [Fact]
    public void TheMastersRestartFadesOutAndReloadsTheFirstLevel()
    {
        var level = Level();
        Assert.Equal(PlayState.Paused, level.inBlack.state);
        level.OnClickRestart();
        Assert.Equal(PlayState.Playing, level.inBlack.state);
        // The fade ends between 0.9 and 1.4 s after the click, yet the old level is still the one
        // found; by 1.6 s scene 1 has reloaded with a new LevelManager and player.
        Engine.Run(0.9f);
        Assert.True(level.inBlack.time < level.inBlack.duration);
        Engine.Run(0.5f);
        Assert.Equal(level.inBlack.duration, level.inBlack.time);
        Assert.Same(level, Find<LevelManager>());
        Engine.Run(0.2f);
        var reloaded = Find<LevelManager>();
        Assert.NotSame(level, reloaded);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(reloaded.playerController);
    }

    [Fact]
    public void LeavingTheRoomGoesBackToTheMenu()
    {
        Level().LeaveRoom();
        Engine.Run(0.1f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.False(PhotonNetwork.InRoom);
    }

    [Fact]
    public void ADisconnectInTheLevelGoesBackToTheMenu()
    {
        Level();
        PhotonNetwork.Disconnect();
        Engine.Run(0.1f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheCassetteSaveButtonSavesThePointAndTheSceneStateAndTellsTheRoom()
    {
        // Forest must be registered before Level so the SaveManager gets the door, gate, cutscene
        // and box.
        Forest(Saved);
        var level = Level();
        var save = level.saveManager;
        var door = save.transforms[0];
        door.position = new Vector3(1f, 2f, 3f);
        door.rotation = Quaternion.Euler(0f, 90f, 0f);
        door.gameObject.SetActive(false);
        save.animators[0].SetBool("State", true);
        save.playTimelines[0].activated = true;
        save.rigidbodies[0].isKinematic = true;
        var crate = Child(null, "Crate", typeof(PhotonView));
        crate.AddComponent<Destroy>().save = true;
        crate.GetComponent<Destroy>().saveManager = save;
        var deck = Deck(save, 1);
        Engine.Step();
        // A Destroy with save set removes the crate and stores CrateEnable as false in the next
        // save.
        crate.GetComponent<PhotonView>().RPC("DestroyObject", RpcTarget.All);
        deck.RPC("CassetteAttached", RpcTarget.All, true);
        deck.RPC("CassetteHolder", RpcTarget.All, 0);
        // Saving needs the cassette in, the holder closed (0) and then button 0, in that order.
        deck.RPC("ButtonPressed", RpcTarget.All, 0);
        Engine.Step();
        Assert.Equal(1, ES3.Load<int>("PointSave", File));
        Assert.Equal(new Vector3(1f, 2f, 3f), ES3.Load<Vector3>("DoorPosition", File));
        Assert.Equal(90f, ES3.Load<Quaternion>("DoorRotation", File).eulerAngles.y, 2);
        Assert.False(ES3.Load<bool>("DoorEnable", File));
        Assert.True(ES3.Load<bool>("GateState", File) && ES3.Load<bool>("CutsceneActivated", File) && ES3.Load<bool>("BoxIsKinematic", File));
        Assert.False(ES3.Load<bool>("CrateEnable", File));
        Assert.True(crate == null);
        // The master also writes the point to the room's pointSave property and logs Saving... for
        // the room.
        Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["pointSave"]);
        Assert.Equal("Saving...", level.messageLog.GetChild(0).GetComponent<Message>().textMesh.text);
        var player = deck.GetComponent<CassettePlayer>();
        // After saving the cassette is taken out, its mesh hidden and the save sound playing.
        Assert.True(!player.cassette && !player.cassetteMesh.activeSelf && player.audioSource.isPlaying);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void ContinuingASaveRestoresTheSavedStateAndSpawnsAtTheSavePoint()
    {
        // The file is written before the level loads so that continuing reads it.
        ES3.Save("PointSave", 2, File);
        ES3.Save("DoorPosition", new Vector3(1f, 2f, 3f), File);
        ES3.Save("DoorRotation", Quaternion.Euler(0f, 90f, 0f), File);
        ES3.Save("DoorEnable", false, File);
        ES3.Save("GateState", true, File);
        ES3.Save("CutsceneActivated", true, File);
        ES3.Save("BoxIsKinematic", true, File);
        Forest(Saved);
        var level = Level(true);
        var save = level.saveManager;
        Assert.Equal(2, level.pointSave);
        Assert.Equal(new Vector3(1f, 2f, 3f), save.transforms[0].position);
        Assert.Equal(90f, save.transforms[0].eulerAngles.y, 2);
        Assert.False(save.transforms[0].gameObject.activeSelf);
        Assert.True(save.animators[0].GetBool("State") && save.animators[0].GetCurrentAnimatorStateInfo(0).IsName("True"));
        Assert.True(save.playTimelines[0].activated && save.rigidbodies[0].isKinematic);
        // The player spawns within 0.75 of spawn point 2, the saved point.
        Assert.True(Vector3.Distance(level.playerController.transform.position, level.spawnPoints[2].position) <= 0.75f);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AnObjectRemovedWithSaveBeforeASaveStaysRemovedAfterContinue()
    {
        Action<LevelManager> crate = l =>
        {
            var d = Child(null, "Crate", typeof(PhotonView)).AddComponent<Destroy>();
            d.save = true;
            d.saveManager = l.saveManager;
            // The crate is also the SaveManager's transform, so its enable state is saved and
            // restored.
            l.saveManager.transforms = new[] { d.transform };
        };
        Forest(crate);
        var save = Level().saveManager;
        save.transforms[0].GetComponent<PhotonView>().RPC("DestroyObject", RpcTarget.All);
        Engine.Step();
        // The Save RPC with point 1 writes the file at once, without a deck.
        save.photonView.RPC("Save", RpcTarget.All, 1);
        // Registration starts over here, so Forest has to be registered again before the second
        // Level.
        Register(); // the game restarted
        Forest(crate);
        Assert.False(Level(true).saveManager.transforms[0].gameObject.activeSelf);
    }

    [Fact]
    public void TheHudShowsTheLocalPlayersEnergyAndHealthAsTheyChange()
    {
        var player = Player();
        var status = Find<Status>();
        Input.SetAxis("Vertical", 1f);
        // Shift with forward movement for two seconds drains energy, and the slider shows energy
        // times 0.01.
        Input.SetKey(KeyCode.LeftShift, true);
        Engine.Run(2f);
        Assert.True(player.energy < 100f);
        Assert.Equal(player.energy * 0.01f, status.energySlider.value, 0.001f);
        Event(1, -40);
        // Health 100 minus 40 is 60, shown as 0.6.
        Assert.Equal(0.6f, status.healthSlider.value, 3);
    }

    [Fact]
    public void ALevelPlayerRowShowsItsPlayersNameColourAttemptsAndCheckpoints()
    {
        var row = new GameObject("LevelPlayer").AddComponent<LevelPlayer>();
        // The row's text fields are filled by name, each with a new Text.
        foreach (string f in new[] { "nameText", "attemptsText", "checkpointsText", "numberText" }) Set(row, f, Add<Text>(row.gameObject, f));
        row.colorImage = Add<Image>(row.gameObject, "Color");
        // The colour comes in as a Vector3 and is shown as Color(1, 0.5, 0); attempts is a string,
        // checkpoints an int shown as text.
        row.Initialize("Anna", new Vector3(1f, 0.5f, 0f), "3", 2);
        Assert.Equal(("Anna", "3", "2"), (row.nameText.text, row.attemptsText.text, row.checkpointsText.text));
        Assert.Equal(new Color(1f, 0.5f, 0f), row.colorImage.color);
        row.UpdatePlayer("2", 5);
        Assert.Equal(("2", "5"), (row.attemptsText.text, row.checkpointsText.text));
    }

    [Fact]
    public void TheDeckSavesOnlyWithACassetteInAndTheHolderClosedAndIgnoresPressesUntilTheSaveSoundEnds()
    {
        var level = Level();
        var deck = Deck(level.saveManager, 1);
        var hinge = deck.GetComponent<HingeJoint>();
        Engine.Step();
        // Pressed before a cassette is in, the button saves nothing; with the holder open (1) it
        // still saves nothing.
        deck.RPC("ButtonPressed", RpcTarget.All, 0);
        deck.RPC("CassetteAttached", RpcTarget.All, true);
        deck.RPC("CassetteHolder", RpcTarget.All, 1);
        deck.RPC("ButtonPressed", RpcTarget.All, 0);
        Assert.False(ES3.FileExists(File));
        Assert.False(deck.GetComponent<CassettePlayer>().triggerDeck.activeSelf);
        deck.RPC("CassetteHolder", RpcTarget.All, 0);
        deck.RPC("ButtonPressed", RpcTarget.All, 0);
        Assert.True(ES3.FileExists(File));
        // While the 2.538 s save sound plays button 1 leaves the hinge at 0; after 2.6 s the deck
        // trigger is back and the same press sets -45.
        deck.RPC("ButtonPressed", RpcTarget.All, 1);
        Assert.Equal(0f, hinge.spring.targetPosition);
        Engine.Run(2.6f);
        Assert.True(deck.GetComponent<CassettePlayer>().triggerDeck.activeSelf);
        deck.RPC("ButtonPressed", RpcTarget.All, 1);
        Assert.Equal(-45f, hinge.spring.targetPosition);
    }

    [Fact]
    public void OnAClientThatIsNotMasterOnlyTheDecksOwnerSendsSaveAndSaveLeavesTheRoomAlone()
    {
        var level = JoinHostsRoom();
        var deck = Deck(level.saveManager, 1);
        Engine.Step();
        deck.RPC("CassetteAttached", RpcTarget.All, true);
        // On this client the press writes no file, but the cassette is still taken out.
        deck.RPC("ButtonPressed", RpcTarget.All, 0);
        Engine.Step();
        Assert.False(ES3.FileExists(File));
        Assert.False(deck.GetComponent<CassettePlayer>().cassette);
        level.saveManager.photonView.RPC("Save", RpcTarget.All, 1);
        Engine.Step();
        Assert.Equal(1, ES3.Load<int>("PointSave", File));
        // A Save call here writes the file but leaves the room's pointSave at 0 and logs no
        // message, unlike the master's save.
        Assert.Equal(0, PhotonNetwork.CurrentRoom.CustomProperties["pointSave"]);
        Assert.Equal(0, level.messageLog.childCount);
    }
}
