/*
 * Plays or stops an Animation, with optional sound, through the Activation RPC: 0 plays and any
 * other value stops. With checkTrigger set, an object tagged attachTargetTag entering on the
 * owning client starts it for everyone. When canStop is also set, that object leaving stops it
 * with -1.
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(PhotonView))]
public class ObjectActivation : MonoBehaviour
{
    PhotonView photonView;
    Animation anim;
    [Header("If Trigger Activation")]
    public string attachTargetTag;
    public bool checkTrigger;

    bool activated;
    public bool canStop;
    AudioSource audioSource;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        anim = GetComponent<Animation>();

        audioSource = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        // activated is also set by the RPC on every client, so a second entry is ignored until a
        // stop arrives.
        if (checkTrigger == true && activated == false && other.tag == attachTargetTag && photonView.IsMine)
        {
            photonView.RPC("Activation", RpcTarget.All, 0);
            activated = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (canStop == true && checkTrigger == true && activated == true && other.tag == attachTargetTag && photonView.IsMine)
        {
            photonView.RPC("Activation", RpcTarget.All, -1);
            activated = false;
        }
    }

    [PunRPC]
    public void Activation(int inf)
    {
        if (inf == 0)
        {
            anim.Play();
            activated = true;
            if (audioSource != null) audioSource.Play();
        }
        else
        {
            anim.Stop();
            activated = false;
            if (audioSource != null) audioSource.Stop();
        }
    }
}
