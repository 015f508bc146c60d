/*
 * The first call of this networked Key RPC frees the door's rigidbody to physics; keyActivated
 * makes every later call do nothing.
 */
using UnityEngine;
using Photon.Pun;

public class Door :  MonoBehaviour
{
    public bool keyActivated = false;
    public Rigidbody doorRigidbody;

    [PunRPC]
    public void Key(int stateCurrent)
    {
        if (!keyActivated) {
            Debug.Log("Key " + stateCurrent);
            doorRigidbody.isKinematic = false;
            keyActivated = true;
        }
    }
}
