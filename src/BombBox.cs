/*
 * Runs a bomb box countdown that is shared over RPCs. Activate plays the opening animation and
 * starts Timer, which waits 2 seconds and then lowers time by one each second, showing it on
 * textDisplay. At zero the owner sends Explosion, which plays a sound; after 1.5 seconds the owner
 * spawns a networked Explosion and every client hides the bomb. Deactivate stops the countdown and
 * plays the opening animation backwards.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(PhotonView))]

public class BombBox : MonoBehaviour
{
    Animation anim;
    PhotonView photonView;
    public TextMeshPro textDisplay;
    /// <summary>
    /// Neither Activate nor Deactivate resets time, so a stopped countdown resumes from the value
    /// shown.
    /// </summary>
    int time = 10;
    bool activated;
    Coroutine timer;
    AudioSource audioSource;
    public AudioClip[] clips;
    public GameObject bomb;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        anim = GetComponent<Animation>();
        audioSource = GetComponent<AudioSource>();
    }

    [PunRPC]
    public void Activate()
    {
        audioSource.clip = clips[2];
        audioSource.Play();
        anim["BombBoxOpen"].speed = 1;
        anim.Play("BombBoxOpen");
        activated = true;
        timer = StartCoroutine(Timer(2));
    }

    [PunRPC]
    public void Deactivate()
    {
        activated = false;
        // The waiting tick stops, so opening again starts one countdown, not two.
        if (timer != null)
            StopCoroutine(timer);
        audioSource.clip = clips[2];
        audioSource.Play();
        // Speed −1 with time set to the clip length plays the opening in reverse from its end.
        anim["BombBoxOpen"].speed = -1;
        anim["BombBoxOpen"].time = anim["BombBoxOpen"].length;
        anim.Play("BombBoxOpen");
    }

    System.Collections.IEnumerator Timer(float _time)
    {
        if (activated)
        {
            yield return new WaitForSeconds(_time);
            if (time > 0)
            {
                time--;
                textDisplay.text = time.ToString();
                // The new coroutine replaces timer, so StopCoroutine in Deactivate always targets
                // the current tick.
                timer = StartCoroutine(Timer(1));
                audioSource.clip = clips[0];
                audioSource.Play();
            }else if (photonView.IsMine)
            {
                photonView.RPC("Explosion", RpcTarget.All);
            }
        }
    }

    [PunRPC]
    public void Explosion()
    {
        audioSource.clip = clips[1];
        audioSource.Play();
        StartCoroutine(ExplosionTimer());
    }

    System.Collections.IEnumerator ExplosionTimer()
    {
        yield return new WaitForSeconds(1.5f);
        audioSource.Stop();
        if (photonView.IsMine)
        {
            PhotonNetwork.Instantiate("Explosion", transform.position, Quaternion.identity);
        }
        bomb.SetActive(false);
    }
}
