/*
 * Gives an installed object health. When health reaches zero, it spawns nameCreateObject in its
 * place and destroys itself on all clients. SetParent is the RPC that BuildingResource uses to
 * place a new object under a view. On each trigger contact with a Damage-tagged collider, the
 * owner takes 10 damage and spawns nameSound.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Experimental.GlobalIllumination;

public class BuildingResourceInstalled : MonoBehaviour
{
    public bool canDamageAny = true;
    public string nameCreateObject;
    public string nameSound;
    public float health = 100;

    public PhotonView photonView;

    bool damaged;

    public void Damage(float damage)
    {
        // With canDamageAny off, damage from a client that does not own the object is quartered,
        // so −10 becomes −2.5.
        if (!canDamageAny && !photonView.IsMine)
        {
            damage *= 0.25f;
        }
        health += damage;
        if (health <= 0)
        {
            if (!damaged)
            {
                damaged = true;
                Damaged();
            }
        }
    }

    public void Damaged()
    {
        PhotonNetwork.Instantiate(nameCreateObject, transform.position, transform.rotation);
        photonView.RPC("DestroyObject", RpcTarget.All);
    }

    [PunRPC]
    public void SetParent(int viewId)
    {
        Transform target = PhotonView.Find(viewId).transform;
        Debug.Log(viewId + " " + target.name);
        transform.SetParent(target);
    }

    void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine)
        {
            if (other.gameObject.tag == "Damage")
            {
                Damage(-10);
                PhotonNetwork.Instantiate(nameSound, transform.position, Quaternion.identity);
            }
        }
    }
}
