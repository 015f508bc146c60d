/*
 * A lobby entry that shows a player's name and avatar and records the player id it was created
 * for. A null avatar leaves the prefab's sprite in place.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyPlayer : MonoBehaviour
{
    public Image avatarImage;
    public TextMeshProUGUI playerNameText;

    public int ownerId;

    public void Initialize(int playerId, string playerName, Sprite avatar)
    {
        ownerId = playerId;
        playerNameText.text = playerName;

        if(avatar != null)
        avatarImage.sprite = avatar;
    }
}
