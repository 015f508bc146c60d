/*
 * Marks a networked object as grabbable and lets only the Photon owner simulate its Rigidbody;
 * other clients hold it kinematic and gravity-free so local physics does not fight received state.
 */
using Photon.Pun;
using UnityEngine;

namespace HandPhysicsExtenstions {
    public class PickableObject : MonoBehaviour {
        public bool Pickable = true;
        public bool hasRigidbody;
        private PhotonView photonView;
        public Rigidbody rb;


        void Awake() {
            photonView = GetComponent<PhotonView>();
            rb = GetComponent<Rigidbody>();
            // Fixed ownership transfer leaves hasRigidbody false, so LateUpdate never touches that
            // body.
            if (rb != null && photonView.OwnershipTransfer != OwnershipOption.Fixed) {
                hasRigidbody = true;
            }
        }

        private void LateUpdate() {
            if (hasRigidbody && photonView.Synchronization != ViewSynchronization.Off) {
                if (!photonView.IsMine) {
                    rb.isKinematic = true;
                    rb.useGravity = false;
                }
                else {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                }
            }
        } 

        [PunRPC]
        public void AddRigidbody() {
            // Other clients receive this RPC to mirror a Rigidbody the grabbing client added at
            // runtime.
            rb = gameObject.AddComponent<Rigidbody>();
            hasRigidbody = true;
        }
    }
}
