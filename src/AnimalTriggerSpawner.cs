/*
 * On the owning client, the first player to enter the trigger spawns the prefab named prefabName
 * over the network at this object's position, and the trigger can be turned off while the spawn
 * exists. After lifeTime seconds the spawn can be pushed upward every frame. Five seconds later it
 * is destroyed over the network, and the spawner resets so it can spawn again.
 */
using Photon.Pun;
using UnityEngine;

public class AnimalTriggerSpawner : MonoBehaviour
{
    public float time;
    public float lifeTime = 30f;
    public GameObject instanceBees;
    public Collider trigger;
    public bool wasSpawn;
    public PhotonView photonView;
    public Rigidbody rBees;
    public bool forceUp;
    public bool triggerOff;
    public string prefabName;

    private void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine)
        {
            if (other.tag == "Player" && !wasSpawn)
            {
                Spawn();
                // Blocks further spawns until the timed removal resets it.
                wasSpawn = true;
            }
        }
    }

    private void Spawn()
    {
        Debug.Log("wasSpawn");
        instanceBees = PhotonNetwork.Instantiate(prefabName, transform.position, Quaternion.identity);

        if (forceUp)
        {
            // Fetched only when forceUp is set, the only case that uses it.
            rBees = instanceBees.GetComponent<Rigidbody>();
        }

        if (triggerOff)
        {
            trigger.enabled = false;
        }
    }

    private void LateUpdate()
    {
        if (photonView.IsMine)
        {
            if (wasSpawn)
            {
                time += Time.deltaTime;

                // Example: with lifeTime 30, the upward push runs from just after 30 s, and
                // destruction happens just after 35 s.
                if (time > lifeTime)
                {
                    if (forceUp)
                    {
                        rBees.AddForce(Vector3.up * 50f);
                    }

                    if (time > lifeTime + 5f)
                    {
                        PhotonNetwork.Destroy(instanceBees);
                        wasSpawn = false;

                        if (triggerOff)
                        {
                            trigger.enabled = true;
                        }
                        // Reset together with wasSpawn so the next spawn starts a fresh timer.
                        time = 0f;
                    }                    
                }
            }
        }
    }
}
