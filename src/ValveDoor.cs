/*
 * Turning this rigidbody raises or lowers a door. Each frame the owner takes the spin about the
 * local Y axis and scales it by SpeedMultiplier. It then moves the door's local Y by that amount,
 * clamped between minPosY and maxPosY.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;

[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(Rigidbody))]
public class ValveDoor : MonoBehaviour
{
    public float SpeedMultiplier = 0.001f;
    public Transform door;
    public float minPosY;
    public float maxPosY = 2.75f;

    PhotonView photonView;
    Rigidbody r;

    float speed;
    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        r = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        if (photonView.IsMine)
        {
            speed = transform.InverseTransformDirection(r.angularVelocity).y;
            float y = door.transform.localPosition.y;
            y = Mathf.Clamp(y + speed * SpeedMultiplier, minPosY, maxPosY);
            // X and Z are reset to 0, so the door slides only along its local Y.
            Vector3 pos = new Vector3(0, y, 0);
            door.transform.localPosition = pos;
        }
    }
}
