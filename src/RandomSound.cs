/*
 * Plays one random clip on start. When it ends, the owner destroys the networked object if destroy
 * is set. Each client picks its own clip, so clients may hear different sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class RandomSound : MonoBehaviour
{
    public AudioClip[] clips;
    public AudioSource audioSource;
    public PhotonView photonView;
    public bool destroy = true;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        audioSource.clip = clips[Random.Range(0, clips.Length)];
        audioSource.Play();

        yield return new WaitForSeconds(audioSource.clip.length);

        if (destroy && photonView.IsMine)
            PhotonNetwork.Destroy(photonView);
    }
}
