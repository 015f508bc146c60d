/*
 * A station that runs while an object tagged attachTargetTag stays in its trigger. That object
 * entering or leaving on the owning client broadcasts Activated true or false, and every client
 * plays or stops the animation to match. While the station is active, timer counts down on every
 * client. Once it runs out, the owner broadcasts Finished, and Finished has the owner send
 * eventTarget to the target view.
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(Animation))]
public class WorkingOnTrigger : MonoBehaviour
{
    public float timer = 5;
    PhotonView photonView;

    bool activated;
    bool finished;

    [Header("Parametrs Target")]
    public PhotonView photonViewTarget;
    public string eventTarget = "Activation";
    public string attachTargetTag;

    Animation anim;

    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();

        anim = GetComponent<Animation>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (activated == false && other.tag == attachTargetTag && photonView.IsMine)
        {
            photonView.RPC("Activated", RpcTarget.All, true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (activated == true && other.tag == attachTargetTag && photonView.IsMine)
        {
            photonView.RPC("Activated", RpcTarget.All, false);
        }
    }

    void Update()
    {
        if (activated == true)
        {
            anim.Play();
            if (finished == false)
            {
                // The countdown pauses rather than resets when the object leaves, so time spent
                // inside adds up across visits.
                timer -= Time.deltaTime;
                if (timer < 0 && photonView.IsMine)
                {
                    photonView.RPC ("Finished", RpcTarget.All);
                }
            }
        }
        else
        {
            anim.Stop();
        }
    }

    [PunRPC]
    public void Activated(bool activate)
    {
        activated = activate;
    }

    [PunRPC]
    public void Finished()
    {
        finished = true;

        if (photonView.IsMine)
        {
            Debug.Log("Finished");
            photonViewTarget.RPC(eventTarget, RpcTarget.All);
        }
    }
}
