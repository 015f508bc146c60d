/*
 * Connects one battery clamp. Entering a trigger tagged clemmTag gives the voltmeter that battery,
 * and leaving it clears the battery again. The tag also serves as the RPC name sent to the
 * battery's PhotonView, so the default ClemmPlus calls Battery.ClemmPlus, and only the battery's
 * owner sends it.
 */
using Photon.Pun;
using UnityEngine;

public class Clemm : MonoBehaviour
{
    public string clemmTag = "ClemmPlus";
    bool connected;

    public Voltmeter voltmeter;

    void OnTriggerEnter(Collider other)
    {
        // connected stops this clamp from taking a second battery until the first has left.
        if (!connected)
        {
            if(other.tag == clemmTag)
            {
                voltmeter.battery = other.GetComponentInParent<Battery>();
                connected = true;
                PhotonView photonView = other.GetComponentInParent<PhotonView>();
                if (photonView.IsMine)
                {
                    photonView.RPC(clemmTag, RpcTarget.All, true);
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (connected)
        {
            if (other.tag == clemmTag)
            {
                voltmeter.battery = null;
                connected = false;
                PhotonView photonView = other.GetComponentInParent<PhotonView>();
                if (photonView.IsMine)
                {
                    photonView.RPC(clemmTag, RpcTarget.All, false);
                }
            }
        }
    }
}
