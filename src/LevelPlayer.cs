/*
 * Fills one player row in a level list with the player's name, colour swatch, attempts text and
 * checkpoint count. UpdatePlayer later refreshes only the two counters.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelPlayer : MonoBehaviour
{
    public Text nameText;
    public Text attemptsText;
    public Text checkpointsText;
    public Image colorImage;
    public Text numberText;

    public void Start() {
        
    }

    public void Initialize(string playerName, Vector3 color, string attemptsLimit, int checkpoints) {
        nameText.text = playerName;
        // The Vector3 components become red, green and blue with alpha 1, so (1, 0, 0) gives
        // opaque red.
        colorImage.color = new Color(color.x, color.y, color.z);
        attemptsText.text = attemptsLimit;
        checkpointsText.text = checkpoints.ToString();
    }

    public void UpdatePlayer(string attemptsLimit, int checkpoints) {
        attemptsText.text = attemptsLimit;
        checkpointsText.text = checkpoints.ToString();
    }
}
