/*
 * A trigger button: an object tagged TriggerA entering on the owning client broadcasts Activation.
 * Activation plays a sound on every client and, on the owner only, forwards eventTarget with inf
 * to the target view. Unless once is set, the button re-arms after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class ActivationButton : MonoBehaviour
{
    public bool once;
    [Header("Parametrs Target")]
    public PhotonView photonViewTarget;
    public string eventTarget = "Activation";
    public int inf;

    bool activated;

    PhotonView photonView;

    AudioSource audioSource;
    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        audioSource = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // The flag is set here as well as in Activation, so further overlaps on this client are
        // ignored from this point on.
        if (activated == false && other.tag == "TriggerA" && photonView.IsMine)
        {
            activated = true;
            photonView.RPC("Activation", RpcTarget.All);
        }
    }

    [PunRPC]
    public void Activation()
    {
        activated = true;
        if (once == false)
        {
            StartCoroutine(Deactivated());
        }
        if (audioSource != null) audioSource.Play();
        if (photonView.IsMine)
        {
            photonViewTarget.RPC(eventTarget, RpcTarget.All, inf);
        }
    }

    IEnumerator Deactivated ()
    {
        yield return new WaitForSeconds(0.5f);
        activated = false;
    }
}
