/*
 * Moves a networked object onto a tagged target and holds it there. On the owning client, entering
 * a trigger tagged attachTargetTag stores the target, stops finger bending on any AttachedObject,
 * swaps layers for a while and sets attach. Update then lerps the object toward the target until
 * it is within 0.001 units, fires the optional attachEvent RPC, and sends either Attached(true) or
 * DestroyObject to all clients. For attachable objects, leaving the target trigger sends
 * Attached(false). TriggerDeactivated blocks both trigger handlers for 0.1 seconds after each
 * change.
 */
using System.Collections;
using System.Collections.Generic;
using HandPhysicsExtenstions;
using Photon.Pun;
using UnityEngine;

public class AttachObject : MonoBehaviour
{
    /// <summary>
    /// When true the object stays on the target and can be pulled off again; when false it is
    /// destroyed on arrival and its layers are not restored.
    /// </summary>
    public bool attachable = false;
    /// <summary>
    /// Set once the object has snapped onto its target, and changed on every client through the
    /// Attached RPC.
    /// </summary>
    public bool attached;
    public GameObject[] gameObjects;

    [Header("Parametrs Target")] public string attachTargetTag;
    public string attachEvent;
    public float breakTorque = 600f;
    public float timeChangeLayer = 1f;

    /// <summary>
    /// True while Update is moving the object toward attachTarget; cleared on arrival.
    /// </summary>
    bool attach;
    GameObject attachTarget;

    /// <summary>
    /// Cleared for 0.1 seconds by TriggerDeactivated, so enter and exit events right after a change
    /// are ignored.
    /// </summary>
    bool triggerActive = true;

    PhotonView photonView;
    Rigidbody r;
    PickableObject pickableObject;
    AudioSource audioSource;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();
        pickableObject = GetComponent<PickableObject>();
        audioSource = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (triggerActive)
        {
            // A second enter event during the move or after attaching does nothing.
            if (!attached && !attach)
            {
                if (other.tag == attachTargetTag)
                {
                    // Only the owner starts the move; other clients see the result through the
                    // RPCs that Update sends.
                    if (photonView.IsMine)
                    {
                        StartCoroutine(TriggerDeactivated());
                        attachTarget = other.gameObject;
                        AttachedObject attachedObject = GetComponent<AttachedObject>();
                        if (attachedObject != null)
                        {
                            attachedObject.Controller.StopBendFingers();
                        }

                        StartCoroutine(ChangeLayer());

                        attach = true;
                    }
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (triggerActive)
        {
            if (attachable)
            {
                if (!attach)
                {
                    if (attached)
                    {
                        if (other.tag == attachTargetTag)
                        {
                            if (photonView.IsMine)
                            {
                                StartCoroutine(TriggerDeactivated());
                                attachTarget = other.gameObject;
                                if (photonView.IsMine)
                                {
                                    photonView.RPC("Attached", RpcTarget.All, false);
                                }

                                attached = false;
                            }
                        }
                    }
                }
            }
        }
    }

    IEnumerator TriggerDeactivated()
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }

        triggerActive = false;
        yield return new WaitForSeconds(0.1f);
        triggerActive = true;
    }

    private void Update()
    {
        if (attachTarget != null)
        {
            if (attach)
            {
                // Physics is switched off first so that the Rigidbody does not pull against the
                // lerp below.
                pickableObject.hasRigidbody = false;
                r.isKinematic = true;
                if (photonView.IsMine)
                {
                    // The factor is 10 × deltaTime, so each frame closes that fraction of the gap,
                    // about 17% at 60 fps; a 0.1 unit gap falls below 0.001 in about 25 frames.
                    float speed = 10f;
                    speed *= Time.deltaTime;
                    transform.position = Vector3.Lerp(transform.position, attachTarget.transform.position, speed);
                    transform.rotation = Quaternion.Lerp(transform.rotation, attachTarget.transform.rotation, speed);
                    if (Vector3.Distance(transform.position, attachTarget.transform.position) < 0.001f)
                    {
                        // An empty attachEvent sends nothing; otherwise it names an RPC on the
                        // first PhotonView found from the target's parent upward.
                        if (attachEvent != "")
                        {
                            attachTarget.transform.parent.GetComponentInParent<PhotonView>()
                                .RPC(attachEvent, RpcTarget.All, true);
                        }

                        if (attachable)
                        {
                            photonView.RPC("Attached", RpcTarget.All, true);
                        }
                        else
                        {
                            photonView.RPC("DestroyObject", RpcTarget.All);
                        }

                        // Clearing attach ends the move; attached itself is set by the RPC.
                        attach = false;
                    }
                }
            }
        }
    }

    [PunRPC]
    public void Attached(bool state)
    {
        // Attached can arrive over RPC before Start has run on this client, so what Start looks up
        // is looked up here.
        if (r == null)
        {
            r = GetComponent<Rigidbody>();
            pickableObject = GetComponent<PickableObject>();
            photonView = GetComponent<PhotonView>();
        }

        // With state true the Rigidbody is removed, and the false branch does not add it back.
        if (state)
        {
            pickableObject.hasRigidbody = false;
            if (r != null)
            {
                Destroy(r);
            }

            attached = true;
        }
        else
        {
            // Only the owner relays the detach event, using the attachTarget stored by
            // OnTriggerExit.
            if (photonView.IsMine)
            {
                if (attachEvent != "")
                {
                    attachTarget.transform.parent.GetComponentInParent<PhotonView>().RPC(attachEvent, RpcTarget.All, false);
                }
            }

            attached = false;
        }
    }

    IEnumerator ChangeLayer()
    {
        // The object's own layer is saved and restored after timeChangeLayer seconds, but the
        // listed objects are set to layer 0 rather than their earlier layers.
        int layer = gameObject.layer;
        gameObject.layer = 17;
        foreach (GameObject obj in gameObjects)
        {
            obj.layer = 17;
        }

        yield return new WaitForSeconds(timeChangeLayer);
        if (attachable)
        {
            gameObject.layer = layer;
            foreach (GameObject obj in gameObjects)
            {
                obj.layer = 0;
            }
        }
    }
}
