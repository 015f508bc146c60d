/*
 * A room list entry. Initialize fills the name, map, player count, status and password labels, and
 * disables joining when the room is full or in game. A click sends password-protected rooms
 * through LaunchManager.ServerJoinPassword. Other rooms are joined by name after leaving the
 * lobby, and the loading panel is shown. Both paths record the room's map in LaunchManager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class ServerButton : MonoBehaviour
{
    public TextMeshProUGUI serverNameText;
    public TextMeshProUGUI mapText;
    public TextMeshProUGUI playersText;
    public TextMeshProUGUI statusText;
    public bool status;
    public TextMeshProUGUI passwordText;
    public bool password;
    public Button joinRoomButton;

    public LaunchManager launchManager;
    public int maxLengthName = 10;

    public string currentPassword;
    public string roomName;

    public void Start()
    {
        joinRoomButton.onClick.AddListener(() => {
            // Branches on the label text that Initialize sets together with the password field,
            // not on the field itself.
            if (passwordText.text == "YES") 
            {
                launchManager.ServerJoinPassword(roomName, currentPassword);
                launchManager.createCurrentMap = mapText.text;
            } else
            {
                if(PhotonNetwork.InLobby)
                    PhotonNetwork.LeaveLobby();

                PhotonNetwork.JoinRoom(roomName);
                launchManager.createCurrentMap = mapText.text;
                // Panel 8 is shown together with the "Server connection" loading text.
                launchManager.mainPanelManager.PanelAnim(8);
                launchManager.loadingText.text = "Server connection";
            }
        });
    }

    public void Initialize(LaunchManager launchManager, string name, byte currentPlayers, int maxPlayers, string map, bool _status, string _password)
    {
        this.launchManager = launchManager;
        roomName = name;
        mapText.text = map;
        serverNameText.text = name;

        // With maxLengthName 10, "AlphaServerOne" is shown as "AlphaServe". The full name stays in
        // roomName for joining.
        if (name.Length > maxLengthName)
            serverNameText.text = name.Substring(0, maxLengthName);

        // Renders as, for example, "3 / 8".
        playersText.text = currentPlayers + " / " + maxPlayers;

        status = _status;

        if (status)
        {
            statusText.text = "IN LOBBY";
        } else
        {
            statusText.text = "IN GAME";
        }

        currentPassword = _password;

        // A null or empty password counts as an open room.
        if (currentPassword != null && currentPassword.Length > 0)
        {
            passwordText.text = "YES";
            password = true;
        } else
        {
            passwordText.text = "NO";
            password = false;
        }

        // A room at 8 / 8, or one reported in game, gets a disabled join button. Nothing in this
        // class re-enables it.
        if (currentPlayers >= maxPlayers || !status)
        {
            joinRoomButton.interactable = false;
        }
    }
}
