/*
 * Switches zone music for the local player only. On entry, if the source has no clip or a
 * different one, the mixer fades to stopMusic over 1 s. Then the clip is swapped and played, and
 * the mixer fades to air over 1 s.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Audio;

public class LocationMusic :  MonoBehaviour
{
    public AudioMixerSnapshot stopMusic;
    public AudioMixerSnapshot air;
    public AudioClip clip;
    public AudioSource audioSource;

    void OnTriggerEnter(Collider other)
    {
        PhotonView photonView;

        if(other.gameObject.tag == "Player") {
            photonView = other.GetComponent<PhotonView>();

            if (photonView == null) return;

            if (photonView.IsMine) {
                if (audioSource.clip == null) {
                    StopMusic();
                } else {
                    // Clips are compared by length, so two different clips of equal length count
                    // as the same and no switch happens.
                    if (audioSource.clip.length != clip.length) {
                        StopMusic();
                    }
                }
            }
            
        }
    }

    void StopMusic()
    {
        stopMusic.TransitionTo(1f);
        // Invoke looks the method up by name, so renaming TransitionToUpMasterMusic breaks the
        // swap.
        Invoke("TransitionToUpMasterMusic", 1f);
    }

    void TransitionToUpMasterMusic()
    {
        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();
        air.TransitionTo(1f);
    }
}
