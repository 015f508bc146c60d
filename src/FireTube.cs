/*
 * A player entering the trigger on the owning client sends one RPC to all clients. Each client
 * then runs the same coroutine chain: wait timeStart seconds, play the animation, then replay it
 * every timeRestart seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(PhotonView))]
public class FireTube : MonoBehaviour
{
    private PhotonView photonView;

    public float timeStart = 5f;
    public float timeRestart = 30f;

    private bool activated = false;
    
    private Animation anim;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        anim = GetComponent<Animation>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // activated only blocks new triggers once the RPC has arrived, and only the owner sends
        // it.
        if (!activated && other.tag == "Player" && photonView.IsMine) {
            photonView.RPC("Activation", RpcTarget.All);
        }
    }

    [PunRPC]
    public void Activation()
    {
        activated = true;

        StartCoroutine(WaitStart());
    }

    IEnumerator InstantiateFire()
    {
        anim.Play();
        yield return new WaitForSeconds(timeRestart);
        // The coroutine restarts itself instead of looping. With the defaults the animation starts
        // at 5 s, 35 s, 65 s and so on, until the object is disabled or destroyed.
        StartCoroutine(InstantiateFire());
    }

    IEnumerator WaitStart()
    {
        yield return new WaitForSeconds(timeStart);
        StartCoroutine(InstantiateFire());
    }
}
