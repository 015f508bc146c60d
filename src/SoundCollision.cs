/*
 * Collision sounds kept in sync across clients. The owner turns each impact faster than 0.05 into
 * a volume and clip index and sends them to all clients, with a 0.1 s cooldown. Every client plays
 * the sound. The master client also raises event 3, carrying this view's ID, for loud hits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class SoundCollision : MonoBehaviour
{
    public AudioClip[] clips;
    private AudioSource audioSource;
    private PhotonView photonView;
    public float multiplier = 0.2f;
    private bool ready = true;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        audioSource = GetComponent<AudioSource>();
    }

    void OnCollisionEnter(Collision collision)
    {
        if(photonView.IsMine && ready) {
            if (collision.relativeVelocity.magnitude > 0.05f) {
                // The clip is chosen on the owner and sent, so every client plays the same one.
                int clip = Random.Range(0, clips.Length);
                // Volume scales with impact speed: 3 × 0.2 gives 0.6. The AudioSource clamps it to
                // 0–1.
                float volume = collision.relativeVelocity.magnitude * multiplier;
                photonView.RPC("PlaySound", RpcTarget.All, volume, clip);
                // ready blocks further sounds until Timer resets it 0.1 s later, which limits
                // bursts of contacts.
                ready = false;
                StartCoroutine(Timer());
            }
        }
        
    }

    IEnumerator Timer()
    {
        yield return new WaitForSeconds(0.1f);
        ready = true;
    }

    [PunRPC]
    public void PlaySound(float _volume, int _clip)
    {
        audioSource.clip = clips[_clip];
        audioSource.volume = _volume;
        audioSource.Play();

        // Only the master raises the event, so each loud hit yields at most one.
        if (PhotonNetwork.IsMasterClient)
        {
            // Using the earlier numbers, 0.6 exceeds 0.5 and sends the event; 0.4 would only play
            // the sound.
            if (_volume > 0.5f) {
                Debug.Log(name + " send Signal");

                byte evCode = 3;

                object[] content = new object[] { photonView.ViewID };

                // The event goes only to the master client, sent reliably.
                RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };

                ExitGames.Client.Photon.SendOptions sendOptions = new ExitGames.Client.Photon.SendOptions { Reliability = true };

                PhotonNetwork.RaiseEvent(evCode, content, raiseEventOptions, sendOptions);
            }
        }
    }
}
