/*
 * The Damaged RPC breaks the lock on every client. It plays the sound, removes the hinge joint and
 * damage collider, and makes the lock grabbable. It frees the door and drops the shackle and loop
 * as separate rigidbodies, then hides the lock after five seconds.
 */
using HandPhysicsExtenstions;
using UnityEngine;
using Photon.Pun;

public class MetalLock : MonoBehaviour
{
    private PickableObject rPickableObject;
    public Rigidbody door;
    public HingeJoint joint;
    public GameObject shackle;
    public GameObject loop;
    public GameObject damageCol;

    private PhotonView photonView;

    public AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    [PunRPC]
    public void Damaged()
    {
        audioSource.Play();
        Destroy(joint);
        damageCol.SetActive(false);
        rPickableObject = gameObject.AddComponent(typeof(PickableObject)) as PickableObject;
        door.isKinematic = false;
        // Unparenting lets the shackle fall on its own instead of moving with the lock.
        shackle.transform.parent = null;
        shackle.AddComponent<Rigidbody>();
        loop.AddComponent<Rigidbody>();
        Debug.Log("Destroyed");

        // Called by name; renaming Disable leaves the lock active.
        Invoke("Disable", 5f);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}
