/*
 * Both RPCs show the door lever. Activated, on its first call only, also makes the door root
 * grabbable by adding a PickableObject.
 */
using UnityEngine;
using Photon.Pun;

public class GermDoor : MonoBehaviour
{
    private bool activated = false;

    public GameObject doorLever;

    public GameObject doorRoot;

    [PunRPC]
    public void AttachDoorLever(bool state)
    {
        doorLever.SetActive(true);

        print("AttachDoorLever");
    }

    [PunRPC]
    public void Activated(int inf) {
        if (!activated) {
            activated = true;
            doorLever.SetActive(true);
            doorRoot.AddComponent<HandPhysicsExtenstions.PickableObject>();
        }
    }
}
