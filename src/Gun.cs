/*
 * A hand-triggered gun. A Finger collider entering while V is held spawns a networked bullet at
 * aim, provided the owner is local, the cooldown has passed, canShoot is set and ammo remains. The
 * bullet receives this gun's view ID.
 */
using UnityEngine;
using Photon.Pun;

public class Gun : MonoBehaviour
{
    public Transform aim;

    public GameObject prefabBullet;

    public PhotonView photonView;

    public bool singleShoot;

    private bool shoot = false;

    public float intervalShoot = 1f;

    public int ammoCount = 8;

    private float time = 0f;

    public bool canShoot = false;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The shoot flag acts as the cooldown: it clears once more than intervalShoot seconds have
        // passed since the shot.
        if(shoot) {
            time += Time.deltaTime;
            if (time > intervalShoot) {
                shoot = false;
                time = 0;
            }
        }
    }

    private void FixedUpdate()
    {
        // Releasing V re-arms canShoot, so in single-shot mode each shot needs a fresh press.
        if (!Input.GetKey(KeyCode.V)) {
            canShoot = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // ammoCount must exceed one, so the default of 8 gives seven shots.
        if (photonView.IsMine && other.tag == "Finger" && !shoot && Input.GetKey(KeyCode.V) && canShoot && ammoCount > 1) {
            Debug.Log("Shoot");

            GameObject shootBUllet = PhotonNetwork.Instantiate(prefabBullet.name, aim.position, aim.rotation);
            shootBUllet.gameObject.GetComponent<Bullet>().photonViewID = photonView.ViewID;

            shoot = true;
            ammoCount--;

            if (singleShoot) {
                canShoot = false;
            }
        }
    }
}
