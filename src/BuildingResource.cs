/*
 * Lets a resource be worked into place by repeated calls. Installing casts a ray up to maxDistance
 * on layerMask. With installOnMine set, the amount counts only if the owning client owns the
 * PhotonView of the hit object or its parent. The first time health reaches zero or below,
 * Installed spawns nameCreateObject here, sends SetParent with the hit view's id and destroys this
 * object on all clients.
 */
using Photon.Pun;
using UnityEngine;

public class BuildingResource : MonoBehaviour
{
    public bool installOnMine;

    public LayerMask layerMask;

    public string nameCreateObject;

    public PhotonView photonView;

    bool installed;
    public float health = 100;
    public float maxDistance = 0.1f;

    RaycastHit hit;

    float install;

    Vector3 origin;
    Vector3 direction;

    GameObject hitObject;

    PhotonView photonViewHit;

    public void Installing(float _install, Vector3 _origin, Vector3 _direction)
    {
        install = _install;
        origin = _origin;
        direction = _direction;
        Ray();
    }

    void Ray()
    {
        if(Physics.Raycast(origin, direction, out hit, maxDistance, layerMask))
        {
            hitObject = hit.transform.gameObject;
            photonViewHit = hitObject.GetComponent<PhotonView>();
            if(photonViewHit == null)
            {
                photonViewHit = hitObject.GetComponentInParent<PhotonView>();
            }
            if (!installOnMine || photonViewHit.IsMine)
            {
                // install is added, so a negative amount lowers health: from 100, ten calls with
                // −10 reach 0 and install the object.
                health += install;
                if (health <= 0)
                {
                    if (!installed)
                    {
                        installed = true;
                        Installed();
                    }
                }

                Debug.Log(name + ": Health " + health + " (install: " + install + ")");
            }
            else
            {
                Debug.Log("WoodPole is not mine!");
            }
        }
    }
    public void Installed()
    {
        GameObject gameObject = PhotonNetwork.Instantiate(nameCreateObject, transform.position, transform.rotation);
        gameObject.GetComponent<PhotonView>().RPC("SetParent", RpcTarget.All, photonViewHit.ViewID);
        photonView.RPC("DestroyObject", RpcTarget.All);
    }
}
