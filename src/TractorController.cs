/*
 * Runs a networked tractor that starts once its kickstarter has spun fast enough for long enough,
 * then drives for a short time when a gear is chosen. The kickstarter owner detects the start in
 * Kickstarter and broadcasts TractorStarted. The tractor owner then broadcasts TractorMove once
 * the gear is non-zero. TractorMove enables the wheel colliders, applies torque, frees the
 * kickstarter and starts a 4-second timer. Either that timer or the garage gate trigger leads to
 * TractorCrash, which plays the stop sound and freezes the body 1.5 s later. The flags
 * tractorStarted, tractorMove and tractorCrashed gate each stage, and AttachWheel decides which
 * rear-right wheel settings TractorMove uses.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using System.Linq;

public class TractorController : MonoBehaviour
{

    [Header("Tractor")]
    public GameObject BR_WheelMesh;
    public GameObject steeringWheelMesh;
    public Transform steeringWheel;
    public HingeJoint steeringWheelJoint;
    public Transform centerMass;
    public Transform centerMassUncentered;
    /// <summary>
    /// Checked by Update, the gate trigger and the move timer; once true, Update stops steering the
    /// wheels and sending RPCs.
    /// </summary>
    public bool tractorCrashed;
    public GameObject triggers;
    public GameObject triggerDamageF;
    public GameObject triggerDamageB;

    [Header("Wheels")]
    public AnimationCurve angleSteeringWheel;
    public Transform FL_MeshRoot, FR_MeshRoot;
    public Transform FL_Mesh, FR_Mesh, BL_Mesh, BR_Mesh;
    public WheelCollider FL_Wheel, FR_Wheel, BL_Wheel, BR_Wheel;

    /// <summary>
    /// Set by AttachWheel; TractorMove reads it to pick the rear-right wheel radius, its torque and
    /// the centre of mass.
    /// </summary>
    private bool wheelActivate;

    [Header("Kickstarter")]
    public Rigidbody kickstarterRigidbody;
    public PhotonView kickstarterPhotonView;
    float kickstarterPower;
    /// <summary>
    /// Compared with the kickstarter body's angular velocity about its z axis, so it is a spin rate
    /// in radians per second.
    /// </summary>
    public float kickstarterMinTorque;
    public float timeStartTractor;
    float time;
    bool tractorStarted;

    [Header("Remove Kickstarter")]
    public GameObject pickableKickStarter;
    public GameObject pickableKickStarterCollider;
    public HingeJoint kickstarterJoint;
    public SoundVelocity kickstarterSoundVelocity;

    [Header("LeverGear")]
    public int leverGearState;

    [Header("LeverSwitcher")]
    public LeverSwitcher leverSwitcher;

    [Header("Sounds")]
    public GameObject soundStarted;
    public GameObject soundMove;
    public GameObject soundStop;

    [Header("")]
    public UnityEngine.Rendering.HighDefinition.HDAdditionalLightData hDAdditionalLightData;

    /// <summary>
    /// Base motor torque, multiplied by the gear state; with the default -100 and gear 1, the left
    /// rear wheel gets -100.
    /// </summary>
    public float speed = -100f;
    /// <summary>
    /// Once true, further gear changes are ignored and TractorMove is not sent again.
    /// </summary>
    private bool tractorMove;

    PhotonView photonView;
    Rigidbody r;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (!tractorCrashed)
        {
            // Only the client that owns the kickstarter's view measures its spin, so one client
            // detects the start and broadcasts it.
            if (!tractorStarted && kickstarterPhotonView.IsMine)
                Kickstarter();
            if (!tractorCrashed)
                RotateWheels();

            if (!tractorMove && tractorStarted && leverGearState != 0 && photonView.IsMine)
            {
                // The flag is also set here so the following frames do not send the RPC again.
                photonView.RPC("TractorMove", RpcTarget.All, leverGearState);
                tractorMove = true;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!tractorCrashed && other.tag == "GarageGate")
        {
            // Only the owner reacts to the gate; it broadcasts the crash and marks itself crashed
            // at once, so later gate hits are ignored.
            if (photonView.IsMine)
            {
                photonView.RPC("TractorCrash", RpcTarget.All);
                tractorCrashed = true;
            }
        }
    }

    void RotateWheels()
    {
        // https://answers.unity.com/questions/1229835/question-about-ackermann-steering-wheels-whether-s.html
        float tempAngle = 0;
        var steeringWheetLocalEulerAngles = steeringWheel.transform.localEulerAngles;
        var steeringWheelY = steeringWheetLocalEulerAngles.y;

        if (Vector3.Dot(transform.up, Vector3.up) >= 0)
        {
            if (steeringWheetLocalEulerAngles.x >= 0 && steeringWheetLocalEulerAngles.x < 90)
                tempAngle = steeringWheetLocalEulerAngles.x;
            if (steeringWheetLocalEulerAngles.x >= 270 && steeringWheetLocalEulerAngles.x < 360)
                tempAngle = steeringWheetLocalEulerAngles.x;
        }
        if (Vector3.Dot(transform.up, Vector3.up) < 0)
        {
            if (steeringWheetLocalEulerAngles.x >= 0 && steeringWheetLocalEulerAngles.x < 180)
                tempAngle = steeringWheetLocalEulerAngles.x;
            if (steeringWheetLocalEulerAngles.x >= 270 && steeringWheetLocalEulerAngles.x < 360)
                tempAngle = steeringWheetLocalEulerAngles.x;
        }
        // Euler yaw comes back in the range 0 to 360; values above 180 are shifted down, so 350
        // becomes -10 before the curve lookup.
        if (steeringWheelY > 180)
            steeringWheelY = steeringWheelY - 360;
        var angle = steeringWheetLocalEulerAngles.z;

        // Physx->Colliders->Wheel Collider->Steering Angle (Выше единицы=норма)
        FL_Wheel.steerAngle = FR_Wheel.steerAngle = steeringWheelY = angleSteeringWheel.Evaluate(Mathf.Round(steeringWheelY));

        // Меняет угол самого меша(ов)
        FL_MeshRoot.localEulerAngles = FR_MeshRoot.localEulerAngles = new Vector3(0, steeringWheelY, 0);

        // Converts rpm into degrees for this frame: rpm / 60 gives turns per second, times 360
        // gives degrees, times frame time; 60 rpm at 0.02 s turns 7.2 degrees.
        FL_Mesh.Rotate(FL_Wheel.rpm / 60 * 360 * Time.deltaTime, 0, 0, Space.Self);
        FR_Mesh.Rotate(FR_Wheel.rpm / 60 * 360 * Time.deltaTime, 0, 0, Space.Self);
        BL_Mesh.Rotate(BL_Wheel.rpm / 60 * 360 * Time.deltaTime, 0, 0, Space.Self);
        BR_Mesh.Rotate(BR_Wheel.rpm / 60 * 360 * Time.deltaTime, 0, 0, Space.Self);
    }

    public void Kickstarter()
    {
        // The spin must stay above the threshold without a break; any frame below it resets the
        // timer to 0, so timeStartTractor = 1 needs more than one second of steady spin.
        if (kickstarterRigidbody.angularVelocity.z > kickstarterMinTorque)
        {
            time += Time.deltaTime;

            if (time > timeStartTractor)
            {
                photonView.RPC("TractorStarted", RpcTarget.All);
                // Setting this stops Update from calling Kickstarter again.
                tractorStarted = true;
            }
        }
        else
        {
            time = 0;
        }
    }

    /// <summary>
    /// Shows the rear-right wheel mesh and sets wheelActivate, so TractorMove uses the full-size
    /// wheel settings.
    /// </summary>
    [PunRPC]
    public void AttachWheel(bool state)
    {
        print("AttachWheel");
        BR_WheelMesh.SetActive(true);
        wheelActivate = true;
    }

    [PunRPC]
    public void AttachSteeringWheel(bool state)
    {
        steeringWheelJoint.useMotor = false;
        steeringWheelMesh.SetActive(true);
    }

    [PunRPC]
    public void LeverSwitched(int stateCurrent)
    {
        // Gear changes are accepted only until the tractor moves, so the torque set in TractorMove
        // stays fixed for the run.
        if (!tractorMove)
        {
            Debug.Log(gameObject.name + ": State " + stateCurrent);
            leverGearState = stateCurrent;
        }
    }

    [PunRPC]
    public void TractorStarted()
    {
        tractorStarted = true;
        soundStarted.SetActive(true);
    }

    [PunRPC]
    public void TractorMove(int state)
    {
        soundStarted.SetActive(false);
        soundMove.SetActive(true);
        triggers.SetActive(false);

        FL_Wheel.enabled = true;
        FR_Wheel.enabled = true;
        BL_Wheel.enabled = true;
        BR_Wheel.enabled = true;
        DestroyKickstarter();
        leverSwitcher.Deactivate();
        tractorMove = true;
        r.isKinematic = false;

        var speedTractorR = speed;
        // Without the attached wheel, the rear-right collider shrinks to 0.3 and its torque
        // becomes speed * -0.3: with speed -100 and gear 1 it gets +30, while the left wheel gets
        // -100.
        if (!wheelActivate)
        {
            BR_Wheel.radius = 0.3F;
            speedTractorR = speed * -0.3F;
            r.centerOfMass = centerMassUncentered.localPosition;
        }
        else
        {
            BR_Wheel.radius = 0.73F;
            r.centerOfMass = centerMass.localPosition;
        }
        BL_Wheel.motorTorque = speed * leverGearState;
        BR_Wheel.motorTorque = speedTractorR * leverGearState;

        if (leverGearState > 0)
            triggerDamageF.SetActive(true);
        else
            triggerDamageB.SetActive(true);

        // Stops the tractor after 4 seconds unless it has already crashed.
        StartCoroutine(MoveTimer());
    }

    /// <summary>
    /// Removes the kickstarter joint and sound component, swaps the pickable object for its
    /// collider object, and unparents the kickstarter body so it stays in the world on its own.
    /// </summary>
    void DestroyKickstarter()
    {
        Destroy(kickstarterJoint);
        Destroy(kickstarterSoundVelocity);
        pickableKickStarter.SetActive(false);
        pickableKickStarterCollider.SetActive(true);
        kickstarterRigidbody.transform.SetParent(null);
    }

    IEnumerator MoveTimer()
    {
        yield return new WaitForSeconds(4);
        if (!tractorCrashed)
            TractorCrash();
    }

    [PunRPC]
    public void TractorCrash()
    {
        soundMove.SetActive(false);
        soundStop.SetActive(true);

        StartCoroutine(TractorCrashed());
    }

    IEnumerator TractorCrashed()
    {
        // After DestroyKickstarter has run, Unity compares the destroyed joint equal to null, so
        // the detach is skipped the second time.
        if (kickstarterJoint != null)
            DestroyKickstarter();

        yield return new WaitForSeconds(1.5f);

        // Asks the HDRP light to render its shadow map again once the tractor has come to rest.
        hDAdditionalLightData.RequestShadowMapRendering();

        tractorCrashed = true;
        r.isKinematic = true;
        soundStarted.SetActive(false);
        triggerDamageF.SetActive(false);
        triggerDamageB.SetActive(false);

        // Only the owner zeroes the torque; the kinematic body already holds the tractor still on
        // every client.
        if (photonView.IsMine)
            BL_Wheel.motorTorque = BR_Wheel.motorTorque = 0;
    }
}
