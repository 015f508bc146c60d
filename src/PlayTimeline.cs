/*
 * Plays a timeline once when a collider tagged triggerTag, under a locally owned PhotonView,
 * enters. The Play RPC marks every client as activated. In local mode only the triggering client
 * plays the timeline; otherwise every client plays it from the RPC.
 */
using UnityEngine;
using UnityEngine.Playables;
using Photon.Pun;

[RequireComponent(typeof(PhotonView))]
public class PlayTimeline : MonoBehaviour
{
    public string triggerTag = "Player";

    public bool local;
    public bool activated = false;

    public PlayableDirector director;

    private PhotonView photonView;
    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();

        if (director == null)
            director = GetComponent<PlayableDirector>();
    }

    void OnTriggerEnter(Collider other)
    {
        PhotonView otherPhotonView = other.GetComponentInParent<PhotonView>();

        // Colliders with no PhotonView in their parents are ignored.
        if (otherPhotonView == null) return;
        
        if (otherPhotonView.IsMine && !activated && other.gameObject.tag == triggerTag) {
            // In local mode playback starts here, and the RPC then only sets activated on the
            // other clients.
            if(local)
                director.Play();

            photonView.RPC("Play", RpcTarget.All);
        }
    }

    [PunRPC]
    void Play()
    {
        if (!local) {
            director.Play();
            Debug.Log("Play Timeline");
        }

        activated = true;
    }
}
