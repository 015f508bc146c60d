/*
 * inWater is set when a trigger contact with a layer-4 object (Unity's built-in Water layer)
 * begins and is cleared when one ends.
 */
using UnityEngine;

public class PlayerSnapshots : MonoBehaviour
{
    public bool inWater;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 4)
            inWater = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == 4)
            inWater = false;
    }
}
