/*
 * A region entry. On click it records its region code in LaunchManager and in PlayerPrefs under
 * "region", then disconnects from Photon.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class RegionButton : MonoBehaviour
{
    public TextMeshProUGUI regionText;
    public TextMeshProUGUI locationText;
    public Button regionButton;
    public string regionCodeString;

    public LaunchManager launchManager;

    public void Start()
    {
        regionButton.onClick.AddListener(() => {
            // The reconnect flag and region are set before Disconnect, so both are already in
            // place when the disconnect callbacks run.
            launchManager.reconnect = true;
            launchManager.currentRegion = regionCodeString;

            PlayerPrefs.SetString("region", regionCodeString);
            // PlayerPrefs.Save writes the choice to disk right away, so it is kept even if the app
            // exits during the reconnect.
            PlayerPrefs.Save();

            PhotonNetwork.Disconnect();
        });
    }

    public void Initialize(LaunchManager launchManager, string region, string location, string regionCode)
    {
        this.launchManager = launchManager;
        regionText.text = region;
        locationText.text = location;
        regionCodeString = regionCode;
    }
}
