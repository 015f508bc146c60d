/*
 * Drives a networked zombie. The owning client wanders to random ground points, spots players by a
 * forward raycast or by touch, chases them, attacks when close and eats dead players. It also
 * halts for obstacles through ZombieBreak and dies when health reaches zero. Decisions, navigation
 * and animator parameters run only where photonView.IsMine; growls, death and damage reactions are
 * shared by RPC. Photon event code 3 carries a view id that draws the zombie to that object when
 * it is within 20 units. The flags toPlayer, attack, eating, dead and zombieBreak.breaking gate
 * each behaviour, and PlayerSearch re-checks the chase every 3 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.ThirdPerson;
using Random = UnityEngine.Random;

public class Zombie : MonoBehaviourPunCallbacks, IOnEventCallback
{
    [Header("Status")]
    public float health = 100;

    public bool dead;
    public bool toPlayer;
    public bool attack;
    public bool growl;
    public bool eating;
    public Transform target;
    /// <summary>
    /// Assigned a prefab, then replaced in Start by an instance that the wander logic moves around.
    /// </summary>
    public Transform randomTarget;

    [Header("Hand Triggers")]
    public Collider leftHand;

    public Collider rightHand;

    [Header("Looking for a Player")]
    public Transform vision;

    public float maxDistance;
    public LayerMask layerMask;

    [Header("Sounds")]
    public AudioSource audioSource;

    public AudioClip[] damageClips;
    public AudioClip[] attackClips;
    public AudioClip[] growlClips;

    [Header("Look")]
    public Transform punchTarget;

    public Transform punchTargetDefault;

    [Header(" ")]
    public ZombieBreak zombieBreak;

    public HitReaction hitReaction;
    public Rigidbody[] bones;
    public PlayerController playerController;

    [Header("Aim")]
    public AimIK aimIK;

    FullBodyBipedIK fullBodyBipedIK;
    public FullBodyBipedEffector effector;

    public float weight;
    public AnimationCurve aimWeight;
    public Transform pin;

    NavMeshAgent agent;
    ThirdPersonCharacter character;
    Animator animator;

    private void Start()
    {
        animator = GetComponent<Animator>();
        character = GetComponent<ThirdPersonCharacter>();
        agent = GetComponent<NavMeshAgent>();
        fullBodyBipedIK = GetComponent<FullBodyBipedIK>();

        // Integer Random.Range excludes its maximum, so the wander period is 3 or 4 seconds and
        // the growl delay and period are 10 to 29, fixed per zombie at Start.
        InvokeRepeating("NextRandomTarget", 1, Random.Range(3, 5));
        InvokeRepeating("Growl", Random.Range(10, 30), Random.Range(10, 30));

        // Instantiating gives each zombie its own wander point instead of moving a shared
        // transform.
        randomTarget = Object.Instantiate(randomTarget);
    }

    void NextRandomTarget()
    {
        if (photonView.IsMine && !toPlayer && !attack && !dead && !eating && !zombieBreak.breaking)
        {
            // Picks x and z from -30 to 29 at height 500 and casts down up to 1000 units; on a hit
            // the agent heads for the surface point and the target drops to that height.
            randomTarget.position = new Vector3(Random.Range(-30, 30), 500, Random.Range(-30, 30));
            RaycastHit hit;
            if (Physics.Raycast(randomTarget.position, Vector3.down, out hit, 1000))
            {
                agent.destination = hit.point;
                randomTarget.position = new Vector3(randomTarget.position.x, hit.point.y, randomTarget.position.z);
            }

            target = randomTarget;
        }
    }

    void Growl()
    {
        if (photonView.IsMine && !attack && !dead && !eating && !zombieBreak.breaking)
            photonView.RPC("PlaySoundGrowl", RpcTarget.All);
    }

    public override void OnEnable()
    {
        // Registering here and removing in OnDisable means OnEvent runs only while this component
        // is enabled.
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
            // The event payload is an object array whose first item is a view id.
            object[] data = (object[])photonEvent.CustomData;
            TargetView((int)data[0]);
            Debug.Log("Get Alarm");
        }
    }

    void TargetView(int id)
    {
        Transform targetAlarm = PhotonView.Find(id).gameObject.transform;
        Debug.Log(targetAlarm.name);
        // Only objects within 20 units pull the zombie; toPlayer is cleared, so Update does not
        // attack this target and the vision ray keeps running.
        if (Vector3.Distance(targetAlarm.position, transform.position) < 20)
        {
            target = targetAlarm;
            toPlayer = false;
            Debug.Log("Go");
        }
    }

    private void LateUpdate()
    {
        if (!dead)
        {
            // Clears growl once the audio source reports it is no longer playing, so the Growl
            // animator flag follows the sound.
            if (!audioSource.isPlaying && growl == true)
                growl = false;
        }
        else
        {
            aimIK.solver.IKPositionWeight = 0;
        }
    }

    private void FixedUpdate()
    {
        // While not chasing, the owner casts the vision ray up to maxDistance; a Player-tagged
        // collider on the checked layer starts a chase.
        if (photonView.IsMine && !toPlayer)
        {
            RaycastHit hit;
            if (Physics.Raycast(vision.position, vision.TransformDirection(Vector3.forward), out hit, maxDistance, layerMask))
            {
                Debug.DrawRay(vision.position, vision.TransformDirection(Vector3.forward) * hit.distance, Color.red);

                if (hit.collider.tag == "Player" && hit.transform.gameObject.layer == 14)
                {
                    TargetPlayer(hit.transform);
                    Debug.Log("Ray " + hit.collider.name);
                }
                else
                    toPlayer = false;
            }
            else
                Debug.DrawRay(vision.position, vision.TransformDirection(Vector3.forward) * maxDistance, Color.yellow);
        }
    }

    private void Update()
    {
        if (photonView.IsMine)
        {
            if (!dead)
            {
                if (target != null)
                {
                    agent.SetDestination(target.position);
                }

                attack = false;
                // Attacks only while chasing and within stoppingDistance + 0.3; with a stopping
                // distance of 1, that is 1.3 units or less.
                if (agent.remainingDistance <= (agent.stoppingDistance + 0.3f) && toPlayer)
                {
                    attack = true;
                }

                // The punch target follows the chased target while attacking, otherwise the
                // obstacle being broken, otherwise the default point.
                var targetObject = punchTargetDefault;
                if (attack)
                    targetObject = target;
                else if (zombieBreak.target != null)
                    targetObject = zombieBreak.target;

                // A factor of 5 * deltaTime moves about 8% of the remaining gap per frame at 60
                // fps.
                punchTarget.position = Vector3.Lerp(punchTarget.position, targetObject.position, 5 * Time.deltaTime);
            }

            animator.SetBool("Attack", attack);
            animator.SetBool("Eating", eating);
            animator.SetBool("Growl", growl);
            animator.SetBool("Dead", dead);
            // Forward receives the squared speed, damped over 0.1 seconds.
            var speed = agent.velocity.sqrMagnitude;
            animator.SetFloat("Forward", speed, 0.1f, Time.deltaTime);
        }
    }


    /// <summary>
    /// Every 3 seconds it turns a dead player into eating, drops a player who is farther than
    /// maxDistance, or schedules itself again; a null target clears both toPlayer and eating.
    /// </summary>
    IEnumerator PlayerSearch()
    {
        yield return new WaitForSeconds(3);
        if (target != null)
        {
            if (playerController != null)
            {
                if (playerController.dead)
                    eating = true;
                else if (Vector3.Distance(target.position, transform.position) > maxDistance)
                {
                    toPlayer = false;
                    target = null;
                }
                else
                    StartCoroutine(PlayerSearch());
            }
        }
        else
        {
            toPlayer = false;
            eating = false;
        }
    }

    void OnTriggerEnter(Collider other) //Contact player
    {
        if (photonView.IsMine)
            if (other.gameObject.tag == "Player" && other.gameObject.layer == 14 && !dead)
            {
                TargetPlayer(other.gameObject.transform);
                Debug.Log("OnTriggerEnter " + target.name);
            }
    }

    /// <summary>
    /// Abandons any obstacle, aims at the head of the PlayerController found up the hierarchy, and
    /// starts another PlayerSearch loop on each call.
    /// </summary>
    public void TargetPlayer(Transform _player)
    {
        zombieBreak.target = null;
        eating = false;
        toPlayer = true;
        playerController = _player.GetComponentInParent<PlayerController>();
        target = playerController.head.transform;
        StartCoroutine(PlayerSearch());
    }

    /// <summary>
    /// Enables the left hand collider for 0.05 seconds and plays an attack sound; AttackRHand does
    /// the same for the right hand.
    /// </summary>
    public void AttackLHand()
    {
        leftHand.enabled = true;
        StartCoroutine(AttackLHandEnd());
        PlaySoundAttack();
    }

    IEnumerator AttackLHandEnd()
    {
        yield return new WaitForSeconds(0.05f);
        leftHand.enabled = false;
    }


    public void AttackRHand(int index)
    {
        rightHand.enabled = true;
        StartCoroutine(AttackRHandEnd());
        PlaySoundAttack();
    }

    IEnumerator AttackRHandEnd()
    {
        yield return new WaitForSeconds(0.05f);
        rightHand.enabled = false;
    }

    //Общий метод
    [PunRPC]
    public void DamageCollision(Vector3 _dir, Vector3 point, int boneIndex, float _force, float damage, int enemy)
    {
        // A non-zero enemy is treated as a view id and passed to TargetView, so the zombie may
        // turn toward whoever hit it.
        if (enemy != 0)
        {
            TargetView(enemy);
        }

        PlaySoundDamage();

        // Out-of-range indexes, such as -1 from a failed Array.IndexOf, skip the hit reaction but
        // still apply damage.
        if (boneIndex >= 0 && boneIndex < bones.Length)
        {
            var bone = bones[boneIndex].gameObject;
            Collider _col = bone.GetComponent<Collider>();
            hitReaction.Hit(_col, _dir * _force, point);
        }

        if (photonView.IsMine)
        {
            // Only the owner changes health: 100 + (-10) gives 90, and reaching 0 broadcasts Dead
            // to all.
            health = Mathf.Clamp(health + damage, 0, 100);

            if (health <= 0)
            {
                photonView.RPC("Dead", RpcTarget.All);
            }
        }
    }

    public void PlaySoundDamage()
    {
        // Integer Random.Range excludes its maximum, so any clip index can be picked and none
        // beyond the array.
        AudioClip clip = damageClips[Random.Range(0, damageClips.Length)];
        audioSource.PlayOneShot(clip);
    }

    public void PlaySoundAttack()
    {
        AudioClip clip = attackClips[Random.Range(0, attackClips.Length)];
        audioSource.PlayOneShot(clip);
    }

    [PunRPC]
    public void PlaySoundGrowl()
    {
        AudioClip clip = growlClips[Random.Range(0, growlClips.Length)];
        audioSource.PlayOneShot(clip);
        growl = true;
    }

    [PunRPC]
    public void Dead()
    {
        // Stops attacking, removes the obstacle behaviour and disables the agent; Update then only
        // feeds the animator, and LateUpdate zeroes the aim.
        dead = true;
        attack = false;
        Destroy(zombieBreak);
        animator.SetBool("Break", false);
        agent.enabled = false;
        Debug.Log("Dead");
    }
}
