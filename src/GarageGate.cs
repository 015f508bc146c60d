/*
 * When a Tractor-tagged collider enters the trigger on the owner, every client plays the sound and
 * makes each bone non-kinematic, so the gate collapses under physics.
 */
using UnityEngine;
using Photon.Pun;

public class GarageGate : MonoBehaviour
{
    private PhotonView photonView;

    private bool activated = false;

    public Rigidbody[] bones;

    private AudioSource audioSource;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        audioSource = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other) {
        if(!activated && other.tag == "Tractor" && photonView.IsMine) {
            photonView.RPC("Activation", RpcTarget.All, 0);
            // The flag is set locally right away, so a second entry before the RPC returns sends
            // nothing.
            activated = true;
        }
    }

    [PunRPC]
    public void Activation(int inf)
    {
        activated = true;

        audioSource.Play();

        foreach (Rigidbody bone in bones) {
            bone.isKinematic = false;
        }
    }
}
