/*
 * Removes an object when the DestroyObject RPC arrives. It first records the object with
 * saveManager if save is set, then either deactivates it or destroys it.
 */
using Photon.Pun;
using UnityEngine;

public class Destroy : MonoBehaviour
{
    public bool save;

    public bool disable;

    public SaveManager saveManager;

    PhotonView photonView;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    [PunRPC]
    public void DestroyObject()
    {
        if (save == true)
        {
            saveManager.SaveDestroy(transform);
        }
        if (disable)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Scene objects (InstantiationId 0) are destroyed locally on each client;
            // network-spawned objects are destroyed only by their owner through PhotonNetwork.
            if (photonView.InstantiationId == 0)
            {
                Object.Destroy(gameObject);
            }
            else
            {
                if (photonView.IsMine)
                {
                    PhotonNetwork.Destroy(photonView);
                }
            }
        }
    }
}
