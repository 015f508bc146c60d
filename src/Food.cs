/*
 * Food that changes state through trigger contact. While it overlaps a Fire trigger, fryingTime
 * counts down on every client, but only the owner acts when it runs out. The food is either tinted
 * and retagged in place through the Fried RPC, or replaced by its fried prefabs and destroyed.
 * While it overlaps an Animal trigger and animalEats is false, eatsTime counts down and the owner
 * then destroys it on all clients.
 */
using UnityEngine;
using Photon.Pun;

public class Food : MonoBehaviour
{
    public PhotonView photonView;
    [Header("Fried")]
    public bool fried = false;
    public bool onFire = false;
    public float fryingTime;

    [Header("AnimalEats")]
    public bool animalEats = false;
    public bool animal = false;
    public float eatsTime = 5f;

    [Header("Replace Material")]
    public MeshRenderer[] meshs;
    public Color colorFried;
    public string[] namePrefabs;
    public string[] nameFriedPrefabs;
    public string eatenPrefab;
    public Vector3 offsetPrefabs;
    private Vector3 offsetPrefabsCur;

    [Header("Specifications")]
    public float health;
    public float hunger;
    public float thirst;

    [Header("Fried specifications")]
    public float friedHealth;
    public float friedHunger;
    public float friedThirst;

    void Start()
    {
        if (photonView == null)
            photonView = GetComponent<PhotonView>();
    }

    // Update is called once per frame
    void Update()
    {
        // The timer only runs while onFire is set. Leaving the fire pauses it; it does not reset
        // it.
        if(onFire && !fried) {
            fryingTime -= Time.deltaTime;

            if (fryingTime < 0 && photonView.IsMine) {
                    // Food with meshes and no prefab list cooks in place. In every other case the
                    // fried prefab list is spawned instead.
                    if (namePrefabs.Length == 0 && meshs.Length != 0) {
                        photonView.RPC("Fried", RpcTarget.All);
                    } else {
                        Debug.Log("Fried");
                        // Swapping the lists makes SpawnResources create the fried versions.
                        namePrefabs = nameFriedPrefabs;
                        SpawnResources();
                    }
            }
        }

        // Setting animalEats stops this countdown entirely.
        if(animal && !animalEats) {
            eatsTime -= Time.deltaTime;

            if (eatsTime < 0 && photonView.IsMine)
                photonView.RPC("DestroyObject", RpcTarget.All);
        }
    }

    public void SpawnResources()
    {
        // Offsets accumulate from the food's position. With offsetPrefabs (0, 0.1, 0) and three
        // names, the prefabs appear 0.1, 0.2 and 0.3 above it.
        offsetPrefabsCur = transform.position;

        foreach(var name in namePrefabs) {
            offsetPrefabsCur += offsetPrefabs;
            PhotonNetwork.Instantiate(name, offsetPrefabsCur, transform.rotation);
        }

        // The source object is removed on all clients once its replacements exist.
        photonView.RPC("DestroyObject", RpcTarget.All);
    }

    public void SpawnEatenPrefab()
    {
        // Spawns at the food's own pose and leaves the food itself in place.
        PhotonNetwork.Instantiate(eatenPrefab, transform.position, transform.rotation);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Fire") {
            onFire = true;
        }

        if(other.tag == "Animal") {
            animal = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        // These are plain flags, not counts, so leaving any one Fire collider clears onFire.
        if (other.tag == "Fire") {
            onFire = false;
        }

        if(other.tag == "Animal") {
            animal = false;
        }
    }

    [PunRPC]
    void Fried()
    {
        // Renderer.materials returns copies, so the array is edited and then assigned back. Only
        // the first material of each mesh is tinted.
        if (meshs != null)
            foreach(var mesh in meshs) {
                Material[] materials;
                materials = mesh.materials;
                materials[0].color = colorFried;
                mesh.materials = materials;
            }

        // After frying the object is retagged "Food".
        tag = "Food";
        fried = true;
    }
}
