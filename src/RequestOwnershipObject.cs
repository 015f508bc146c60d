/*
 * When a collider whose root is tagged Player and owned by this client touches the object, by
 * collision or trigger, ownership is requested for this view and each target view not yet owned.
 * Photon then takes their state from this client.
 */
using UnityEngine;
using Photon.Pun;

public class RequestOwnershipObject : MonoBehaviour
{
    private PhotonView photonView;

    public PhotonView[] photonViewTargets;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    void OnCollisionEnter(Collision collision)
    {
        SetOwner(collision.collider);
    }

    void OnTriggerEnter(Collider other)
    {
        SetOwner(other);
    }

    public void SetOwner(Collider col)
    {
        if (col.transform.root.tag == "Player") {
            // The requests are skipped when the toucher is remote or this view is already local.
            if (col.transform.root.GetComponent<PhotonView>().IsMine && !photonView.IsMine) {
                photonView.RequestOwnership();
                foreach (var target in photonViewTargets) {
                    if (!target.IsMine) {
                        target.RequestOwnership();
                    }
                }
            }
        }
    }
}
