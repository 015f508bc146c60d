/*
 * Runs one multiplayer level scene on top of Photon. If the scene starts without a connection, it
 * switches to debug mode and connects on its own. It then joins a random matching room, or creates
 * one if that fails. Once in a room, LoadingSave reads the checkpoint index and either replays the
 * shared save through SaveManager or plays the opening cutscene before the local player is
 * spawned. Photon events bring in damage and on-screen messages. The master client gets a restart
 * button that makes every client fade out and reload scene 1, and leaving or disconnecting returns
 * to scene 0.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Michsky.UI.Zone;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Audio;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LevelManager : MonoBehaviourPunCallbacks, IOnEventCallback {
    [Header("Player Spawn")]
    public List<Transform> spawnPoints = new List<Transform>();
    /// <summary>
    /// Checkpoint index, used both as the spawnPoints index and as the room's "pointSave" property.
    /// Outside debug mode it must be below spawnPoints.Count.
    /// </summary>
    public int pointSave;

    public SaveManager saveManager;
    public PlayableDirector firstCutscene;

    [Header("Info")]
    public int players = 0;
    public bool isMaster;
    public bool isDead = false;
    public bool isConnected;

    [Header("Debug")]
    public bool debug = false;
    public bool spawnSceneView;

    [Header("Player")]
    public GameObject playerPrefab;
    public GameObject playerInstance;
    public PlayerController playerController;
    public bool useGroundCheck;

    [Header("UI")]
    public bool menuActive = false;
    public GameObject restartButton;
    public Transform messageLog;
    public PlayableDirector inBlack;
    public Animator buttonEatAnimator;
    public GameObject messagePrefab;
    public BlurManager bManagerModal;
    public GameObject menu;
    public MainPanelManager mainPanelManager;
    public SettingsManager settingsManager;

    [Header("Others Settings")]
    public AudioMixerSnapshot air;
    public AudioMixerSnapshot pause;

    private float time, timeLoaded;
   
    void Start() {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // If the scene was entered from inside a room, the level loads at once. Otherwise
        // DebugConnect starts a connection, and OnJoinedRoom later calls LoadingSave.
        CheckConnect();
    }

    void CheckConnect() {
        isConnected = PhotonNetwork.IsConnected;

        if (isConnected == false) {
            print("DebugConnect");
            DebugConnect();
        }
        if (PhotonNetwork.InRoom) {
            LoadingSave();
        }
    }

    void LoadingSave() {
        // In debug mode the inspector value is kept; CreateDebugRoom puts that same value into the
        // room. The unboxing cast needs the property to be stored as an int.
        if (!debug)
            pointSave = (int)PhotonNetwork.CurrentRoom.CustomProperties["pointSave"];

        print("PointSave " + pointSave);

        // A value above zero means a checkpoint was reached: the save file goes to all clients and
        // the spawn waits 0.5 s. At zero, only the no-cutscene branch spawns here; when
        // SpawnPlayer does run, it stops firstCutscene itself.
        if (pointSave > 0) {
            saveManager.SendSaveFile();
            // Invoke looks the method up by its string name, so renaming SpawnPlayer breaks this
            // call without a compile error.
            Invoke("SpawnPlayer", 0.5f);
        }
        else {
            if (firstCutscene != null) {
                firstCutscene.Play();
                 air.TransitionTo(1f);
            }
            else
                SpawnPlayer();
        }
    }

    public void SpawnPlayer() {
        pause.TransitionTo(0.1f);
        isMaster = PhotonNetwork.IsMasterClient;

        if (isMaster) {
            restartButton.SetActive(true);
        }

        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;


        // In debug mode the player spawns at the world origin with no rotation.
        if (!debug) {
            position = RandomPosition(spawnPoints[pointSave].transform);
            rotation = spawnPoints[pointSave].transform.rotation;
        }

        if(firstCutscene != null)
        firstCutscene.Stop();

        // PhotonNetwork.Instantiate finds the prefab by name, so it must be loadable from a
        // Resources folder. The object is created on every client in the room.
        playerInstance = PhotonNetwork.Instantiate(playerPrefab.name, position, rotation, 0);
        playerController = playerInstance.GetComponent<PlayerController>();
        // Gives the controller a back-reference to this manager.
        playerController.levelManager = this;

        settingsManager.enabled = true;
        menu.SetActive(true);
    }

    public override void OnMasterClientSwitched(Player newMasterClient) {
        // Only the client that became master enables its own restart button.
        if (PhotonNetwork.IsMasterClient) {
            restartButton.SetActive(true);
        }
    }


    public override void OnLeftRoom() {
        SceneManager.LoadScene(0);
    }

    public override void OnDisconnected(DisconnectCause cause) {
        SceneManager.LoadScene(0);
    }

    public override void OnEnable() {
        // Registering the callback target lets OnEvent receive RaiseEvent traffic. OnDisable
        // removes it so events stop reaching a disabled object.
        PhotonNetwork.AddCallbackTarget(this);
        base.OnEnable();
    }

    public override void OnDisable() {
        PhotonNetwork.RemoveCallbackTarget(this);
        base.OnDisable();
    }

    public void OnEvent(EventData photonEvent) {
        byte eventCode = photonEvent.Code;

        // Event 1 carries damage as a boxed int in slot 0, which is unboxed and then widened to
        // float. Event 2 carries text, for example "Saving..." from SaveManager.Save.
        if (eventCode == 1) {
            var data = (object[])photonEvent.CustomData;
            float damage = (int)data[0];

            playerController.UpdateHelth(damage);
        }
        if (eventCode == 2) {
            var data = (object[])photonEvent.CustomData;
            string text = (string)data[0];
            // Unity's SendMessage routes the text to the Message(string) method on this
            // GameObject's components.
            SendMessage("Message", text);
        }
    }

    public void MenuActive() {
        menuActive = !menuActive;

        if (menuActive) {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            mainPanelManager.PanelAnim(1);
            bManagerModal.BlurInAnim();
        }
        else {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            mainPanelManager.PanelAnim(0);
            bManagerModal.BlurOutAnim();
        }
    }

    /// <summary>
    /// x and z are each drawn uniformly within ±0.5 of the spawn point, so a point at (10, 2, 4)
    /// gives x in [9.5, 10.5] and z in [3.5, 4.5]. With the ground check on, a ray cast downward
    /// from 1 unit above that point, up to 1000 units, snaps y to the hit. With no hit, the spawn's
    /// y is kept.
    /// </summary>
    Vector3 RandomPosition(Transform spawn) {
            float x = Random.Range(spawn.transform.position.x - 0.5f, spawn.transform.position.x + 0.5f);
            float z = Random.Range(spawn.transform.position.z - 0.5f, spawn.transform.position.z + 0.5f);

            Vector3 position = new Vector3(x, spawn.transform.position.y, z);

            if (useGroundCheck) {
                Ray ray = new Ray();
                ray.origin = position;
                ray.origin = new Vector3(ray.origin.x, ray.origin.y + 1, ray.origin.z);

                ray.direction = Vector3.down;
                RaycastHit hitInfo;

                if (Physics.Raycast(ray, out hitInfo, 1000)) {
                    position.y = hitInfo.point.y;
                }
            }
            return position;
    }

    public void Message(string text) {
        GameObject go = Instantiate(messagePrefab);
        go.GetComponent<Message>().Initialize(text);
        // Passing false for worldPositionStays lets the entry take the message log's layout
        // instead of keeping its world position.
        go.transform.SetParent(messageLog, false);
    }

    public void OnClickRestart() {
        // RpcTarget.All includes the sender, so the master also runs Restart.
        photonView.RPC("Restart", RpcTarget.All);
    }

    [PunRPC]
    public void Restart() {
        inBlack.Play();
        pause.TransitionTo(0.1f);
        // The 1.5 s delay lets the inBlack fade play before the level reloads.
        Invoke("LoadLevel", 1.5f);
    }

    public void LoadLevel() {
        PhotonNetwork.LoadLevel(1);
    }

    public void LeaveRoom() {
        print("LeaveRoom");
        pause.TransitionTo(0.1f);
        PhotonNetwork.LeaveRoom();
    }

    void DebugConnect() {
        debug = true;

        // Random.Range with ints excludes the upper bound, so the suffix runs from 1000 to 9999.
        string name = "DebugPlayer " + Random.Range(1000, 10000);
        PhotonNetwork.LocalPlayer.NickName = name;

        PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = "0.1";
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnected() {
        int playerID = Random.Range(1000, 10000);
        // Every connection starts with "dead" set to false and a random four-digit id in the
        // player's custom properties.
        Hashtable setPlayerID = new Hashtable() { { "dead", false }, { "playerId", playerID } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(setPlayerID);
    }

    public override void OnConnectedToMaster() {
        if (!PhotonNetwork.InLobby) {
            PhotonNetwork.JoinLobby();

            // JoinRandom runs 0.1 s after the lobby join is requested.
            Invoke("JoinRandom", 0.1f);
        }
    }

    public void JoinRandom() {
        Hashtable roomOptions = new Hashtable() { { "lobby", true }, { "map", 1 }, { "password", "" } };

        // Only rooms whose lobby-visible properties equal these three values and whose MaxPlayers
        // is 8 match.
        PhotonNetwork.JoinRandomRoom(roomOptions, 8);
    }

    void CreateDebugRoom() {
        string[] roomPropsInLobbys = { "lobby", "map", "password" };
        RoomOptions options = new RoomOptions();
        // With cache cleanup off, a leaving player's buffered RPCs and networked objects stay in
        // the room, for example the buffered Load from SaveManager.
        options.CleanupCacheOnLeave = false;

        options.MaxPlayers = 8;

        Hashtable roomProperties = new Hashtable() { { "lobby", true }, { "map", 1 }, { "password", "" }, { "pointSave", pointSave} };
        options.CustomRoomProperties = roomProperties;
        // These keys are exposed to the lobby so JoinRandom's property filter can match this room.
        options.CustomRoomPropertiesForLobby = roomPropsInLobbys;

        PhotonNetwork.CreateRoom("DebugMap " + Random.Range(1000, 10000), options);
    }


    public override void OnJoinRoomFailed(short returnCode, string message) {
        // Both a failed named join and a failed random join fall back to creating a new debug
        // room.
        CreateDebugRoom();
    }

    public override void OnJoinRandomFailed(short returnCode, string message) {
        CreateDebugRoom();
    }

    public override void OnJoinedRoom() {
        LoadingSave();
    }
}
