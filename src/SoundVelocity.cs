/*
 * Gives a moving body a sound whose volume and pitch follow its speed. Each LateUpdate the owner
 * measures speed: angular speed when the object has no ConfigurableJoint, linear speed otherwise.
 * The owner shares that speed through OnPhotonSerializeView and broadcasts Play or Stop as the
 * body starts or stops moving. Every client then shapes the sound from the shared velocity. With
 * sendAlarm set, when the volume passes volumeTrigger the master client raises event 3 to itself
 * with this view's ID, at most once a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

public class SoundVelocity : MonoBehaviour, IPunObservable
{
    public float multiplier = 0.1f;

    public bool sendAlarm = false;
    public float volumeTrigger = 0.2f;
    bool ready = true;

    public AudioSource audioSource;

    PhotonView photonView;
    Rigidbody r;

    float volume;
    float volumeLast;

    public float velocity;
    bool angular;
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();

        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();

        if (GetComponent<ConfigurableJoint>() == null)
        {
            angular = true;
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(velocity);
        }
        else
        {
            velocity = (float)stream.ReceiveNext();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
    }

    private void OnTriggerEnter(Collider other)
    {
    }

    void SetOwner(Collider col)
    {
        if (col.transform.root.tag == "Player" && col.transform.root.GetComponent<PhotonView>().IsMine)
        {
            if (!photonView.IsMine)
            {
                photonView.RequestOwnership();
            }
        }
    }

    void LateUpdate()
    {
        if (photonView.IsMine)
        {
            if (angular == true)
            {
                velocity = r.angularVelocity.magnitude;
            }
            else velocity = r.velocity.magnitude;

            if (velocity > 0.01f)
            {
                // Checking isPlaying first means Play is sent only on the change from still to
                // moving, not every frame.
                if (!audioSource.isPlaying)
                    photonView.RPC("Play", RpcTarget.All);
            }
            else
            {
                if (audioSource.isPlaying)
                    photonView.RPC("Stop", RpcTarget.All);
            }
        }

        if (audioSource.isPlaying)
        {
            volume = (velocity * multiplier);
            // Each frame eases the volume 10% of the way toward the target. At velocity 5 with
            // multiplier 0.1 the target is 0.5, so starting from 0 the volume goes 0.05, then
            // 0.095, and so on.
            audioSource.volume = Mathf.Lerp(volumeLast, volume, 0.1f);
            // Pitch is 0.3 times speed, held between 0.8 and 1.2, so it rises above 0.8 only past
            // speed 2.67 and tops out at speed 4.
            audioSource.pitch = Mathf.Clamp(velocity * 0.3f, 0.8f, 1.2f);
            volumeLast = audioSource.volume;

            if (sendAlarm == true)
            {
                // The alarm compares the unsmoothed target volume, not the eased one.
                if (PhotonNetwork.IsMasterClient && volume > volumeTrigger && ready == true)
                {
                    Debug.Log(name + " send Signal");

                    byte evCode = 3;
                    object[] content = new object[] { photonView.ViewID };
                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };
                    SendOptions sendOptions = new SendOptions { Reliability = true };
                    PhotonNetwork.RaiseEvent(evCode, content, raiseEventOptions, sendOptions);

                    ready = false;
                    StartCoroutine(Timer());
                }
            }
        }
    }

    [PunRPC]
    public void Play()
    {
        audioSource.Play();
    }

    [PunRPC]
    public void Stop()
    {
        audioSource.Stop();
    }

    IEnumerator Timer()
    {
        yield return new WaitForSeconds(1);
        ready = true;
    }
}
