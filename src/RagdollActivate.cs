/*
 * Turns a hierarchy into a networked, grabbable ragdoll. Activate records each child PhotonView
 * with its rest pose, rigidbody and collider, then adds grab and ownership components. After that,
 * the owner of bone 0 checks each LateUpdate whether two chosen bones have drifted apart. If so,
 * CrashFix snaps bones back to rest kinematically for about 0.1 s and then restores physics.
 */
using UnityEngine;
using Photon.Pun;
using System;
using HandPhysicsExtenstions;

public class RagdollActivate : MonoBehaviour
{
    public bool activate;

    public Bone[] bones;

    public int[] checkBones; 
    
    private bool crashRagdoll = false;

    private float crashTime = 0f;
    
    private bool activated = false;

    // Start is called before the first frame update
    void Start()
    {
        if (activate)
            Activate();
    }

    private void LateUpdate()
    {
        // Only the client owning the first bone runs the check.
        if(activated && checkBones.Length > 0 && bones[0].photonView.IsMine) {
            CheckCrashRagdoll();
        }
    }

    public void Activate()
    {
        PhotonView[] photonViews = GetComponentsInChildren<PhotonView>();

        // The inspector array is replaced. Indices follow GetComponentsInChildren order, which
        // includes this object, so checkBones and the 21 below refer to that order.
        bones = new Bone[photonViews.Length];

        for (int i = 0; i < bones.Length; i++) {
            bones[i] = new Bone();
        }

        int ind = 0;

        foreach (PhotonView photonView in photonViews) {
            bones[ind].photonView = photonView;
            bones[ind].pos = photonView.transform.localPosition;
            bones[ind].rot = photonView.transform.localEulerAngles;
            bones[ind].rigidbody = photonView.GetComponent<Rigidbody>();
            bones[ind].collider = photonView.GetComponent<Collider>();

            ind++;
        }

        foreach(var bone in bones) {
            
            bone.collider.enabled = true;

            bone.pickableObject = bone.photonView.transform.gameObject.AddComponent(typeof(PickableObject)) as PickableObject;
            // UnreliableOnChange sends state only when the bone moves, over the unreliable
            // channel.
            bone.photonView.Synchronization = ViewSynchronization.UnreliableOnChange;

            // Each bone receives the whole view array, so touching any bone requests ownership of
            // all of them.
            bone.photonView.transform.gameObject.AddComponent<RequestOwnershipObject>().photonViewTargets = photonViews;
        }

        activated = true;
    }

    void CheckCrashRagdoll()
    {
        if (!crashRagdoll) {
            // Local positions of the two check bones are compared. At 0.25 apart the threshold of
            // 0.2 is passed and the fix starts.
            float dist = Vector3.Distance(bones[checkBones[0]].collider.transform.localPosition, bones[checkBones[1]].collider.transform.localPosition);
            if (dist > 0.2f) {
                Debug.Log("Crash Ragdoll : " + dist);
                CrashFix(true);
                crashRagdoll = true;
            }
        }

        // The fix holds until more than 0.1 s has accumulated, then physics resumes and checking
        // restarts.
        if (crashRagdoll) {
            crashTime += Time.deltaTime;
            if (crashTime > 0.1f) {
                CrashFix(false);
                crashTime = 0f;
                crashRagdoll = false;
            }
        }
    }

    void CrashFix(bool enable) {
        Debug.Log("CrashFix");

        int ind = -1;
        foreach(var bone in bones) {
            ind++;
            // Bone 0 is skipped, so the root keeps its physics and position.
            if (ind == 0) continue;
            // hasRigidbody is set opposite to kinematic: off while the pose is frozen, back on
            // after.
            bone.pickableObject.hasRigidbody = !enable;

            bone.rigidbody.isKinematic = enable;

            // Bone 21 in the gathered order keeps its current position and rotation.
            if (ind != 21) {
                bone.collider.transform.localPosition = bone.pos;
                bone.collider.transform.localEulerAngles = bone.rot;
            }
        }

        return;
    }

    /// <summary>
    /// Serializable so the bone records show in the inspector.
    /// </summary>
    [Serializable]
    public class Bone
    {
        public PhotonView photonView;
        public Vector3 pos;
        public Vector3 rot;
        public Rigidbody rigidbody;
        public Collider collider;
        public PickableObject pickableObject;
    }
}
