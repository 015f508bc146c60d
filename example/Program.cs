// The start: loads the menu scene and plays the way a user clicks, printing one line a step from the scripts' own state.
using System;
using Michsky.UI.Zone;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Every step below follows the same order: call a LaunchManager or PhotonNetwork entry point,
/// advance the engine by a step or by seconds, then read the state the scripts left behind and
/// print it.
/// </summary>
public static class Program
{
    /// <summary>
    /// Prints one bracketed line per step, for example Say("menu", "x") writes "[menu] x".
    /// </summary>
    static void Say(string step, string what) { Console.WriteLine("[" + step + "] " + what); }

    /// <summary>
    /// Reads currentPanelIndex straight from the manager, so the line shows whichever panel index
    /// the previous call left current.
    /// </summary>
    static string Panel(MainPanelManager panels) { return "panel " + panels.currentPanelIndex + " shown"; }

    public static void Main()
    {
        // Must run first, because scene index 0, the mixer and every prefab that the scripts load
        // by name are only registered there.
        Scenes.Register();
        SceneManager.LoadScene(0);
        Engine.Step();
        var launch = UnityEngine.Object.FindObjectOfType<LaunchManager>();
        Say("menu", "scene " + SceneManager.GetActiveScene().name + ", splash screen " + (launch.splashScreen.activeSelf ? "shown" : "hidden"));

        launch.StartConnect();
        Engine.Run(0.5f);
        // These values are read after the half second of engine time, not straight after
        // StartConnect returns.
        Say("connect", Panel(launch.mainPanelManager) + ", player " + PhotonNetwork.LocalPlayer.NickName + ", " + launch.regionInfo.text + ", in lobby " + PhotonNetwork.InLobby);

        launch.CreateServer(false);
        Engine.Step();
        // Scenes.BuildMenu creates mapContent with no children, so any rows counted here were
        // added by CreateServer.
        Say("create server", Panel(launch.mainPanelManager) + ", title " + launch.mapContentTitle.text + ", maps listed " + launch.mapContent.transform.childCount);

        // Presses the first row under mapContent, which is index 0 of the rows CreateServer added;
        // the line after shows the map and player limit that the press selected.
        launch.mapContent.transform.GetChild(0).GetComponent<MapButton>().mapButton.Press();
        Say("pick map", "map " + launch.createCurrentMap + ", max players " + launch.maxPlayersText.text);

        launch.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        var room = PhotonNetwork.CurrentRoom;
        // The room's custom properties are read by their "map" and "lobby" keys, and the counter
        // text and panel index come from the menu that is still loaded.
        Say("room", room.Name + " (" + room.PlayerCount + "/" + room.MaxPlayers + "), map " + room.CustomProperties["map"] + ", lobby " + room.CustomProperties["lobby"] + ", " + launch.lobbyPlayersCounterText.text + ", " + Panel(launch.mainPanelManager));

        launch.StartGame();
        Say("start game", Panel(launch.mainPanelManager) + ", " + launch.loadingText.text);
        Engine.Run(1.5f);
        // Only the level scenes that Scenes.BuildLevel makes contain a LevelManager, so finding
        // one here depends on the level having loaded during the 1.5 s run.
        var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        Say("level", "scene " + SceneManager.GetActiveScene().name + ", room lobby " + room.CustomProperties["lobby"] + ", master " + PhotonNetwork.IsMasterClient);

        var player = level.playerController;
        // pointSave indexes spawnPoints, which BuildLevel fills with three points at x = 0, 10 and
        // 20, all at z = 5; the printed distance is how far the player stands from the chosen one.
        Vector3 spawn = level.spawnPoints[level.pointSave].position;
        Say("spawn", "player at " + player.transform.position + ", spawn point " + spawn + ", distance " + Vector3.Distance(player.transform.position, spawn).ToString("0.00"));

        // Forward input with Left Shift held for three seconds of engine time; the next line reads
        // what that did to position, health and energy.
        Input.SetAxis("Vertical", 1f);
        Input.SetKey(KeyCode.LeftShift, true);
        Engine.Run(3f);
        Say("run 3 s", "player at " + player.transform.position + ", health " + player.health + ", energy " + player.energy.ToString("0.0"));

        // Both inputs are released before the two-second rest, so that run has no forward input
        // and no Shift.
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetAxis("Vertical", 0f);
        Engine.Run(2f);
        // Status.energySlider is the HUD slider that BuildLevel gives Status; its value is printed
        // beside player.energy so the two can be compared.
        Say("rest 2 s", "health " + player.health + ", energy " + player.energy.ToString("0.0") + ", HUD energy " + UnityEngine.Object.FindObjectOfType<Status>().energySlider.value.ToString("0.00"));
    }
}
