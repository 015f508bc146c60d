/*
 * A networked creature moves with a NavMeshAgent on its owning client and switches between four
 * target modes: none, a world object, a player, and a final destroy or home point. Every target
 * change goes out through the Target RPC to all clients, so each copy holds the same target, loop
 * sound and sit state. Only the owner runs Update's movement, vision, eating and timing logic. An
 * event with code 3 from a nearby object, a sphere-cast sighting, a trigger contact or the idle
 * timer starts those RPCs, and ApplyDamage either hurts the player or ends the chase.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine;
using UnityEngine.AI;

public class AnimalController : MonoBehaviourPunCallbacks, IOnEventCallback
{
    /// <summary>
    /// Set only inside the Target RPC, so all clients agree on the current mode.
    /// </summary>
    public TypeTarget typeTarget;
    public Transform target;
    /// <summary>
    /// When assigned, the creature sits at this object instead of being destroyed when it reaches
    /// its final point.
    /// </summary>
    public PhotonView viewTargetHome;
    public enum TypeTarget {None, ObjectWorld, Player, Destroy}
    public Animator animator;
    public Transform aim;
    /// <summary>
    /// An object that raises event code 3 within this radius of the creature becomes its next
    /// target.
    /// </summary>
    public float maxDist = 5f;
    /// <summary>
    /// An ObjectWorld or Destroy target counts as reached when it is closer than this to aim.
    /// </summary>
    public float distanceToObject = 1f;
    /// <summary>
    /// A chased player farther than this from aim is given up, and Vision casts this distance minus
    /// 5 units.
    /// </summary>
    public float distanceToPlayer = 20f;
    /// <summary>
    /// Seconds with no target and not eating before the creature heads for the home or destroy
    /// point.
    /// </summary>
    public float searchTime = 5f;
    public AudioClip[] attackClips;
    public AudioClip[] screamClips;
    
    public AudioClip restСlip;
    public AudioClip targetObjectСlip;
    public AudioClip targetPlayerСlip;
    
    public AudioSource audioSource;
    public AudioSource audioSourceLoop;

    [Header("Food")] 
    public bool eats;
    
    /// <summary>
    /// Owner only; eating happens while this object is within 1 unit of aim.
    /// </summary>
    private GameObject food;

    [Header("Damage")]
    public float force = 1f;
    public float damage = -10f;
    /// <summary>
    /// Counts down while eating; once it drops below zero the food is destroyed on all clients.
    /// </summary>
    public float eatsTime = 5f;

    [Header("Vision")]
    public LayerMask layers;
    
    private PhotonView photonView;
    private PlayerController playerController;
    private NavMeshAgent agent;
    private ThirdPersonCharacter character;
    /// <summary>
    /// Accumulates in None mode and is reset to zero while any other mode is active.
    /// </summary>
    private float time;
    private int idTarget;
    private int idTargetDestroy;
    /// <summary>
    /// Stays 0 when viewTargetHome is unassigned.
    /// </summary>
    private int idTargetHome;

    private void Start()
    {
        if (viewTargetHome != null)
        {
            idTargetHome = viewTargetHome.ViewID;
        }

        animator = GetComponent<Animator>();
        photonView = GetComponent<PhotonView>();
        agent = GetComponentInChildren<NavMeshAgent>();
        character = GetComponent<ThirdPersonCharacter>();
        // Rotation is left to ThirdPersonCharacter, which turns toward the desired velocity passed
        // in Update, while the agent still moves the transform.
        agent.updateRotation = false;
        agent.updatePosition = true;
    }

    //=============================
    // Network

    [PunRPC]
    public void StartSetting(int idTragetCurrent, int _idTargetDestroy)
    {
        idTargetDestroy = _idTargetDestroy;
        Target(idTragetCurrent, (int) TypeTarget.ObjectWorld);
    }
    
    public override void OnEnable()
    {
        // Without this registration OnEvent is never called; OnDisable removes it so a disabled
        // creature stops reacting.
        PhotonNetwork.AddCallbackTarget(this);
        base.OnEnable();
    }

    public override void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
        base.OnDisable();
    }

    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent.Code == 3)
        {
            object[] data  = photonEvent.CustomData as object[];

            // Events whose payload is not an object array starting with an int view ID are
            // ignored.
            if (data == null || data.Length == 0 || !(data[0] is int))
            {
                return;
            }

            int viewId = (int) data[0];
            PhotonView view = PhotonView.Find(viewId);

            if (view == null)
            {
                return;
            }

            Transform tr = view.gameObject.transform;
            
            // Example: with maxDist 5, an object 4 units away draws the creature and one 6 units
            // away does not. This check runs on every client that receives the event, not only on
            // the owner.
            if (Vector3.Distance(tr.position, transform.position) < maxDist)
            {       
                photonView.RPC("Target", RpcTarget.All, viewId, (int) TypeTarget.ObjectWorld);
                Debug.Log(name + " received Signal from " + tr.name);
            }         
        }
    }

    //============================
    // Target
    private void Update()
    {
        // Other clients only run the RPC bodies.
        if (photonView.IsMine && agent.enabled)
        {
            if (food != null)
            {
                // Recomputed every frame, so once the food moves more than 1 unit from aim, eating
                // stops.
                if (Vector3.Distance(aim.position, food.transform.position) < 1f)
                {
                    eats = true;
                }
                else
                {
                    eats = false;
                }
            }
            else
            {
                eats = false;
            }

            if (eats)
            {
                eatsTime -= Time.deltaTime;

                if (eatsTime < 0 && photonView.IsMine)
                {   
                    PhotonView pv = food.GetComponentInParent<PhotonView>();
                    // Cleared before the RPC so eats becomes false on the next frame.
                    food = null;
                    pv.RPC("DestroyObject", RpcTarget.All);
                }
            }
            
            animator.SetBool("Eats", eats);
            
            // A player chase is never interrupted by spotting another player. It ends only by
            // distance, a failed bite or the player leaving.
            if (typeTarget != TypeTarget.Player)
            {
                Vision();
            }
            
            if (target != null)
            {
                // Set every frame so a moving target such as a player is followed.
                agent.SetDestination(target.position);
            }

            // While the path is still pending, remainingDistance is not reliable, so the character
            // stands still until the path is ready.
            if (agent.remainingDistance > agent.stoppingDistance && !agent.pathPending )
            {
                character.Move(agent.desiredVelocity, false, false);
            }
            else
            {
                character.Move(Vector3.zero, false, false);
            }

            if (target != null)
            {
                float dist = Vector3.Distance(aim.position, target.position);
                
                // The !eats check keeps an ObjectWorld target while the creature eats near it. On
                // arrival without eating, the target is cleared on all clients, and each client
                // then plays the scream.
                if (typeTarget == TypeTarget.ObjectWorld && dist < distanceToObject && !eats)
                {
                    photonView.RPC("Target", RpcTarget.All, 0, (int) TypeTarget.None);
                    
                    Debug.Log("Arrived to ObjectWorld");
                }

                // Example: with distanceToPlayer 20, a player 21 units from aim ends the chase.
                if (typeTarget == TypeTarget.Player && dist > distanceToPlayer)
                {
                    Debug.Log("Do not see Player dist: " + dist + " / Target: " + target);
                    photonView.RPC("Target", RpcTarget.All, 0, (int) TypeTarget.None);
                }

                if (typeTarget == TypeTarget.Destroy && dist < distanceToObject)
                {
                    // Sit is set again every frame while close, and the next Target call clears
                    // it.
                    if (viewTargetHome != null)
                    {
                           animator.SetBool("Sit", true); 
                    }
                    else
                    {
                        PhotonNetwork.Destroy(gameObject);   
                    }
                }
            }
            else if (typeTarget == TypeTarget.Player)
            {
                // The chased player has left the room.
                photonView.RPC("Target", RpcTarget.All, 0, (int) TypeTarget.None);
            }

            if (typeTarget == TypeTarget.None)
            {
                if (!eats)
                {
                    time += Time.deltaTime;

                    // Example: with searchTime 5, after just over 5 seconds in None without
                    // eating, the creature heads home if it has one, otherwise to the destroy
                    // point.
                    if (time > searchTime)
                    {
                        int id = idTargetDestroy;
                        if (viewTargetHome != null)
                        {
                            id = idTargetHome;
                        }

                        // Once the mode is Destroy it is no longer None, so time resets and this
                        // RPC goes out once per idle period.
                        photonView.RPC("Target", RpcTarget.All, id, (int) TypeTarget.Destroy);    
                    }                
                }                
            }
            else
            {
                time = 0f;
            }
        }
    }
    
    [PunRPC]
    public void Target(int viewId, int type)
    {
        // Any new target, including clearing the target, stands the creature up.
        animator.SetBool("Sit", false);
        idTarget = viewId;

        if (idTarget != 0)
        {
            PhotonView view = PhotonView.Find(idTarget);
            if (view == null)
            {
                // If the view is missing on this client, the old mode and sound stay, although
                // idTarget and Sit have already changed.
                return;
            }

            target = view.transform;
        }
        else
        {
            target = null;
            // Every client receives this, so each plays the scream once itself.
            Scream();
        }

        typeTarget = (TypeTarget)type;
        ChangeSound(typeTarget);
    }

    private void ChangeSound(TypeTarget typeTarget)
    {
        // Stop then Play restarts the loop on every mode change; for None the clip is left as it
        // was, so the last assigned clip starts again.
        audioSourceLoop.Stop();
        switch (typeTarget)
        {
            case TypeTarget.None:
                break;
            case TypeTarget.ObjectWorld:
                audioSourceLoop.clip = targetObjectСlip;
                break;
            case TypeTarget.Player:
                audioSourceLoop.clip = targetPlayerСlip;
                break;
            case TypeTarget.Destroy:
                audioSourceLoop.clip = restСlip;
                break;
        }       
        audioSourceLoop.Play();
    }

    [PunRPC]
    public void Attack(bool attack)
    {
        animator.SetBool("Attack", attack);
        
        if (agent.enabled)
        {
            // Freezes the agent for the bite and releases it when the attack ends; a disabled
            // agent is left alone.
            agent.isStopped = attack;
        }
    }
    
    [PunRPC]
    public void Scream()
    {
        animator.SetTrigger("Scream");
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine)
        {
            if (other.gameObject.tag == "Player")
            {
                // Remembered so ApplyDamage can check the same player.
                playerController = other.gameObject.GetComponent<PlayerController>();
                
                photonView.RPC("Attack", RpcTarget.All, true);
            }
        
            if (other.gameObject.tag == "Food")
            {
                food = other.gameObject;
            }
        }
    }

    public void ApplyDamage()
    {
        Debug.Log("PlayAttack");
        // Random.Range with int bounds excludes the upper bound, so the index is valid, but the
        // array must hold at least one clip.
        audioSource.clip = attackClips[UnityEngine.Random.Range(0, attackClips.Length)];
        audioSource.Play();

        if (photonView.IsMine && playerController)
        {
            float dist = Vector3.Distance(aim.position, playerController.transform.position);
            
            Debug.Log("ApplyDamage Distance " + dist);
            // Example: a living player 0.5 units from aim is hit; at 0.8 units, or when the player
            // is dead, the attack stops and the target is cleared.
            if (dist < 0.7f && !playerController.dead)
            {
                Vector3 dir = transform.TransformDirection(Vector3.forward);
                playerController.photonView.RPC("DamageCollision", RpcTarget.All, dir, transform.position, 
                                     0, force, damage);
                Debug.Log("ApplyDamage");
            }
            else
            {
                playerController = null;
                photonView.RPC("Attack", RpcTarget.All, false);
                photonView.RPC("Target", RpcTarget.All, 0, (int) TypeTarget.None);
                Debug.Log("Player not available!");
            }  
        }   
    }
    
    private void Vision()
    {
        RaycastHit hit;

        // A sphere of radius 3 is cast forward from aim up to distanceToPlayer minus 5, which is
        // 15 with the defaults, against the chosen layers only.
        if(Physics.SphereCast(aim.position, 3f, aim.forward, out hit, distanceToPlayer-5, layers))
        {
            // The root is checked so that a hit on any child collider of a player counts.
            GameObject body = hit.transform.root.gameObject;
        
            if (body.tag == "Player" || body.layer == 9)
            {
                // The root must carry a PhotonView, whose ID lets every client find the same
                // player.
                photonView.RPC("Target", RpcTarget.All, body.GetComponent<PhotonView>().ViewID, (int) TypeTarget.Player);
                Debug.Log("Vision Player dist: " + hit.distance);
            } 
        }
    }
    
    public void PlaySoundScream()
    {
        audioSource.clip = screamClips[UnityEngine.Random.Range(0, screamClips.Length)];
        audioSource.Play();
    }
}
