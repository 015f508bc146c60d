/*
 * The owning client burns this once when a "Fire"-tagged collider enters, spawning the networked
 * prefab named nameCreateObject here and then having every client run DestroyObject.
 */
using UnityEngine;
using Photon.Pun;
     public class Firewood :  MonoBehaviour
{
    public string nameCreateObject;
    public PhotonView photonView;
    /// <summary>
    /// Set after the first burn, so later Fire contacts spawn nothing more.
    /// </summary>
    private bool burning;
    private void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine && other.gameObject.tag == "Fire" && !burning)
        {
            Burning();
            burning = true;
        }
        if (other.gameObject.layer == 4)
        {
            // While inside a layer 4 collider the object is untagged; OnTriggerExit restores
            // "Firewood".
            tag = "Untagged";
        }
    }
    private void OnTriggerExit(Collider other)
    {      
        if (other.gameObject.layer == 4)
        {
            tag = "Firewood";
        }
    }
    public void Burning()
    {
        PhotonNetwork.Instantiate(nameCreateObject, transform.position, transform.rotation);
        photonView.RPC("DestroyObject", RpcTarget.All);

    }
}
