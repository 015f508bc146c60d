/*
 * RPC target that shows or hides objectActivate according to the received state.
 */
using Photon.Pun;
using UnityEngine;

public class AttachObjectActivate : MonoBehaviour
{
    public GameObject objectActivate;

    [PunRPC]
    public void ObjectActivatation(bool state)
    {
        objectActivate.SetActive(state);
    }
}
