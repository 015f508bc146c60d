// Stand-in for HandPhysicsController (HandPhysics asset): bends the fingers and holds a rigidbody the bending fingers touch.
using HandPhysicsExtenstions;
using UnityEngine;

public class HandPhysicsController : MonoBehaviour
{
    public HandParts Parts;
    public FingersConfig Fingers = new FingersConfig();
    public HandPhysicsStandaloneInput handInput;
    public PlayerController playerController;
    public float sensitivityMovementHands = 1f;
    public float sensitivityRotateHands = 1f;
    public bool attached;
    [System.NonSerialized] public AttachedObject attachedObject;
    // The held body, and the one the game let go (AttachedObject.Detach) during this bend, which the fingers don't retake.
    Rigidbody held, letGo;

    public bool IsBending
    {
        get
        {
            foreach (var f in Parts.Fingers)
                if (f != null && f.IsBending) return true;
            return false;
        }
    }

    // Links the parts to this hand; again at Start, for hands whose parts are set after AddComponent.
    void Awake()
    {
        if (Parts.Fingers == null) Parts.Fingers = new Finger[0];
        foreach (var part in Parts.GetAll())
            if (part != null) part.Controller = this;
    }

    void Start()
    {
        Awake();
    }

    public void StartBendFingers()
    {
        foreach (var f in Parts.Fingers)
            if (f != null) f.IsBending = true;
    }

    public void StopBendFingers()
    {
        foreach (var f in Parts.Fingers)
            if (f != null) f.IsBending = false;
        if (attached) OnObjectDetached();
    }

    // The ObjectDetached callback: the joint broke, the object went away or the hand let go.
    void OnObjectDetached()
    {
        var ao = attachedObject;
        attachedObject = null;
        attached = false;
        if (ao != null) ao.Detach();
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        foreach (var f in Parts.Fingers)
            if (f != null) f.Step(Fingers.RotationMode == FingerRotationMode.Instant ? 1f : Fingers.BendSpeed * dt);
        if (!IsBending) letGo = null;
        if (attached && attachedObject == null) { attached = false; letGo = held; }
        if (attached || !IsBending) return;
        foreach (var f in Parts.Fingers)
        {
            if (f == null) continue;
            foreach (var part in f.Parts)
            {
                if (part == null) continue;
                part.TouchingObjects.RemoveAll(r => r == null);
                foreach (var rb in part.TouchingObjects)
                    if (Grab(rb)) return;
            }
        }
    }

    bool Grab(Rigidbody rb)
    {
        if (rb == letGo) return false;
        var ao = rb.GetComponent<AttachedObject>();
        if (ao != null && ao.Controller != null && ao.Controller != this) return false;
        if (ao == null) ao = rb.gameObject.AddComponent<AttachedObject>();
        if (handInput == null) handInput = GetComponent<HandPhysicsStandaloneInput>();
        if (playerController == null) playerController = GetComponentInParent<PlayerController>();
        ao.handInput = handInput;
        ao.playerController = playerController;
        ao.Attach(this, OnObjectDetached);
        attachedObject = ao;
        held = rb;
        attached = true;
        return true;
    }
}
