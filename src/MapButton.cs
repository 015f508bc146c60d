/*
 * A map selection tile. Initialize fills its labels and preview. A click clears the border on
 * every MapButton in the scene, shows this tile's border and reports its map name to
 * LaunchManager, so one tile at a time is highlighted.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MapButton : MonoBehaviour
{
    public LaunchManager launchManager;
    public TextMeshProUGUI nameMapText;
    public TextMeshProUGUI maxPlayersText;
    public Image previewMapImage;
    public Image borderMapImage;
    public Button mapButton;

    public int index;
    public string currentNameMap;

    public void Start()
    {
        mapButton.onClick.AddListener(() => {
            SetActive();
        });
    }

    public void Initialize(LaunchManager launchManager, string nameMap, string maxPlayers, Sprite mapPreview)
    {
        this.launchManager = launchManager;
        nameMapText.text = nameMap;
        // A maxPlayers of "8" shows as "1 - 8 PLAYERS".
        maxPlayersText.text = "1 - " + maxPlayers + " PLAYERS";
        currentNameMap = nameMap;
        previewMapImage.sprite = mapPreview;
    }

    public void SetInactive()
    {
        borderMapImage.enabled = false;
    }

    public void SetActive()
    {
        // FindObjectsOfType returns only active tiles, including this one, so all borders are
        // cleared before this tile's border is turned back on.
        MapButton[] allMaps = FindObjectsOfType<MapButton>();
        foreach (MapButton currentMap in allMaps)
        {
            currentMap.SetInactive();
        }

        borderMapImage.enabled = true;
        launchManager.CurrentMap(currentNameMap);
    }
}
