/*
 * Keeps workingObject and the optional light on for timeMax seconds after each charge. The object
 * starts charged. On the owner, a collision with a layer-9 object at a relative speed of 1 or more
 * recharges it and restarts the timer.
 */
using Photon.Pun;
using UnityEngine;

public class Charge : MonoBehaviour
{
    public GameObject workingObject;
    public float time;

    PhotonView photonView;
    public Light light;
    public bool charged = true;
    public float timeMax = 0.3f;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    void LateUpdate()
    {
        if (charged)
        {
            time += Time.deltaTime;
            if(time > timeMax)
            {
                charged = false;
                time = 0;
            }
        }
        workingObject.SetActive(charged);
        if (light != null)
        {
            light.enabled = charged;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.layer == 9)
        {
            if (photonView.IsMine)
            {
                // Only the owner recharges; the copies on other clients just run down their own
                // timers.
                if(collision.relativeVelocity.magnitude >= 1.0f)
                {
                    charged = true;
                    time = 0;
                }
            }
        }
    }
}
