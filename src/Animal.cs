/*
 * Tracks an animal's health over the network. Damage arrives as an RPC on each client, which plays
 * feedback and updates health locally, while only the owning client decides on death and resource
 * spawning. The owner then sends Dead to all clients, which detaches and activates the ragdoll on
 * each of them and removes the networked object. The navigation agent runs only on the owning
 * client.
 */
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;
using Photon.Realtime;

public class Animal : MonoBehaviourPunCallbacks
{
    public float health = 100f;
    public bool dead;

    public Food food;
    public RagdollActivate ragdoll;
    public Animator animator;

    public AudioClip[] damageClips;
    public AudioSource audioSource;

    public NavMeshAgent navMeshAgent;

    private PhotonView photonView;

    private void Start()
    {
        // Set photonView
        photonView = GetComponent<PhotonView>();

        // Nav Mesh
        if (navMeshAgent != null)
        {
            // Only the owner keeps the agent enabled, so only one client moves the animal.
            if (photonView.IsMine)
            {
                navMeshAgent.enabled = true;
            }
            else
            {
                navMeshAgent.enabled = false;
            }
        }
    }

    // Attached to master client switch
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        // Nav Mesh
        if (navMeshAgent != null)
        {
            // Repeats the check from Start because which client owns this view can change when the
            // master client changes.
            if (photonView.IsMine)
            {
                navMeshAgent.enabled = true;
            }
            else
            {
                navMeshAgent.enabled = false;
            }
        }
    }

    public override void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
        base.OnEnable();
    }

    public override void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
        base.OnDisable();
    }

    [PunRPC]
    public void Damage(float damage)
    {
        // Hit feedback plays only while the animal is alive, but health still changes after death.
        if (!dead)
        {
            // Trigger damage animation
            if (animator != null)
            {
                animator.SetTrigger("Damage");
            }

            // Sound
            if (damageClips.Length > 0)
            {
                audioSource.clip = damageClips[Random.Range(0, damageClips.Length)];
                audioSource.Play();
            }
        }

        // Register health
        health += damage;

        // Death condition
        if (photonView.IsMine)
        {
            // Health changes by adding damage, so a hit passes a negative value. Starting from
            // 100, four calls with -30 give 70, 40, 10 and -20, and the fourth call sends Dead to
            // all clients.
            if (!dead && health <= 0)
            {
                photonView.RPC("Dead", RpcTarget.All);
            }

            // Once the animal is dead and health reaches -100 or below, the damaged flag makes the
            // resource spawn run a single time. The flag is set only on the owner.
            if (dead && health <= -100 && !damaged)
            {
                damaged = true;

                if (food != null)
                {
                    food.SpawnResources();
                }
            }
        }

        Debug.Log(name + ": Health " + health + " (damage: " + damage + ")");
    }

    bool damaged = false;

    [PunRPC]
    public void Dead()
    {
        dead = true;

        // Activate ragdoll
        if (ragdoll != null)
        {
            // Unparenting keeps the ragdoll in the scene when the owner destroys this object
            // below.
            ragdoll.transform.SetParent(null);
            ragdoll.Activate();

            // Network
            if (photonView.IsMine)
            {
                // Runs only when a ragdoll exists. It removes the networked object on every
                // client.
                PhotonNetwork.Destroy(this.gameObject);   
            }
        }
    }
}
