/*
 * A message log entry that shows one text. Its Destroy method removes the whole GameObject.
 */
using UnityEngine;
using TMPro;

public class Message : MonoBehaviour
{
    public TextMeshProUGUI textMesh;

    public void Initialize (string text) {
        textMesh.text = text;
    }

    public void Destroy() {
        Destroy(gameObject);
    }
}
