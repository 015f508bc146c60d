using System;
using UnityEngine;

namespace HandPhysicsExtenstions
{
    /// <summary>
    /// Attach to each finger part game object
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(Rigidbody))]
    public class FingerPartTrigger : MonoBehaviour
	{
        /// <summary>
        /// Assigned from outside this class. Until it is set, OnTriggerEnter ignores every contact.
        /// </summary>
        public FingerPart ParentFingerPart { get; internal set; }

        private void OnTriggerEnter(Collider col) {
            if (col.GetComponent<FingerPartTrigger>() || col.GetComponent<HandPart>()) 
                return; // if colliding with another finger or hand, return don't do anything
            if (!ParentFingerPart) return; // check to make sure the defining script exists
            // This test only looks at the touched collider itself, so with the flag on, a child
            // collider of a pickable object is rejected here even though the parent lookup below
            // would find its PickableObject.
            if (ParentFingerPart.Controller.Fingers.AttachPickableOnly && !col.GetComponent<PickableObject>()) 
                return; // if AttachPickableOnly is true but doesn't find a PickableObject, don't do anything

            // Layer 2 is Unity's built-in Ignore Raycast layer.
            if(col.gameObject.layer == 2)
            {
                return; // if it collides with something in layer 2, ignore it
            }

            PickableObject pickObj = col.GetComponent<PickableObject>(); // try to find a PickableObject on the current collider we're touching
            if (!pickObj)
            {
                pickObj = col.GetComponentInParent<PickableObject>(); // if we don't find one, try in the parent
                if (!pickObj)
                {
                    return; // if we also can't find one on the parent, return don't do anything
                }
            }
            if (!pickObj.Pickable)
            {
                return;
            }
            Rigidbody rb = pickObj.transform.gameObject.GetComponent<Rigidbody>(); // get rb from pickableObject
            if (!rb) // if there isn't a rigidbody, check if our hand is actually balling it's fist
            {
                // Both Fingers[0] and Fingers[1] must be bending, so this needs at least two
                // fingers configured.
                if (ParentFingerPart.Controller.Parts.Fingers[0].IsBending && ParentFingerPart.Controller.Parts.Fingers[1].IsBending)
                {
                    // The Rigidbody is added locally as kinematic, and the RPC asks other clients
                    // to add their own. Setting hasRigidbody hands control to
                    // PickableObject.LateUpdate, which sets kinematic and gravity from ownership.
                    // The object must have a PhotonView.
                    Rigidbody tempRb = pickObj.transform.gameObject.AddComponent<Rigidbody>();
                    tempRb.isKinematic = true;
                    pickObj.rb = tempRb;
                    pickObj.hasRigidbody = true;
                    pickObj.transform.gameObject.GetComponent<Photon.Pun.PhotonView>().RPC("AddRigidbody", Photon.Pun.RpcTarget.Others, new object[0]);
                    rb = tempRb;
                }
                else // if there's not a rb, and there's not a fist, ignore it
                {
                    return;
                }
            }
            // Each touching collider adds its own entry, so the rb stays listed until the last of its
            // colliders has left.
            ParentFingerPart.TouchingObjects.Add(rb); // add it to the TouchingObjects list
            ParentFingerPart.IsTouchingAnyObject = true;
        }

        /// <summary>
        /// Of the enter filters only the ParentFingerPart check is repeated here. Any pickable
        /// Rigidbody is looked up, and the Contains check makes untracked ones a no-op.
        /// </summary>
        private void OnTriggerExit(Collider col)
        {
            if (!ParentFingerPart) return; // check to make sure the defining script exists
            PickableObject pickObj = col.GetComponent<PickableObject>(); // try to find a PickableObject on the current collider we're touching
            if (!pickObj)
            {
                pickObj = col.GetComponentInParent<PickableObject>(); // if we don't find one, try in the parent
                if (!pickObj)
                {
                    return; // if we also can't find one on the parent, return don't do anything
                }
            }
            Rigidbody rb = pickObj.transform.gameObject.GetComponent<Rigidbody>(); // get rb from pickableObject
            if (!rb) // if there isn't a rigidbody, there is nothing to remove
            {
                return;
            }
            if (!ParentFingerPart.TouchingObjects.Contains(rb)) return; // if that rb isn't in the TouchingObjects list, it doesn't really matter, return
            ParentFingerPart.TouchingObjects.Remove(rb); // if it is, remove it from the defining script
            // The flag is cleared only when the last tracked Rigidbody leaves.
            if (ParentFingerPart.TouchingObjects.Count == 0) ParentFingerPart.IsTouchingAnyObject = false; // if empty, alert defining script to this

        }
    }
}
