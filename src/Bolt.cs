/*
 * Places a bolt along its local Y axis from animationCurve, evaluated at the linked trigger's
 * timer. The Activation RPC stops this: it detaches the bolt, hands it to physics and, on the
 * owner, passes Activation on to photonViewTarget.
 */
using Photon.Pun;
using UnityEngine;

public class Bolt : MonoBehaviour
{
    public WorkingOnTrigger workingOnTrigger;

    public AnimationCurve animationCurve;

    public PhotonView photonViewTarget;

    Rigidbody r;

    PhotonView photonView;

    void Start()
    {
        r = GetComponent<Rigidbody>();
        photonView = GetComponent<PhotonView>();
    }

    void LateUpdate()
    {
        transform.localPosition = new Vector3(0, animationCurve.Evaluate(workingOnTrigger.timer), 0);
    }

    [PunRPC]
    public void Activation()
    {
        transform.SetParent(null);
        r.isKinematic = false;
        enabled = false;
        if (photonView.IsMine)
        {
            photonViewTarget.RPC("Activation", RpcTarget.All);
        }
    }
}
