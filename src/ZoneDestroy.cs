/*
 * Removes objects that enter this zone, except those on layer 4. Objects with no PhotonView, or
 * with instantiation id 0, are destroyed locally. Other networked objects are removed only by
 * their owner through PhotonNetwork.Destroy.
 */
using Photon.Pun;
using UnityEngine;

public class ZoneDestroy : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 4)
        {
            return;
        }

        Debug.Log("ZoneDestroy: " + other.name);
        var photonView = other.GetComponentInParent<PhotonView>();

        if (photonView == null || photonView.InstantiationId == 0)
        {
            Debug.Log("Destroy Offline");
            Destroy(other.gameObject);

            return;
        }

        if (photonView.IsMine)
        {
            Debug.Log("Destroy Online");
            PhotonNetwork.Destroy(photonView);
        }
    }
}
