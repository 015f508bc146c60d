/*
 * Networked health that reports its death once. Every client applies the damage, but only the
 * owner tells the target view to run its Damaged RPC.
 */
using UnityEngine;
using Photon.Pun;

public class GetDamage : MonoBehaviour
{
    private bool damaged = false;

    public float health = 100;

    public string eventTarget = "Damaged";

    private PhotonView photonView;

    [Header("Parametrs Target")]
    public PhotonView photonViewTarget;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    [PunRPC]
    public void ApplyDamage(float damage)
    {
        if (!damaged) {

            // Damage is added, so hurting takes a negative value: 100 + (-30) leaves 70.
            health += damage;

            if (health <= 0) {
                // Once health is at or below zero, damaged blocks all further hits.
                damaged = true;

                if (photonView.IsMine) {
                    photonViewTarget.RPC("Damaged", RpcTarget.All);
                }
            }

            Debug.Log(name + ": Health " + health + " (damage: " + damage + ")");
        }
    }
}
