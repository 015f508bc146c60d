/*
 * Burns a log for a random time, then replaces it with a networked prefab. The owner stops the
 * particles after burningTime. Once the particle system reports stopped, Burned spawns
 * nameCreateObject and asks all clients to run the DestroyObject RPC.
 */
using UnityEngine;
using Photon.Pun;

public class FirewoodBurning : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public string nameCreateObject;
    public PhotonView photonView;
    public Rigidbody r;
    private float time = 0;
    private bool burned = false;
    public float burningTimeMin = 30f;
    public float burningTimeMax = 60f;

    private float burningTime;
    // Start is called before the first frame update
    void Start()
    {
        // With the defaults this picks a duration from 30 to 60 seconds.
        burningTime = Random.Range(burningTimeMin, burningTimeMax);
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;

        // The rigidbody is removed two seconds after spawn, which leaves the log fixed where it
        // landed.
        if (r != null && time > 2)
            Destroy(r);

        if (photonView.IsMine && time > burningTime && !burned) {
            particleSystem.Stop();
            burned = true;
        }

        if (particleSystem.isStopped) {
            Burned();
        }
    }

    public void Burned()
    {
        PhotonNetwork.Instantiate(nameCreateObject, transform.position, transform.rotation);

        photonView.RPC("DestroyObject", RpcTarget.All);
    }
}
