/*
 * Counts Activation RPCs on each client. When the owner's count reaches exactly boltCount, the
 * Fall RPC stops the working and wrench timelines, plays destruction and hides both trigger
 * objects everywhere.
 */
using UnityEngine;
using UnityEngine.Playables;
using Photon.Pun;

public class QuestSewerage : MonoBehaviour
{
    public int boltCount = 2;
    private int count;

    public GameObject triggerWall;
    public GameObject triggerShrader;

    public PlayableDirector working;
    public PlayableDirector destruction;
    public PlayableDirector wrench;
    
    private PhotonView photonView;

    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    [PunRPC]
    public void Activation()
    {
        Debug.Log("Activation QuestSewerage");
        count++;
        // The equality test fires once: with the default of 2, the second activation triggers Fall
        // and a third passes.
        if (count == boltCount && photonView.IsMine) {
            photonView.RPC("Fall", RpcTarget.All);
        }
    }

    [PunRPC]
    public void Fall()
    {
        working.Stop();
        wrench.Stop();
        destruction.Play();

        triggerWall.SetActive(false);
        triggerShrader.SetActive(false);
    }
}
