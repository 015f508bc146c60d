/*
 * Makes both gate doors pickable once an object tagged TriggerA enters. The owning client
 * broadcasts Activated so every client adds a PickableObject to each door, and activated keeps the
 * owner from sending it twice.
 */
using HandPhysicsExtenstions;
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class WoodenGate : MonoBehaviour
{
    PhotonView photonView;
    bool activated;

    public GameObject doorL, doorR;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!activated && other.tag == "TriggerA" && photonView.IsMine)
        {
            photonView.RPC("Activated", RpcTarget.All);
            activated = true;
            Debug.Log("Trigger Exit " + other.tag);
        }
    }

    [PunRPC]
    public void Activated()
    {
        activated = true;
        doorL.AddComponent<PickableObject>();
        doorR.AddComponent<PickableObject>();
    }
}
