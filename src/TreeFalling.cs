/*
 * Replaces a networked tree with spawned pieces, on the owning client only. The swap happens when
 * the tree hits the Ground layer hard or when more than timeFall seconds pass, whichever comes
 * first. Fallen instantiates a named network prefab at each spawn point and then destroys the
 * tree's view.
 */
using Photon.Pun;
using UnityEngine;

public class TreeFalling : MonoBehaviour
{
    public GameObject[] spawns;

    private bool fallen = false;
    public string nameCreateObject;
    public PhotonView photonView;
    public bool prefix = true;
    public float timeFall = 1f;
    float time;
    string nameObject;

    private void Start()
    {
        nameObject = nameCreateObject;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (photonView.IsMine)
        {
            var magnitude = collision.relativeVelocity.magnitude;

            // An impact speed above 3 units per second against Ground triggers the fall; setting
            // fallen stops Update from triggering it a second time.
            if (magnitude > 3.0f && !fallen && collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
            {
                fallen = true;
                Fallen();
            }
        }
    }

    private void Update()
    {
        if (!fallen && photonView.IsMine)
        {
            time += Time.deltaTime;

            if (time > timeFall)
            {
                fallen = true;
                Fallen();
            }
        }
    }

    public void Fallen()
    {
        var inc = 0;
        foreach (GameObject spawner in spawns)
        {
            // With prefix on, each spawn point gets a numbered name: a base of "Tree" gives
            // "Tree_01", then "Tree_02".
            if (prefix)
            {
                inc += 1;
                nameObject = nameCreateObject + "_0" + inc;
            }

            PhotonNetwork.Instantiate(nameObject, spawner.transform.position, spawner.transform.rotation, 0);
        }

        PhotonNetwork.Destroy(photonView);
    }
}
