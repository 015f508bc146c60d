/*
 * Unlocks an object once its levers add up to a set total. Each Check RPC sums the state of every
 * listed lever, and if the sum equals amount the owner broadcasts Activated. Activated frees the
 * rigidbody and makes the object pickable, after which Check does nothing.
 */
using UnityEngine;
using Photon.Pun;

public class LeverSwitherCounter : MonoBehaviour
{
    public int amount;
    PhotonView photonView;
    Rigidbody r;

    bool activated;
    public LeverSwitcher[] leverSwither; 
    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();
    }

    [PunRPC]
    public void Check (int state)
    {
        if (activated == false)
        {
            float sum = 0;
            foreach (LeverSwitcher lS in leverSwither)
            {
                sum += lS.state;
            }
            if (sum == amount && photonView.IsMine)
            {
                photonView.RPC("Activated", RpcTarget.All);
            }
        }
    }

    [PunRPC]
    public void Activated ()
    {
        activated = true;
        r.isKinematic = false;
        gameObject.AddComponent<HandPhysicsExtenstions.PickableObject>();
    }
}
