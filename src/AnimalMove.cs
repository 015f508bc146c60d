/*
 * Controls a wandering creature that alternates between standing and walking, for random lengths
 * of time, toward random points around it. On the owning client, a player entering the trigger
 * switches it out of normal mode. A creature with canAttack then chases the player, and any other
 * creature flees to random points at run speed. It returns to normal when the player is dead, gone
 * or beyond distanceToNormal. The owner moves through a CharacterController if one exists,
 * otherwise through its Rigidbody, and with syncPos on it sends its goal, position and state to
 * other clients, whose copies move toward them. LateUpdate strips physics and triggers once the
 * Animal component reports death.
 */
using System;
using Photon.Pun;
using UnityEngine;

public class AnimalMove : MonoBehaviour
{
        /// <summary>
        /// True while wandering; false while chasing or fleeing a player.
        /// </summary>
        public bool normal = true;
        /// <summary>
        /// On death, true plays the Dead animation and false turns the animator off instead.
        /// </summary>
        public bool deadAnim = true;

        /// <summary>
        /// speedCurrent is speedWalk in normal mode and speedRun after a player is noticed.
        /// </summary>
        public float speedWalk = 5f;
        public float speedRun = 2f;
        public float speedRotation = 10f;

        [Header("Settings")]
        public bool canAttack;
        /// <summary>
        /// While true, pos no longer follows the chase target. Any ground or obstacle detour sets
        /// it, and every state switch in GetStateTime clears it.
        /// </summary>
        public bool wasObstacle;

        /// <summary>
        /// Toggled by GetStateTime; the creature moves toward pos only while this is true.
        /// </summary>
        public bool move;
        private float turn;

        public float gravity = 10f;
        private bool hasController;

        public bool isGrounded;
        /// <summary>
        /// The ground ray accepts this layer or layer 0.
        /// </summary>
        public int layerGround;

        /// <summary>
        /// While chasing, movement stops once the smoothed distance to pos is at or below this.
        /// </summary>
        public float distanceToEnemy = 3f;
        public float distanceToNormal = 20f;
        public float distanceTarget;
        public float distanceToPos;
        /// <summary>
        /// Any non-player hit within this distance ahead forces a detour.
        /// </summary>
        public float rayForwardDistance = 0.3f;
        public float rayGroundDistance = 5f;

        [Header("Time Setting")]
        public float minTimeIdle = 2f;
        public float maxTimeIdle = 6f;

        public float minTimeMoveNormal = 1f;
        public float maxTimeMoveNormal = 5f;

        public float minTimeMoveAttack = 1f;
        public float maxTimeMoveAttack = 3f;

        public float minTimeMoveEscape = 3f;
        public float maxTimeMoveEscape = 6f;

        /// <summary>
        /// Pause length while chasing or fleeing, fixed at 1 to 2 seconds.
        /// </summary>
        private float minTimeIdleAttack = 1f;
        private float maxTimeIdleAttack = 2f;

        public float time;
        /// <summary>
        /// Starts at 0 unless set, so the first GetStateTime call flips move at once.
        /// </summary>
        public float randomTime;

        /// <summary>
        /// Makes the death teardown in LateUpdate run only once.
        /// </summary>
        private bool wasDead;

        [Header("")]
        public AudioClip[] attackClips;
        public AudioSource audioSource;
        public Animator animator;
        public BoxCollider trigger;
        public Transform rayRoot;
        public Transform rayForward;
        public Transform rayGround;
        public Transform centerOfMass;
        public GameObject triggerEat;

        private PhotonView photonView;        
        private Animal animal;
        private Quaternion rotToTarget;
        public Transform target;
        private PlayerController targetPlayerController;
        public PhotonView targetPhotonView;

        public Vector3 pos;
        private Vector3 direction;
        private float speedAnim;
        private float speedCurrent;
        
        private Vector3 triggerSizeDefault;
        private Vector3 triggerSizeAttack;

        private Rigidbody controllerRigidbody;
        private CharacterController characterController;
        private Vector3 moveDirection;

        [Header("Sync")]
        public bool syncPos;
        private Vector3 posOwner;
        /// <summary>
        /// Per-second speeds for non-owner copies, each multiplied by speedMulti.
        /// </summary>
        public float speedToTarget = 0.003f;
        public float speedToOwner = 1f;
        public float speedAttack = 0.006f;
        private float speedMultiToTarget = 1f;
        private float speedMultiToOwner = 6f;
        /// <summary>
        /// Stays 0 until the first GetPosSync arrives, so a remote copy does not move before then.
        /// </summary>
        private float speedMulti;

        /// <summary>
        /// The last sent pos and move; SetPosSync sends only when one of them changes.
        /// </summary>
        public Vector3 oldPos;
        private bool oldMove;
        private bool moveReceived;
        private bool normalReceived;
        private Vector3 posTarget;
        /// <summary>
        /// RandomPosition rotates centerRadius and takes targetRadius's world position as the new
        /// goal.
        /// </summary>
        public GameObject centerRadius;
        public GameObject targetRadius;

        private void Start()
        {
             characterController = GetComponent<CharacterController>();
             // Without a CharacterController the creature moves through its Rigidbody.
             if (characterController != null)
             {
                hasController = true;
             }

             photonView = GetComponent<PhotonView>();

             speedCurrent = speedWalk;
             animal = GetComponent<Animal>();
             controllerRigidbody = GetComponent<Rigidbody>();

             if (centerOfMass != null)
             {
                controllerRigidbody.centerOfMass = centerOfMass.localPosition;      
             }
             
             triggerSizeDefault = trigger.size; 
             // Used while chasing and restored by Normal. Example: a default size of (1, 1, 2)
             // becomes (4, 4, 8).
             triggerSizeAttack = triggerSizeDefault * 4f;

             // Gives pos a goal before the first move.
             RandomPosition();             
        }

        private void LateUpdate()
        {
                if (animal.dead && !wasDead)
                {
                      if(trigger != null)
                      {
                        Destroy(trigger);
                      }
                      
                      Destroy(rayForward.gameObject);
                      Destroy(rayGround.gameObject);
                
                      // The Rigidbody is removed only when a CharacterController is also present;
                      // a Rigidbody-driven creature keeps its body.
                      if (controllerRigidbody != null && hasController)
                      {
                        Destroy(controllerRigidbody);
                      }
                      
                      if (characterController != null)
                      {
                        Destroy(characterController);
                      }
                
                     if (animator != null)
                     {
                         // deadAnim chooses between playing a death pose and freezing the animator
                         // where it stands.
                         if (deadAnim)
                         {
                             animator.SetBool("Dead", true);
                         }
                         else
                         {
                             animator.enabled = false;
                         }
                     }

                     Destroy(triggerEat);
                     wasDead = true;
                }
        }

        private void FixedUpdate()
        {
                if (!animal.dead)
                {
                        if (photonView.IsMine)
                        {
                                // Reset every tick so idle ticks report no speed, no turn and no
                                // movement.
                                speedAnim = 0f;
                
                                turn = 0f;
                
                                moveDirection = Vector3.zero;
                                
                                //=============================
                                //random position
                
                                GetStateTime();
                
                                // The target is followed only when attacking, and only until an
                                // obstacle has forced a random detour. A fleeing creature keeps
                                // its random point. Once the target is more than distanceToNormal
                                // away, or gone from the room, the creature gives up.
                                if (!normal && target == null)
                                {
                                        Normal();
                                }

                                // Normal above sets normal to true, so this block never reads a
                                // null target.
                                if (!normal)
                                {
                                        if (canAttack)
                                        {
                                           if (!wasObstacle)
                                           {
                                                 // pos tracks the player each tick until a detour
                                                 // sets wasObstacle.
                                                 pos = target.transform.position;
                                           }
					   } 
                                        distanceTarget = Vector3.Distance(target.position, transform.position);
                
                                        // Example: with distanceToNormal 20, a player 21 units
                                        // away ends the chase or flight.
                                        if (distanceTarget > distanceToNormal)
                                        {
                                                Normal();
                                        }
                                }

                                if (move)
                                {
                                        // The look rotation includes height, but rayRoot takes
                                        // only its yaw, so the rays point level toward pos.
                                        rotToTarget = Quaternion.LookRotation(pos - transform.position);
                                        rayRoot.eulerAngles = new Vector3(0, rotToTarget.eulerAngles.y, 0);
                                
                                        direction = (pos - transform.position).normalized;
                                
                                        isGrounded = false;
                
                                        RaycastHit hitGround;
                                
                                        // Ground counts only if the ray finds layerGround or layer
                                        // 0 within rayGroundDistance below rayGround.
                                        if (Physics.Raycast(rayGround.position, Vector3.down, out hitGround, rayGroundDistance))
                                        {
                                                if (hitGround.transform.gameObject.layer == layerGround || hitGround.transform.gameObject.layer == 0)
                                                {
                                                        isGrounded = true;
                                                }
                                        }
                
                                        // With no valid ground ahead, the creature picks a new
                                        // random goal, marks a detour and ends the tick early,
                                        // which also skips sync, movement and the animator update.
                                        if (!isGrounded)
                                        {
                                                RandomPosition();
                                                wasObstacle = true;

                                                if (hasController)
                                                {
                                                        // No horizontal speed is given, so the controller
                                                        // only falls.
                                                        characterController.SimpleMove(new Vector3(0f, -gravity, 0f) * Time.deltaTime);
                                                }
                                                return;
                                        }

                                        RotationTarget();
                                
                                        RaycastHit hit;
                    
                                        // A player hit is ignored so that a chase can reach
                                        // contact.
                                        if (Physics.Raycast(rayForward.position, direction, out hit, rayForwardDistance))
                                        {
                                                if (hit.transform.gameObject.tag != "Player")
                                                {
                                                        RandomPosition();
                                                        wasObstacle = true;
                                                        return;
                                                }
                                        }
                                        
                                        // In FixedUpdate, Time.deltaTime is the fixed step. At
                                        // 0.02 s, each tick closes 2% of the gap between the
                                        // stored and the real distance, so the value lags behind.
                                        distanceToPos = Mathf.Lerp(distanceToPos, Vector3.Distance(pos, transform.position), 1f * Time.deltaTime);
                
                                        // The creature moves when wandering, when fleeing, or when
                                        // chasing and still farther than distanceToEnemy. Example:
                                        // while chasing with distanceToEnemy 3 and a smoothed
                                        // distance of 2.5, speedAnim stays 0 and the creature
                                        // stays in place.
                                        if (normal || !normal && !canAttack || distanceToPos > distanceToEnemy)
                                        {
                                                speedAnim = 1f;
                                                if (!normal)
                                                {
                                                        // Run animation whenever a player is involved.
                                                        speedAnim = 2f;
                                                }
                
                                                if (hasController)
                                                {
                                                        // Applied later through SimpleMove, after sync.
                                                        moveDirection = direction * speedCurrent;
                                                }
                                                else
                                                {
                                                        // The Rigidbody path moves at once by speed times
                                                        // step, with no gravity added here.
                                                        controllerRigidbody.MovePosition(transform.position + direction * speedCurrent * Time.deltaTime);    
                                                }
                                        }
                                }
                                
                                if (syncPos == true)
                                {
                                        // Sending happens after this tick's changes to pos.
                                        SetPosSync();
                                }
                
                                if (hasController)
                                {
                                        // SimpleMove takes a speed per second, applies gravity on
                                        // its own and ignores y.
                                        moveDirection.y = -gravity;
                                        characterController.SimpleMove(moveDirection);
                                }
                        }
                        else if (syncPos == true)
                        {
                                Vector3 targetPosControll = Vector3.zero;

                                float getSpeed = 0f;

                                // With move false, the copy walks back to the owner's last
                                // reported position; otherwise it heads for the owner's goal
                                // point.
                                if (moveReceived == false)
                                {
                                        speedAnim = 0f;
                                        targetPosControll = posOwner;
                                        getSpeed = speedToOwner;
                                }
                                else
                                {
                                        speedAnim = 1f;
                                        getSpeed = speedToTarget;
                                        if (normalReceived == false)
                                        {
                                                // Chasing or fleeing uses speedAttack.
                                                speedAnim = 2f;
                                                getSpeed = speedAttack;
                                        }
                                        
                                        targetPosControll = posTarget;
                                }
                                
                                // The copy always faces the owner's goal point, even while it
                                // walks toward the owner's position.
                                rotToTarget = Quaternion.LookRotation(posTarget - transform.position);
                                
                                transform.rotation = Quaternion.Slerp(transform.rotation, rotToTarget, speedRotation * Time.deltaTime);
                                // Example: while chasing, speedAttack 0.006 times speedMulti 6
                                // gives 0.036 units per second.
                                transform.position = Vector3.MoveTowards(transform.position, targetPosControll, getSpeed * speedMulti * Time.deltaTime);
                        }

                        if (animator != null)
                        {
                            // A damping time of 0.1 s smooths changes in Speed and Turn.
                            animator.SetFloat("Speed", speedAnim, 0.1f, Time.deltaTime);
                            animator.SetFloat("Turn", turn, 0.1f, Time.deltaTime);
                        }
                }
        }
        
        public void SetPosSync ()
        {
                // While chasing, pos follows the player and changes almost every tick, so sends
                // are frequent. While wandering, a send happens at each new goal or move switch.
                // Normal changes pos through RandomPosition, so leaving the chase is sent as well.
                if (oldPos != pos || oldMove != move) {
                        
                                // Sent to Others only, because the owner already holds this state.
                                photonView.RPC("GetPosSync", RpcTarget.Others, pos, transform.position, move, normal);
                
                                oldPos = pos;
                                oldMove = move;
                }
        }

        [PunRPC]
        public void GetPosSync (Vector3 _posTarget, Vector3 _posOwner, bool _move, bool _normal)
        {
                posTarget = _posTarget;
                posOwner = _posOwner;
                moveReceived = _move;
                normalReceived = _normal;
                
                // Wandering uses multiplier 1, chasing or fleeing uses 6.
                if (normalReceived == true)
                {
                   speedMulti = speedMultiToTarget;
                }
                else
                {
                   speedMulti = speedMultiToOwner;
                }
        }

        private void RandomPosition()
        {
                // Random.Range with int bounds gives a whole yaw from 0 to 359 degrees.
                centerRadius.transform.localEulerAngles = new Vector3(0f, UnityEngine.Random.Range(0, 360), 0f);
                // The rotation takes effect at once, so this reads the new position.
                pos = targetRadius.transform.position;
        }

        /// <summary>
        /// Counts up to randomTime. When the time runs out, it clears any detour, flips move, picks
        /// a new goal if the creature starts moving, and draws the next duration for the new state.
        /// </summary>
        private void GetStateTime()
        {
                time += Time.deltaTime;
                if (time > randomTime)
                {
                        wasObstacle = false;
                        move = !move;
                        time = 0;
                        if (move)
                        {
                                RandomPosition();
                        }

                        if (!normal)
                        {
                                // A dead chased player ends the mode, and randomTime 0 makes the
                                // next call switch state at once.
                                if (targetPlayerController != null && targetPlayerController.dead)
                                {
                                        Normal();
                                        randomTime = 0;
                                        return;
                                }
                                
                                // With the defaults: a pause lasts 1 to 2 s, a chasing move 1 to 3
                                // s and a fleeing move 3 to 6 s. In normal mode, a move lasts 1 to
                                // 5 s and an idle 2 to 6 s.
                                if (!move)
                                {
                                        randomTime = UnityEngine.Random.Range(minTimeIdleAttack, maxTimeIdleAttack);
                                }
                                else
                                {
                                        if (canAttack)
                                        {
                                                randomTime = UnityEngine.Random.Range(minTimeMoveAttack, maxTimeMoveAttack);    
                                        }
                                        else
                                        {
                                                randomTime = UnityEngine.Random.Range(minTimeMoveEscape, maxTimeMoveEscape);
                                        }

                                        
                                }    
                        }
                        else
                        {

                                if (move)
                                {
                                        randomTime = UnityEngine.Random.Range(minTimeMoveNormal, maxTimeMoveNormal);
                                }
                                else
                                {
                                        randomTime = UnityEngine.Random.Range(minTimeIdle, maxTimeIdle);
                                }
                        }
                }
        }

        private void RotationTarget ()
        {
                transform.rotation = Quaternion.Slerp(transform.rotation, rotToTarget, speedRotation * Time.deltaTime);
                // The sign of the yaw difference, taken the short way round 0/360, is reduced to
                // -1, 0 or 1 with a 10-degree dead zone.
                turn = Mathf.DeltaAngle(transform.localEulerAngles.y, rotToTarget.eulerAngles.y);
                
                if (turn > 10f)
                {
                        turn = 1f;
                }
                else if (turn < -10f)
                {
                        turn = -1f;
                }
                else
                {
                        turn = 0f;
                }
                
                turn = Mathf.Clamp(turn, -1f, 1f);
        }

        [PunRPC]
        public void Normal()
        {
                // Undoes what a player contact changed; the target field itself is kept.
                targetPlayerController = null;
                trigger.size = triggerSizeDefault;   
                normal = true;
                
                RandomPosition();
                speedCurrent = speedWalk;
        }

        [PunRPC]
        public void Attack()
        {
                if (animator != null)
                {
                        animator.SetTrigger("Attack");                        
                }
                
                if (audioSource != null)
                {
                        // Needs at least one attack clip whenever an audio source is set.
                        AudioClip clip = attackClips[UnityEngine.Random.Range(0, attackClips.Length)];
                        audioSource.PlayOneShot(clip);   
                }
        }

        private void OnTriggerEnter(Collider other)
        {
                // Only the owner of a living creature reacts to a player.
                if (animal != null && !animal.dead && photonView != null && other.gameObject.tag == "Player" && photonView.IsMine)
                {
                        target = other.gameObject.transform;
                        targetPlayerController = target.GetComponent<PlayerController>();
                        targetPhotonView = other.GetComponent<PhotonView>();
                        Debug.Log(targetPhotonView);
                        // If the player's collider object has no PhotonView, the state is not
                        // switched.
                        if (targetPhotonView == null)
                        {
                                return;
                        }
                        normal = false;
                        move = true;
                        // 100 is above every duration in the ranges above, so the next
                        // GetStateTime call switches state at once.
                        time = 100f;
                        speedCurrent = speedRun;
                        if (canAttack)
                        {
                                trigger.size = triggerSizeAttack;
                                wasObstacle = false;
                                // Because move was just set to true and time is past randomTime,
                                // this call flips move back to false and starts a 1 to 2 second
                                // pause before the chase.
                                GetStateTime();
                        }
                        else
                        {
                                // A fleeing creature never copies the player's position into pos
                                // and keeps random goals.
                                wasObstacle = true;
                        }
                }
        }
}
