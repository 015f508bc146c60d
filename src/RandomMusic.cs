/*
 * Plays random clips back to back, waiting each clip's length plus timeNext before the next pick.
 * The pick ignores the last clip, so repeats can occur.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class RandomMusic : MonoBehaviour
{
    public AudioClip[] clips;
    public AudioSource audioSource;

    public float timeNext = 0f;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        // An empty clips array makes Range return 0 and this index fail.
        audioSource.clip = clips[Random.Range(0, clips.Length)];
        audioSource.Play();

        yield return new WaitForSeconds(audioSource.clip.length + timeNext);

        StartCoroutine(Play());
    }
}
