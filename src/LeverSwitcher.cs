/*
 * A networked lever on a hinge joint. When the owning client sees a collider whose tag matches one
 * of the states, it broadcasts LeverSwitched with that state; unless once is set, that collider
 * leaving while the lever is attached broadcasts state 0. LeverSwitched retunes the joint spring
 * for the new state and forwards the state to the target view. With a fuse box linked, forwarding
 * waits for fuseBox.ready, and Update sends the state or 0 as the box becomes ready or not. Each
 * switch is followed by a 0.2 second lockout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;

public class LeverSwitcher : MonoBehaviour
{
    public bool once;
    [System.Serializable]
    public class State
    {
        public int state;
        public string tagTrigger = "TriggerA";

        public float spring = 30;
        public float damper = 5;
        public float targetPosition = 100;
    }

    /// <summary>
    /// State 0 means detached. LeverSwitched uses the spring of the last entry whose state matches
    /// and keeps the joint's current spring if none does.
    /// </summary>
    public State[] states;

    [Header("Parametrs Target")]
    public PhotonView photonViewTarget;
    public string eventTarget;

    [Header("State")]
    public bool attached;
    public int state;

    [Header("FuseBox")]
    public FuseBox fuseBox;
    public bool fuseBoxWaitActivate;
    public bool fuseBoxWaitDeacivate;

    PhotonView photonView;
    Rigidbody r;
    HingeJoint joint;

    AudioSource audioSource;

    bool triggerActive = true;
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();
        joint = GetComponent<HingeJoint>();

        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (fuseBox != null)
        {
            // The two wait flags alternate, so each change of fuseBox.ready sends one event: the
            // state when the box becomes ready, 0 when it stops being ready.
            if (fuseBoxWaitActivate == true && fuseBox.ready == true)
            {
                SendEventTarget(state);
                fuseBoxWaitActivate = false;
                fuseBoxWaitDeacivate = true;
            }

            if (fuseBoxWaitDeacivate == true && fuseBox.ready == false)
            {
                SendEventTarget(0);
                fuseBoxWaitDeacivate = false;
                fuseBoxWaitActivate = true;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggerActive == true && attached == false && photonView.IsMine)
        {
            foreach (State s in states)
            {
                if (s.tagTrigger == other.tag)
                {
                    StartCoroutine(TriggerDeactivated());
                    photonView.RPC("LeverSwitched", RpcTarget.All, s.state);
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (triggerActive == true && once == false && attached == true && photonView.IsMine)
        {
            foreach (State s in states)
            {
                if (s.tagTrigger == other.tag)
                {
                    StartCoroutine(TriggerDeactivated());
                    if (photonView.IsMine)
                    {
                        photonView.RPC("LeverSwitched", RpcTarget.All, 0);
                        attached = false;
                    }
                }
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
    public void LeverSwitched(int stateCurrent)
    {
        state = stateCurrent;

        audioSource.Play();

        // JointSpring is a struct, so it is edited as a copy and must be written back to
        // joint.spring below for the change to take effect.
        JointSpring spring = joint.spring;

        foreach (State s in states)
        {
            if (s.state == state)
            {
                spring.spring = s.spring;
                spring.damper = s.damper;
                spring.targetPosition = s.targetPosition;
            }
        }

        joint.spring = spring;

        if (state == 0)
        {
            fuseBoxWaitDeacivate = false;
            fuseBoxWaitActivate = false;
            attached = false;
        }
        else attached = true;

        if (fuseBox == null) SendEventTarget(state);
        else
        {
            if (fuseBox.ready == true) SendEventTarget(state);

            // For a nonzero state, a ready box has already been sent the event, so Update watches
            // for it to drop; otherwise Update sends the state once the box becomes ready.
            if (state != 0)
            {
                if (fuseBox.ready == true)
                {
                    fuseBoxWaitDeacivate = true;
                }
                else fuseBoxWaitActivate = true;
            }
        }
    }

    void SendEventTarget(int state)
    {
        // An empty eventTarget turns forwarding off. Only the owner sends, so the target gets one
        // RPC rather than one per client.
        if (eventTarget != "" && photonView.IsMine)
        {
            photonViewTarget.RPC(eventTarget, RpcTarget.All, state);
        }
    }

    public void Deactivate()
    {
        Destroy(joint);
        Destroy(r);
    }
}
