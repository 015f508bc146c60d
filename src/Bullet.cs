/*
 * Resolves a fired bullet with a single raycast on the owning client in Start. A hit on layer 9
 * sends DamageCollision to the PlayerController's view with the direction, point, bone index,
 * force and damage. A hit on layer 20 does the same for a Zombie, with damage set by whether the
 * head was hit. The master client also raises event 3 carrying photonViewID, delivered only to
 * itself.
 */
using Photon.Pun;
using RootMotion.FinalIK;
using TMPro;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    /// <summary>
    /// Start overwrites this value for a player head hit (−100) and for every zombie hit.
    /// </summary>
    public float damage = -30;
    public float maxDistance = 300;
    public float force = 1;

    public PhotonView photonView;
    public AudioSource audioSource;

    public int photonViewID;

    HitReaction hitReaction;

    PlayerController playerController;

    Vector3 hitPoint, hitNormal;

    void Update()
    {
        // The owner removes the bullet on every client once its sound has stopped, so the sound
        // must still be playing when Update first runs.
        if (photonView.IsMine && !audioSource.isPlaying)
        {
            PhotonNetwork.Destroy(photonView);
        }
    }

    void Start()
    {
        if (photonView.IsMine)
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out hitInfo, maxDistance))
            {
                hitPoint = hitInfo.point;
                hitNormal = hitInfo.normal;
                if (hitInfo.transform.gameObject.layer == 9)
                {
                    playerController = hitInfo.collider.gameObject.GetComponentInParent<PlayerController>();
                    hitReaction = playerController.hitReaction;
                    if (hitReaction != null)
                    {
                        Vector3 hitDirection = transform.TransformDirection(Vector3.forward);
                        Rigidbody rigidbodyComponent = hitInfo.rigidbody;
                        // IndexOf returns −1 when the hit collider's rigidbody is not one of the
                        // bones.
                        int bone = System.Array.IndexOf<Rigidbody>(playerController.bones, rigidbodyComponent);
                        if (hitInfo.collider.gameObject.name == "CC_Base_Head")
                        {
                            // A hit on the CC_Base_Head collider replaces the configured damage
                            // with −100.
                            damage = -100;
                        }
                        playerController.photonView.RPC("DamageCollision", RpcTarget.All, hitDirection, hitPoint, bone, force, damage);
                    }
                }

                if (hitInfo.transform.gameObject.layer == 20)
                {
                    Zombie zombie = hitInfo.collider.gameObject.GetComponentInParent<Zombie>();
                    Debug.Log(zombie.name);
                    hitReaction = zombie.hitReaction;
                    if (hitReaction != null)
                    {
                        Vector3 hitDirection = transform.TransformDirection(Vector3.forward);
                        Rigidbody rigidbodyComponent = hitInfo.rigidbody;
                        int bone = System.Array.IndexOf<Rigidbody>(zombie.bones, rigidbodyComponent);
                        if (hitInfo.collider.gameObject.name == "Head_M")
                        {
                            damage = -100;
                        }
                        else
                        {
                            damage = -5;
                        }
                        // The zombie RPC carries one more trailing argument, 0, than the player
                        // RPC.
                        zombie.photonView.RPC("DamageCollision", RpcTarget.All, hitDirection, hitPoint, bone, force, damage, 0);
                    }
                }
            }
        }

        // This runs on the master client for every bullet, owned or not, as soon as the bullet
        // starts there.
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Send Alarm");
            PhotonNetwork.RaiseEvent(3, new object[] { photonViewID }, new Photon.Realtime.RaiseEventOptions
            {
                Receivers = Photon.Realtime.ReceiverGroup.MasterClient
            }, new ExitGames.Client.Photon.SendOptions
            {
                Reliability = true
            });
        }
    }
}
