/*
 * Runs one networked player character in a Photon room. The owning client reads keyboard and mouse
 * input to move a CharacterController, steer a head aim target and a smoothed camera, pick the
 * active physics hand, and track health, energy and burning. Remote copies strip their input,
 * camera and hand-physics parts, and draw from flags sent by OnPhotonSerializeView. Start splits
 * the two roles through photonView.IsMine, and Update, FixedUpdate and LateUpdate then share
 * fields such as moving, moved, left, run and jump. Health loss ends in the Dead RPC, which turns
 * the body into physics bones on every client; after that, Update only watches that ragdoll for
 * overstretched bones.
 */
using Dissonance;
using EPOOutline;
using Footsteps;
using ExitGames.Client.Photon;
using HandPhysicsExtenstions;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// IPunObservable makes Photon call OnPhotonSerializeView, which writes on the owner and reads on
/// every other copy.
/// </summary>
public class PlayerController : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Status")]
    public float health = 100f;
    /// <summary>
    /// Restored or drained each LateUpdate on the owner and clamped to 0..100.
    /// </summary>
    public float energy = 100f;
    /// <summary>
    /// True while the left hand is the controlled one. The owner flips it in ChangingActiveHand and
    /// sends it to remote copies.
    /// </summary>
    public bool left = true;
    public bool canMove = true;

    [Header("Status Settings")]
    public float burningDamage = -10f;
    public float energyRate = 1f;

    [Header("States")]
    public bool isMine;
    public bool dead;
    public bool burning;
    /// <summary>
    /// Once set by Move, it is cleared by the scroll wheel, by either hand's holdRotation, or by
    /// one press of Switching Hands while standing still. While it is set, the active hand is not
    /// forced up and mouse X keeps turning the body.
    /// </summary>
    public bool moved;//Если персонаж хоть раз был в движении
    public bool isGrounded;
    public bool moving;
    public bool headRotate;
    public bool crouch;
    public bool resetPose;
    public bool looksAtHands;
    public bool hideInactiveHands;
    public bool foreamLDown;
    public bool foreamRDown;
    public bool handLActive;
    public bool handRActive;

    private Status status;
    private bool warm;
    public float timeDamage;
    /// <summary>
    /// Counts up while burning. One second over the threshold fires one DamageFire tick.
    /// </summary>
    private float timeBurning;
    /// <summary>
    /// Limits the push on the hit bone after death to the first 0.5 s of physics steps.
    /// </summary>
    private float deadTime;

    [Header("Head Settings")]
    public float aimTargetHeight;
    public float aimTargetDistance;
    public float aimPosDamp = 5f;

    public GameObject aimTarget;
    public GameObject head;
    public GameObject cam;
    private float xAim;
    private float yAim;

    [Header("Camera Settings")]
    public float camPosDamp = 20f;
    public float camRotDamp = 20f;
    public float camHeight = 0.1f;
    /// <summary>
    /// Subtracted along head.forward, so -0.15 places the camera 0.15 in front of the head rather
    /// than behind it.
    /// </summary>
    public float camDistance = -0.15f;

    [Header("Walk")]
    public float speedWalk = 2.5f;
    /// <summary>
    /// Eased toward 2 while sprinting and toward 1 otherwise. It scales only forward and back
    /// input.
    /// </summary>
    public float speedRun;
    public float jumpSpeed = 3.37f;
    public float gravity = 10f;
    public bool canRun = true;

    public CharacterController characterController;
    public Animator animator;
    public HitReaction hitReaction;
    /// <summary>
    /// Latched in Update from the Jump button and used up in Move on a grounded physics step, which
    /// carries input from frame rate to the fixed step.
    /// </summary>
    bool jump;
    bool jumping;
    private Vector3 moveDirection = Vector3.zero;
    private float x;
    private float y;
    /// <summary>
    /// Reset to 1 on every Move and set to 2 while sprinting. LateUpdate reads it for energy and
    /// Update reads it for the animator's Forward value.
    /// </summary>
    private float run;
    private float forward;
    private float turn;
    public float dampTime = 0.1f;

    [Header("Collider")]
    public AnimationCurve radiusCurve;
    public AnimationCurve heightCurve;
    public AnimationCurve centerCurve;

    [Header("Mouse Look")]
    public float sensitivityAim = 0.01f;
    public float sensitivityY = 1f;
    public float sensitivityRotateHead = 1f;
    public float invertYAxis = 1f;

    [Header("Hands")]
    public GameObject hands;
    public GameObject foreamL;
    public GameObject foreamR;
    public GameObject handL;
    public GameObject handR;
    public GameObject goalL;
    public GameObject goalR;

    /// <summary>
    /// The X and Y curves map forearm local position to elbow goal position. The weight curves map
    /// the hand effector's position weight to rotation and bend weights.
    /// </summary>
    public AnimationCurve goalLCurveX;
    public AnimationCurve goalRCurveX;
    public AnimationCurve goalCurveY;
    public AnimationCurve goalWeightCurve;
    public AnimationCurve armWeightRotCurve;

    /// <summary>
    /// Forearm gap above which the inactive hand is told to follow the active one.
    /// </summary>
    public float maxDistanceFoream = 0.6f;

    public HandPhysicsController leftHandController;
    public HandPhysicsController rightHandController;

    public HandPhysicsStandaloneInput leftInput;
    public HandPhysicsStandaloneInput rightInput;

    public ConfigurableJoint handLJoint;
    public ConfigurableJoint handRJoint;

    public Vector3 leftOffset;
    public Vector3 rightOffset;
    Vector3 curOffset;
    /// <summary>
    /// Eased lerp speed used when the aim target drifts toward the active hand.
    /// </summary>
    private float damp;

    public List<PickableObject> pickableObjects = new List<PickableObject>();

    GameObject currentTarget;

    Rigidbody foreamLRigidbody;
    Rigidbody foreamRRigidbody;

    Vector3 foreamLVelocity;
    Vector3 foreamRVelocity;

    float distanceFoream;
    float time;

    /// <summary>
    /// The owner copies these from the hand controllers each Update. Remote copies get them from
    /// the stream instead.
    /// </summary>
    bool leftAttached;
    bool rightAttached;
    bool mouseScrollWheelDisable;

    [Header("Others")]
    //Фотонные переменные
    public PhotonView photonView;
    public FullBodyBipedIK fullBodyBipedIK;
    public LookAtIK lookAtIK;
    public RuntimeAnimatorController otherAnimatorController;
    public GameObject body;

    //Голова
    public Material headFadeMaterial;
    public Material headOriginalMaterial;
    public SkinnedMeshRenderer skinnedMesh;

    public Collider trigger;

    //Фотонные кости
    public PhotonView[] photonViewBones;
    /// <summary>
    /// Local pose of each non-null bone view, taken in Start. CrashFix reads it by the position of
    /// each entry in bones, so both lists must line up in count and order.
    /// </summary>
    public List<Vector3> posBones = new List<Vector3>();
    public List<Vector3> rotBones = new List<Vector3>();

    //Ригиды костей
    public Rigidbody[] bones;

    //Рагдол габитатсы
    public Collider[] colliders;

    //Ладони
    public Collider[] handLColliders;
    public Collider[] handRColliders;

    //Скелет
    public GameObject[] hideObjects;

    //Учет пальцев
    public GameObject[] fingerTriggers;

    //Grounder
    public GameObject grounderFBBIK;

    //Еда
    public PlayerEat playerEat;

    //Смерть игрока
    Rigidbody rBone;
    /// <summary>
    /// Set from the last hit. FixedUpdate reuses dir to push rBone after death.
    /// </summary>
    float forceCollision;
    Vector3 dir;

    public LevelManager levelManager;

    public Rigidbody[] handRigidbodies;

    public Component[] lipComponents;

    public CharacterFootsteps characterFootstep;
    public PlayerSnapshots playerSnapshots;
    public VoiceBroadcastTrigger voiceBroadcastTrigger;

    [Header("Cloths")]
    public CharacterCloth characterCloth;

    [System.Serializable]
    public class ClothKit
    {
        public GameObject[] clothes;
    }

    public ClothKit[] clothKits;

    [Header("Nickname")]
    public GameObject nicknameCanvas;
    public TMPro.TextMeshProUGUI nicknameText;
    /// <summary>
    /// Main camera on remote copies, whose rotation the nickname canvas copies.
    /// </summary>
    private Camera cameraOther;

    [Header("Damage")]
    public AudioSource audioSource;

    public AudioClip[] damageClips;
    public AudioClip[] hungerClips;
    public AudioClip[] thirstClips;
    public AudioClip[] coldClips;

    [Header("Crash Ragdoll")]
    public bool crashRagdoll;
    public float crashTime;

    private void Start()
    {
        // Runs before either branch changes anything, so the pose taken here is the pose at spawn
        // for both roles.
        foreach (PhotonView pb in photonViewBones)
        {
            if (pb != null)
            {
                posBones.Add(pb.transform.localPosition);
                rotBones.Add(pb.transform.localEulerAngles);
            }
        }

        isMine = photonView.IsMine;

        if (isMine)
        {
            // Publishes the current dead flag as a player custom property so other clients can
            // read it from the room.
            Hashtable value = new Hashtable() { { "dead", dead } };
            PhotonNetwork.LocalPlayer.SetCustomProperties(value);
            nicknameCanvas.SetActive(false);

            foreamLRigidbody = foreamL.GetComponent<Rigidbody>();
            foreamRRigidbody = foreamR.GetComponent<Rigidbody>();

            foreach (PhotonView pb in photonViewBones)
            {
                if (pb != null)
                {
                    // While alive, the owner stops sending bone views. Dead switches them to
                    // UnreliableOnChange so the ragdoll gets sent.
                    pb.Synchronization = ViewSynchronization.Off;
                }
            }

            // Sets the first hand the aim follows to match the starting value of left.
            if (!left)
            {
                currentTarget = foreamR;
                curOffset = rightOffset;
            }
            else
            {
                currentTarget = foreamL;
                curOffset = leftOffset;
            }

            status = FindObjectOfType<Status>();
            // Only the owner's own mesh gets the fade material in slots 0 and 5. Remote copies
            // keep the mesh's own materials.
            SkinnedMeshHead(headFadeMaterial);

            foreach (GameObject h in hideObjects)
            {
                h.SetActive(false);
            }

            foreach (Component component in lipComponents)
            {
                Destroy(component);
            }

            int cIndex = 0;

            // AllBuffered keeps the call in the room, so players who join later also apply kit 0
            // to this avatar.
            photonView.RPC("SetСlothes", RpcTarget.AllBuffered, cIndex);
        }
        else
        {
            // The remote branch removes eating, voice, camera, hand input, hand physics and finger
            // triggers, so only the owner simulates them.
            Destroy(playerEat);
            Destroy(voiceBroadcastTrigger);

            grounderFBBIK.SetActive(true);
            Destroy(cam.gameObject);

            // Default bone for the death push if no hit ever set one.
            rBone = bones[0];

            Destroy(leftInput);
            Destroy(rightInput);
            Destroy(leftHandController);
            Destroy(rightHandController);
            Destroy(handLJoint);
            Destroy(handRJoint);

            animator.runtimeAnimatorController = otherAnimatorController;

            HandPhysicsExtenstions.HandPart[] handParts = GetComponentsInChildren<HandPhysicsExtenstions.HandPart>();

            foreach (HandPhysicsExtenstions.HandPart hp in handParts)
            {
                Destroy(hp);
            }

            HandPhysicsExtenstions.FingerPart[] fingerParts = GetComponentsInChildren<HandPhysicsExtenstions.FingerPart>();

            foreach (HandPhysicsExtenstions.FingerPart fp in fingerParts)
            {
                Destroy(fp);
            }

            foreach (GameObject f in fingerTriggers)
            {
                Destroy(f);
            }

            // Kinematic hand bodies are moved by their transforms and pose rather than by forces.
            foreach (Rigidbody r in handRigidbodies)
            {
                r.isKinematic = true;
            }

            cameraOther = Camera.main;

            nicknameText.text = photonView.Owner.NickName;
        }
    }


    [PunRPC]
    public void SetСlothes(int index)
    {
        // A missing kit array or an index outside 0..Length-1 leaves the clothing unchanged.
        if (clothKits == null || index < 0 || index >= clothKits.Length)
        {
            return;
        }

        characterCloth.clothing = clothKits[index].clothes;
        characterCloth.ClothesUpdate();
    }

    public override void OnPlayerLeftRoom(Player player)
    {
        // Every avatar instance hears every departure. A null Owner means this avatar's own player
        // left, so it is killed locally without an RPC.
        if (photonView.Owner == null)//В комнате вышел игрок и проверяет свой вью 
        {
            Dead();
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The four values must be read in the same order and types they are written. Only the
        // owner writes, and it still has its hand controllers.
        if (stream.IsWriting)
        {
            stream.SendNext(leftHandController.attached);
            stream.SendNext(rightHandController.attached);
            stream.SendNext(left);
            stream.SendNext(moved);
        }
        else
        { 
            leftAttached = (bool)stream.ReceiveNext();
            rightAttached = (bool)stream.ReceiveNext();
            left = (bool)stream.ReceiveNext();
            moved = (bool)stream.ReceiveNext();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isMine)
        {
            // Entering fire sets timeBurning to 5. The next LateUpdate sees 5 + dt > 1, so the
            // first damage tick is immediate, and later ticks come once per second.
            if (other.gameObject.tag == "Fire")
            {
                burning = true;
                timeBurning = 5f;
            }

            if (other.gameObject.tag == "Explosion")
            {
                PlaySoundDamage();
                // With health clamped to 100, a -100 hit always drops it below 1 and triggers the
                // Dead RPC.
                UpdateHelth(-100f);
            }
        }
    }

    GameObject warmObject;

    private void OnTriggerStay(Collider other)
    {
        if (isMine)
        {
            if (other.gameObject.layer == 16)//Warm
            {
                // Refreshed every physics step inside the volume. warmObject keeps the last object
                // touched.
                warm = true;
                warmObject = other.gameObject;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (isMine)
        {
            // Leaving fire stops the burning at once and clears the timer, so re-entering starts
            // with an immediate tick again.
            if (other.gameObject.tag == "Fire")
            {
                burning = false;
                timeBurning = 0;
            }

            if (other.gameObject.layer == 16)
            {
                warm = false;
            }
        }
    }

    /// <summary>
    /// Called from LateUpdate. Clearing the timer here is repeated by the caller.
    /// </summary>
    private void DamageFire()
    {
        Debug.Log("Damage Fire");
        timeBurning = 0;
        PlaySoundDamage();
        UpdateHelth(burningDamage);
    }

    private void LateUpdate()
    {
        // Remote nickname canvases copy the main camera's rotation, so they face the same way as
        // the viewer's camera.
        if (!isMine && !dead)
        {
            if (cameraOther != null)
            {
                Vector3 angle = cameraOther.transform.eulerAngles;
                nicknameCanvas.transform.eulerAngles = angle;
            }
        }

        if (isMine && !dead)
        {
            if (!moving)
            {
                // Per second: idle gains 2×rate, walking gains 1×rate and sprinting loses 2×rate.
                // With rate 1, going from empty to full while idle takes 50 s.
                energy += Time.deltaTime * energyRate * 2f;
            }
            else
            {
                if (run == 2f)
                {
                    energy -= Time.deltaTime * 2f * energyRate; 
                }
                else
                {
                    energy += Time.deltaTime * energyRate;
                }
            }

            energy = Mathf.Clamp(energy, 0f, 100f);
            status.UpdateEnergy(energy);

            // Sprinting also takes a flat 0.01 per frame through UpdateEnergy, after the clamp and
            // after Status was updated.
            if (run == 2f)
            {
                UpdateEnergy(-0.01f);
            }

            // Hysteresis: running turns off below 1 energy and turns back on only above 30.
            // Between those values canRun keeps its last state.
            if (energy < 1f)
            {
                if (canRun)
                {
                    canRun = false;
                }
            }
            else if (energy > 30f)
            {
                canRun = true;
            }

            // With timeBurning at 0, this deals burningDamage once every second spent in fire.
            if (burning)
            {
                timeBurning += Time.deltaTime;

                if (timeBurning > 1f)
                {
                    DamageFire();
                    timeBurning = 0f;
                }
            }
        }
    }

    private void Update()
    {
        if (!dead)
        {
            if (isMine)
            {
                // An open menu stops the owner's whole Update, including hand following, the
                // animator and PositionGoal.
                if (levelManager.menuActive)
                {
                    return;
                }
            }

            // Forearms lower than -0.4 in local y count as down. That forces the hand IK on and
            // pushes the aim target farther out.
            foreamLDown = foreamL.transform.localPosition.y < -0.4f;
            foreamRDown = foreamR.transform.localPosition.y < -0.4f;

            if (isMine)
            {

                // The ray starts 0.1 above the origin and is 0.4 long, so ground up to 0.3 below
                // the feet counts. The controller's own flag is the fallback.
                isGrounded = Physics.Raycast(transform.position + transform.up * 0.1f, Vector3.down, 0.4f);

                if (!isGrounded) isGrounded = characterController.isGrounded;

                x = Input.GetAxis("Horizontal");
                y = Input.GetAxis("Vertical");

                crouch = Input.GetKey(KeyCode.LeftControl);
                resetPose = Input.GetKey(KeyCode.R);
                headRotate = Input.GetKey(KeyCode.Mouse2);
                mouseScrollWheelDisable = Input.GetAxis("Mouse ScrollWheel") != 0f;

                leftAttached = leftHandController.attached;
                rightAttached = rightHandController.attached;

                // Standing still and scrolling or holding a rotation clears moved, so the hand can
                // take the aim and IK again.
                if (moved && !moving)
                {
                    if (mouseScrollWheelDisable || leftInput.holdRotation || rightInput.holdRotation)
                    {
                        moved = false;
                    }
                }


                // If moved is set, the first press only clears it and returns from Update for this
                // frame. A second press swaps hands.
                if (Input.GetButtonDown("Switching Hands") && !headRotate && !moving)
                {
                    if (moved)
                    {
                        moved = false;
                        return;
                    }

                    ChangingActiveHand();
                }

                HandsFollowing();


                // A jump is latched only while moving on the ground, and it stays latched until a
                // grounded Move uses it.
                if (!jump && moving)
                {
                    if (isGrounded)
                    {
                        jump = CrossPlatformInputManager.GetButtonDown("Jump");
                    }
                }

                //Crouch and CapsuleCollider
                characterController.height = heightCurve.Evaluate(cam.transform.localPosition.y);

                float centerY = centerCurve.Evaluate(cam.transform.localPosition.y);
                characterController.center = new Vector3(0, centerY, 0);

                animator.SetFloat("Jump", characterController.velocity.y, dampTime, Time.deltaTime);
                // Forward is y × run, so a full sprint forward sends 2 and walking sends 1.
                animator.SetFloat("Forward", y * run, dampTime, Time.deltaTime);
                animator.SetFloat("Turn", x, dampTime, Time.deltaTime);
                animator.SetBool("Ground", isGrounded);
            }

            // Runs on every copy. Remote copies use the synced left, moved and attached flags and
            // read back their animator parameters.
            if (hideInactiveHands)
            {
                forward = Mathf.Abs(animator.GetFloat("Forward"));
                turn = Mathf.Abs(animator.GetFloat("Turn"));

                handLActive = false;
                handRActive = false;

                float wl = 0f;
                float wr = 0f;

                // && binds tighter than ||, so attachment or a lowered forearm alone turns the
                // hand on. Otherwise the active hand needs slow movement, with forward and turn
                // under 0.5, and moved unset.
                if (leftAttached || ((left && forward < 0.5f && turn < 0.5f && !moved || foreamLDown)))
                {
                    handLActive = true;
                    wl = 1f;
                }

                if (rightAttached || (!left && forward < 0.5f && turn < 0.5f && !moved || foreamRDown ))
                {
                    handRActive = true;
                    wr = 1f;
                }

                // Lerp at 5×dt closes about 8% of the gap per frame at 60 fps, so weights fade
                // over several frames instead of snapping.
                wl = Mathf.Lerp(fullBodyBipedIK.solver.leftHandEffector.positionWeight, wl, 5f * Time.deltaTime);
                fullBodyBipedIK.solver.leftHandEffector.positionWeight = wl;
                fullBodyBipedIK.solver.leftHandEffector.rotationWeight = armWeightRotCurve.Evaluate(wl);
                fullBodyBipedIK.solver.leftArmChain.bendConstraint.weight = goalWeightCurve.Evaluate(wl);

                wr = Mathf.Lerp(fullBodyBipedIK.solver.rightHandEffector.positionWeight, wr, 5f * Time.deltaTime);
                fullBodyBipedIK.solver.rightHandEffector.positionWeight = wr;
                fullBodyBipedIK.solver.rightHandEffector.rotationWeight = armWeightRotCurve.Evaluate(wr);
                fullBodyBipedIK.solver.rightArmChain.bendConstraint.weight = goalWeightCurve.Evaluate(wr);
            }

            PositionGoal();
        }
        else
        {
            // After death, only the client owning bone view 15 checks the ragdoll for stretching.
            if(photonViewBones[15].IsMine)
            CheckCrashRagdoll();
        }
    }

    private void FixedUpdate()
    {
       
        // The aim target and camera keep updating after death. Only Move needs canMove and being
        // alive.
        if (isMine && !levelManager.menuActive)
        {
            if (canMove)
            {
                if (!dead)
                {
                    Move();
                }
            }

            AimTargetMove();
            CameraMove();
        }


        // For the first 0.5 s after death, every copy pushes rBone along the last hit direction
        // with 300 per physics step. rBone is set on remote copies in Start and on any copy by
        // DamageCollision.
        if (dead && deadTime < 0.5f)
        {
            deadTime += Time.deltaTime;

            if (rBone != null)
            {
                rBone.AddForce(dir * 300f);
            }
        }
    }

    private void CheckCrashRagdoll()
    {
        if (!crashRagdoll)
        {
            // A gap above 0.2 between the local positions of bones 15 and 8 counts as a broken
            // ragdoll.
            float distance = Vector3.Distance(bones[15].transform.localPosition, bones[8].transform.localPosition);
            if (distance > 0.2f)
            {
                Debug.Log("Crash Ragdoll : " + distance);
                CrashFix(true);
                crashRagdoll = true;
            }
        }

        // At 60 fps deltaTime is about 0.0167, already over 0.01, so the freeze and the release
        // run in the same call. What remains is the snap back to the stored pose.
        if (crashRagdoll)
        {
            crashTime += Time.deltaTime;

            if (crashTime > 0.01f)
            {
                CrashFix(false);
                crashTime = 0f;
                crashRagdoll = false;
            }
        }
    }

    private void CrashFix(bool enable)
    {
        // While frozen, pickable objects are flagged as having no rigidbody. Releasing sets the
        // flag back.
        foreach (PickableObject p in pickableObjects)
        {
            p.hasRigidbody = !enable;
        }

        int cntObj = -1;

        foreach (Rigidbody bone in bones)
        {
            cntObj++;
            bone.isKinematic = enable;

            // The first bone keeps where it is, and every other bone goes back to its pose from
            // Start relative to its parent.
            if (cntObj != 0)
            {
                bone.transform.localPosition = posBones[cntObj];
                bone.transform.localEulerAngles = rotBones[cntObj];
            }
        }
    }

    private void HandsFollowing()
    {
        // Owner only, because it needs the hand inputs and forearm rigidbodies that remote copies
        // remove.
        foreamLVelocity = foreamLRigidbody.velocity;
        foreamRVelocity = foreamRRigidbody.velocity;

        leftInput.following = false;
        rightInput.following = false;

        distanceFoream = Vector3.Distance(foreamL.transform.position, foreamR.transform.position);

        // The other hand follows when the forearms are farther apart than maxDistanceFoream and
        // the active one moves away vertically, above and rising or below and falling. With 0.6 as
        // the limit, left at y 0.2, right at 0, a gap of 0.7 and upward velocity, the right hand
        // follows.
        if (left)
        {
            if ((foreamL.transform.localPosition.y > foreamR.transform.localPosition.y && distanceFoream > maxDistanceFoream && foreamLVelocity.y > 0) || (foreamL.transform.localPosition.y < foreamR.transform.localPosition.y && distanceFoream > maxDistanceFoream && foreamLVelocity.y < 0))
            {
                rightInput.following = true;
            }
        }
        else
        {
            if ((foreamR.transform.localPosition.y > foreamL.transform.localPosition.y && distanceFoream > maxDistanceFoream && foreamRVelocity.y > 0) || (foreamR.transform.localPosition.y < foreamL.transform.localPosition.y && distanceFoream > maxDistanceFoream && foreamRVelocity.y < 0))
            {
                leftInput.following = true;
            }
        }
    }

    private void ChangingActiveHand()
    {
        left = !left;
        // Only the active hand's input takes controls, so a swap also hands over control.
        leftInput.ControlsEnabled = left;
        rightInput.ControlsEnabled = !left;

        if (left)
        {
            currentTarget = foreamL;
            curOffset = leftOffset;
        }
        else
        {
            currentTarget = foreamR;
            curOffset = rightOffset;
        }
    }

    private void PositionGoal()
    {
        // Each elbow goal comes from its forearm. X and Y go through curves, and Z sits 0.2
        // behind, clamped to -0.3..1. A local z of 0.05 gives -0.15, and -0.5 gives -0.7, clamped
        // to -0.3.
        Vector3 posL = Vector3.zero;
        posL.x = goalLCurveX.Evaluate(foreamL.transform.localPosition.x);
        posL.y = goalCurveY.Evaluate(foreamL.transform.localPosition.y);
        posL.z = foreamL.transform.localPosition.z - 0.2f;
        posL.z = Mathf.Clamp(posL.z, -0.3f, 1f);
        goalL.transform.localPosition = posL;

        Vector3 posR = Vector3.zero;
        posR.x = goalRCurveX.Evaluate(foreamR.transform.localPosition.x);
        posR.y = goalCurveY.Evaluate(foreamR.transform.localPosition.y);
        posR.z = foreamR.transform.localPosition.z - 0.2f;
        posR.z = Mathf.Clamp(posR.z, -0.3f, 1f);
        goalR.transform.localPosition = posR;
    }

    private void Move()
    {
        // While the head is being rotated, moving keeps its last value, so head look does not stop
        // or start the walk state.
        if (!headRotate)
        {
            if (Mathf.Abs(x) > 0.1f || Mathf.Abs(y) > 0.1f)
            {
                moved = true;
                moving = true;
            }
            else
            {
                moving = false;
            }
        }

        // Mouse X turns the whole body whenever the player is moving or has moved, unless the
        // middle mouse button is held for head look.
        if (moving && !headRotate || moved && !headRotate)
        {
            RotateY();
        }

        run = 1;

        // Sprinting needs forward input, Shift, ground, enough energy and not being in water.
        // Otherwise speed eases back to 1.
        if (y > 0f && Input.GetKey(KeyCode.LeftShift) && isGrounded && canRun && !playerSnapshots.inWater)
        {
            speedRun = Mathf.Lerp(speedRun, 2f, 3f * Time.deltaTime);
            run = 2;
        }
        else
        {
            speedRun = Mathf.Lerp(speedRun, 1f, 3f * Time.deltaTime);
        }

        // Only forward motion is scaled by speedRun. With speedWalk 2.5, full forward at speedRun
        // 2 gives 5 units/s, and full strafe gives 2.5.
        Vector3 dirForwardBack = transform.forward * y * speedRun;
        Vector3 dirLeftRight = transform.right * x;
        Vector3 finalDir = dirForwardBack + dirLeftRight;

        moveDirection.x = finalDir.x * speedWalk;
        moveDirection.z = finalDir.z * speedWalk;

        // On the ground, a constant downward speed keeps the controller pressed to the floor, and
        // a latched jump replaces it with jumpSpeed. In the air, Physics.gravity builds up in y
        // each step, while x and z are set fresh.
        if (characterController.isGrounded)
        {
            moveDirection.y = -gravity;

            if (jump)
            {
                moveDirection.y = jumpSpeed;
                jump = false;
                jumping = true;
            }
        }
        else
        {
            moveDirection = moveDirection + Physics.gravity * Time.fixedDeltaTime;
        }

        // CharacterController.Move takes a displacement, so the velocity is scaled by the fixed
        // step.
        characterController.Move(moveDirection * Time.fixedDeltaTime);
    }

    private void AimTargetMove()
    {
        // invertYAxis multiplies the sensitivity for both mouse axes here.
        float sens = sensitivityAim * sensitivityRotateHead * invertYAxis;

        xAim = Mathf.Clamp(aimTarget.transform.localPosition.x + Input.GetAxis("Mouse X") * sens, -1, 1f);
        // Vertical aim is limited to 0 up to 0.75 above the camera's local height, so it drops
        // when crouching.
        yAim = Mathf.Clamp(aimTarget.transform.localPosition.y + Input.GetAxis("Mouse Y") * sens, 0, 0.75f + cam.transform.localPosition.y);

        bool rot = false;

        // While moving, mouse X is dropped. Only Y applies, then x eases to 0 and z to 0.7, or
        // 0.85 with a forearm down.
        if (moving || moved)
        {
            aimTarget.transform.localPosition = new Vector3(aimTarget.transform.localPosition.x, yAim, aimTarget.transform.localPosition.z);

            float z = 0.7f;

            if (foreamLDown || foreamRDown)
            {
                z = 0.85f;
            }

            Vector3 refreshY = new Vector3(0f, aimTarget.transform.localPosition.y, z);
            aimTarget.transform.localPosition = Vector3.Lerp(aimTarget.transform.localPosition, refreshY, aimPosDamp * Time.deltaTime);

            rot = true;
        }

        // Order decides: head look sets the target directly with z kept in 0.3..1, R eases it to
        // centre at height 1.5, and crouch eases it down to 0.4.
        if (headRotate && !resetPose && !crouch)
        {
            float zAim = Mathf.Clamp(aimTarget.transform.localPosition.z, 0.3f, 1f);
            aimTarget.transform.localPosition = new Vector3(xAim, yAim, zAim);
        }
        else if (resetPose)
        {
            Vector3 refresh = new Vector3(0f, 1.5f, aimTarget.transform.localPosition.z);
            aimTarget.transform.localPosition = Vector3.Lerp(aimTarget.transform.localPosition, refresh, 4f * Time.deltaTime);
        }
        else if (crouch)
        {
            Vector3 refreshCrouch = new Vector3(0f, 0.4f, aimTarget.transform.localPosition.z);
            aimTarget.transform.localPosition = Vector3.Lerp(aimTarget.transform.localPosition, refreshCrouch, 3f * Time.deltaTime);
        }

        // A final clamp limits every branch. With the camera at local y 0.6 the ceiling is 1.35,
        // so the 1.5 reset height is capped there.
        float yClmp = Mathf.Clamp(aimTarget.transform.localPosition.y, 0f, 0.75f + cam.transform.localPosition.y);
        aimTarget.transform.localPosition = new Vector3(aimTarget.transform.localPosition.x, yClmp, aimTarget.transform.localPosition.z);

        // The aim follows the active hand only when nothing else drove it this step. It moves only
        // while farther than 0.2 from the hand, and its speed drifts toward 3 when far and 0.5
        // when near.
        if (looksAtHands && !rot && !headRotate && !resetPose)
        {
            Vector3 targetAim = currentTarget.transform.position - currentTarget.transform.forward * aimTargetDistance + currentTarget.transform.up * aimTargetHeight;

            float distance = Vector3.Distance(aimTarget.transform.position, currentTarget.transform.position);

            float dampLower = 0.5f;

            if (distance > 0.2f)
            {
                dampLower = 3f;
            }

            // The 0.1×dt factor makes damp change very slowly, so follow speed builds over seconds
            // rather than frames.
            damp = Mathf.Lerp(damp, dampLower, 0.1f * Time.deltaTime);

            if (distance > 0.2f)
            {
                aimTarget.transform.position = Vector3.Lerp(aimTarget.transform.position, targetAim, damp * Time.deltaTime);
            }
        }
    }

    private void CameraMove()
    {
        // Position and rotation ease toward the head at separate rates. Dead raises both rates so
        // the camera snaps.
        Vector3 targetPos = head.transform.position - head.transform.forward * camDistance + head.transform.up * camHeight;
        cam.transform.position = Vector3.Lerp(cam.transform.position, targetPos, camPosDamp * Time.deltaTime);

        Quaternion targetRot = head.transform.rotation;
        cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, targetRot, camRotDamp * Time.deltaTime);
    }

    private void RotateY()
    {
        float sens = sensitivityY * sensitivityRotateHead;

        // Only yaw changes. Pitch and roll of the root stay as they are.
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sens, transform.localEulerAngles.z);
    }

    private void SkinnedMeshHead(Material materialHead)
    {
        // Renderer.materials returns an array, so changes take effect only when the array is
        // assigned back. The mesh needs at least six material slots.
        Material[] materials = skinnedMesh.materials;
        materials[0] = materialHead;
        materials[5] = materialHead;
        skinnedMesh.materials = materials;
    }

    public void UpdateHelth(float _health)
    {
        // Relies on status, which Start sets only on the owner. Anything under 1 after clamping,
        // for example 0.5, counts as death and kills the player on every client.
        health = Mathf.Clamp(health + _health, 0f, 100);
        status.UpdateHelth(health);

        if (health < 1f)
        {
            photonView.RPC("Dead", RpcTarget.All);
        }
    }

    public void UpdateEnergy(float _energy)
    {
        // Changes only the stored value. The Status display is updated in the next LateUpdate.
        energy = Mathf.Clamp(energy + _energy, 0f, 100);
    }

    public void DamageCollisionLocal(Vector3 _dir, Vector3 point, int boneIndex, float _force, float _damage)
    {
        // Sends the hit to every client so the hit reaction and sound play on all copies.
        photonView.RPC("DamageCollision", RpcTarget.All, _dir, point, boneIndex, _force, _damage);
    }

    [PunRPC]
    public void DamageCollision(Vector3 _dir, Vector3 point, int boneIndex, float _force, float damage)
    {
        // An index outside the bones array drops the whole hit, sound included.
        if (bones == null || boneIndex < 0 || boneIndex >= bones.Length)
        {
            return;
        }

        PlaySoundDamage();

        dir = _dir;
        rBone = bones[boneIndex];
        forceCollision = _force;
        Collider colBone = rBone.gameObject.GetComponent<Collider>();
        hitReaction.Hit(colBone, dir * forceCollision, point);

        // Only the owner changes health. Here death needs health to reach exactly 0 after
        // clamping.
        if (isMine)
        {
            health = Mathf.Clamp(health + damage, 0, 100);

            if (health <= 0f)
            {
                photonView.RPC("Dead", RpcTarget.All);
            }
        }
    }


    public void PlaySoundDamage()
    {
        // The int form of Random.Range excludes the upper bound, so any clip from 0 to Length-1
        // can play. An empty array makes the lookup throw.
        AudioClip audio = damageClips[UnityEngine.Random.Range(0, damageClips.Length)];
        audioSource.PlayOneShot(audio);
    }

    public void PlaySoundHunger()
    {
        AudioClip audio = hungerClips[UnityEngine.Random.Range(0, hungerClips.Length)];
        audioSource.PlayOneShot(audio);
    }

    public void PlaySoundCold()
    {
        AudioClip audio = coldClips[UnityEngine.Random.Range(0, coldClips.Length)];
        audioSource.PlayOneShot(audio);
    }

    public void PlaySoundThirst()
    {
        AudioClip audio = thirstClips[UnityEngine.Random.Range(0, thirstClips.Length)];
        audioSource.PlayOneShot(audio);
    }

    [PunRPC]
    public void Dead()
    {
        // Runs on every client through the RPC, or locally from OnPlayerLeftRoom. Clearing the tag
        // stops tag-based lookups from matching the body.
        dead = true;
        Debug.Log("Dead");
        tag = "Untagged";

        nicknameCanvas.SetActive(false);

        Destroy(characterFootstep);
        Destroy(playerEat);

        hands.SetActive(false);
        Destroy(lookAtIK);
        Destroy(trigger);
        Destroy(hitReaction);

        // Turning off animation, IK and the controller hands the pose over to the bone
        // rigidbodies.
        animator.enabled = false;
        fullBodyBipedIK.enabled = false;
        characterController.enabled = false;

        foreach (Component component in lipComponents)
        {
            Destroy(component);
        }

        foreach (Collider collider in colliders)
        {
            collider.enabled = true;
        }

        // Each bone becomes a physics body and gets a PickableObject, and the list is what
        // CrashFix toggles later.
        foreach (Rigidbody rigidbody in bones)
        {
            rigidbody.isKinematic = false;

            pickableObjects.Add(rigidbody.transform.gameObject.AddComponent<PickableObject>());
        }

        // Only the owner publishes dead = true, mutes voice and turns on bone sync, so its ragdoll
        // reaches the other clients.
        if (isMine)
        {
            Hashtable value = new Hashtable() { { "dead", dead } };
            PhotonNetwork.LocalPlayer.SetCustomProperties(value);
            voiceBroadcastTrigger.IsMuted = true;

            foreach (PhotonView pb in photonViewBones)
            {
                pb.Synchronization = ViewSynchronization.UnreliableOnChange;
            }

            // At a 0.02 s step, 100×dt is 2, and Lerp and Slerp cap t at 1, so the aim target and
            // camera jump straight to their targets.
            aimPosDamp = 100f;
            camPosDamp = 100f;
            camRotDamp = 100f;
        }
    }
}
