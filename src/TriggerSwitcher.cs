/*
 * A touch toggle: when a collider tagged tagTrigger (Finger by default) enters on the owning
 * client, it broadcasts LeverSwitched with the opposite of state. Every client stores the new
 * state and plays a sound. The master client forwards the state to the target view, inverted when
 * flip is set, and with once set the component removes itself after the first switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;

public class TriggerSwitcher : MonoBehaviour
{
    public bool once;

    [Header("Parametrs Target")]
    public PhotonView photonViewTarget;
    public string eventTarget;

    [Header("State")]
    public bool state;
    public bool flip;

    PhotonView photonView;

    public string tagTrigger = "Finger";

    AudioSource audioSource;

    bool triggerActive = true;
    void Start()
    {
        photonView = GetComponent<PhotonView>();

        audioSource = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggerActive == true && photonView.IsMine)
        {
            if (tagTrigger == other.tag)
            {
                StartCoroutine(TriggerDeactivated());
                // The 0.2 second lockout stops a single touch from toggling the switch twice.
                photonView.RPC("LeverSwitched", RpcTarget.All, !state);
            }
        }
    }

    IEnumerator TriggerDeactivated()
    {
        triggerActive = false;
        yield return new WaitForSeconds(0.2f);
        triggerActive = true;
    }

    [PunRPC]
    public void LeverSwitched(bool state)
    {
        this.state = state;

        audioSource.Play();

        if (eventTarget != "" && PhotonNetwork.IsMasterClient)
        {
            if (flip == true) state = !state;
            photonViewTarget.RPC(eventTarget, RpcTarget.All, state);
        }

        if (once == true) Destroy (this);
    }
}
