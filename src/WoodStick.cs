/*
 * Runs a networked stick that can be planted in the ground, skewer another networked object, and
 * drop it when held in fire. AttachedInGround removes the stick's rigidbody and changes its layer.
 * AttachHitObject parents the object found by view id, adds its mass, strips its joints and
 * rigidbody, and after one second retags the stick "WoodStickAnimal". With that tag, touching fire
 * sets the child's Food as burning. The owner then broadcasts DetachHitObject, which gives the
 * child a rigidbody again and restores both masses.
 */
using HandPhysicsExtenstions;
using Photon.Pun;
using UnityEngine;

public class WoodStick : MonoBehaviour
{
    public string nameCreateObject;
    string nameObject;
    /// <summary>
    /// massDefault is the stick's own mass from Start; massChild keeps the skewered object's mass
    /// so detaching can give it back.
    /// </summary>
    float massDefault, massChild;
    FixedJoint joint;
    PhotonView photonView;

    private PickableObject pickableObject;
    private PickableObject pickableObjectChild;

    Rigidbody r;

    bool attached;

    private void Start()
    {
        r = GetComponent<Rigidbody>();
        massDefault = r.mass;
        photonView = GetComponent<PhotonView>();
        pickableObject = GetComponent<PickableObject>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Fire" && tag == "WoodStickAnimal")
        {
            GetComponentInChildren<Food>().onFire = true;
            // Only the owner sends the detach, so it runs once on each client.
            if (photonView.IsMine)
                photonView.RPC("DetachHitObject", RpcTarget.All);
        }
    }

    [PunRPC]
    public void AttachedInGround(bool state)
    {
        Debug.Log("Attached " + state);
        // Fetches the components when r is unset, as when this RPC runs before Start.
        if (r == null)
        {
            r = GetComponent<Rigidbody>();
            pickableObject = GetComponent<PickableObject>();
        }
        if (state)
        {
            pickableObject.hasRigidbody = false;
            if (r != null)
                Destroy(r);
            gameObject.layer = 11;
            attached = true;
        }
        else
        {
            gameObject.layer = 0;
            attached = false;
        }
    }

    [PunRPC]
    public void AttachHitObject(int viewId)
    {
        var child = PhotonView.Find(viewId).transform;
        child.transform.SetParent(transform);
        Rigidbody t = child.gameObject.GetComponent<Rigidbody>();
        massChild = t.mass;
        // Carried mass is the sum of both; a 1 kg stick with a 2 kg object weighs 3.
        r.mass = massDefault + massChild;

        // если находится в руке(или где-то приджойнен) - разджойнить
        if (child.gameObject.GetComponent<FixedJoint>() != null)
        {
            // Removes every fixed joint on the child so it no longer follows a hand or other
            // holder, only the stick.
            var childJoints = child.gameObject.GetComponents<FixedJoint>();
            foreach (var childJoint in childJoints)
            {
                Destroy(childJoint);
            }
        }

        pickableObjectChild = child.gameObject.GetComponent<PickableObject>();
        pickableObjectChild.hasRigidbody = false;
        pickableObjectChild.Pickable = false;

        // Without its rigidbody the child moves purely with its new parent's transform.
        Destroy(t);

        // The fire check needs the new tag, so a fresh skewer cannot be dropped by fire during its
        // first second.
        Invoke("SetTag", 1f);
    }

    void SetTag()
    {
        tag = "WoodStickAnimal";
    }

    [PunRPC]
    public void DetachHitObject()
    {
        tag = "WoodStick";
        // Takes the child at index 2 as the skewered object; SetParent in AttachHitObject adds it
        // as the last child.
        Transform child = transform.GetChild(2);
        child.transform.parent = null;

        var r2 = child.gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        Debug.Log(r2);
        r2.mass = massChild;
        r.mass = massDefault;
        pickableObjectChild.rb = r2;

        pickableObjectChild.hasRigidbody = true;
        pickableObjectChild.Pickable = true;
    }
}
