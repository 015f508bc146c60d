/*
 * Activates the first N entries of players, where N is the room's player count. Outside a room
 * count stays 0 and none are activated. With 3 players and 4 entries, the first three become
 * active.
 */
using UnityEngine;
using Photon.Pun;

public class MontagePlayers : MonoBehaviour
{
    public GameObject[] players;

    private int count;
    // Start is called before the first frame update
    void Start()
    {
        if (PhotonNetwork.InRoom) {
            count = PhotonNetwork.CurrentRoom.PlayerCount;
        }

        int i = 0;

        foreach (var player in players) {
            i++;
            if (i <= count) {
                player.SetActive(true);
            }
        }
    }
}
