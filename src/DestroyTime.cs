/*
 * Destroys a network object after a random lifetime between destroyTimeMin and destroyTimeMax,
 * first detaching it from its parent if resetParent is set.
 */
using Photon.Pun;
using UnityEngine;

public class DestroyTime : MonoBehaviour
{
    public PhotonView photonView;
    public float destroyTimeMin = 2f;
    public float destroyTimeMax = 5f;
    float time;
    public bool resetParent = true;

    float destroyTime;

    void Start()
    {
        destroyTime = Random.Range(destroyTimeMin, destroyTimeMax);
        if (resetParent)
        {
            transform.parent = null;
        }
    }

    void Update()
    {

        time += Time.deltaTime;
        // Every client counts time, but only the owner destroys the object, which removes it for
        // all clients.
        if (photonView.IsMine)
        {
            if (time > destroyTime)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }
}
