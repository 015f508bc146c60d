/*
 * Holds a battery's charge, which the owner streams to other clients through
 * OnPhotonSerializeView, and tracks two clamp states set by the ClemmPlus and ClemmMinus RPCs.
 */
using Photon.Pun;
using UnityEngine;

public class Battery : MonoBehaviour, IPunObservable
{
    public float chargeLevel = 15;
    public bool connected;

    public bool stateClemmPlus;
    public bool stateClemmMinus;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.IsWriting)
        {
            stream.SendNext(chargeLevel);
        }else
        {
            chargeLevel = (float)stream.ReceiveNext();
        }
    }

    [PunRPC]
    public void ClemmPlus(bool stateCurrent)
    {
        stateClemmPlus = stateCurrent;
        Check();
    }

    [PunRPC]
    public void ClemmMinus(bool stateCurrent)
    {
        stateClemmMinus = stateCurrent;
        Check();
    }

    /// <summary>
    /// connected is true only while both clamps report true; if either is false, connected is
    /// cleared.
    /// </summary>
    private void Check()
    {
        if(stateClemmPlus && stateClemmMinus)
        {
            connected = true;
        }else
        {
            connected = false;
        }
    }
}
