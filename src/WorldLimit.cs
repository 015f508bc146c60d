/*
 * Returns the local player to a teleport point when they enter this trigger. A fade plays first,
 * and the player is moved 1.5 seconds later.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Playables;

public class WorldLimit : MonoBehaviour
{
    public LevelManager levelManager;
    public GameObject teleportPoint;
    public PlayableDirector fade;

    PhotonView photonView;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    void OnTriggerEnter(Collider other)
    {
        PlayerController player = other.GetComponent<PlayerController>();
        // Only the player whose view is local is teleported; remote players entering are ignored
        // here.
        if (other.tag == "Player" && player.photonView.IsMine)
        {
            fade.Play();
            Invoke("Teleport", 1.5f);
        }
    }

    public void Teleport()
    {
        // The CharacterController is disabled around the move because an enabled controller can
        // override a direct position change.
        levelManager.playerController.characterController.enabled = false;
        levelManager.playerInstance.transform.position = teleportPoint.transform.position;
        levelManager.playerInstance.transform.rotation = teleportPoint.transform.rotation;
        levelManager.playerController.characterController.enabled = true;
    }
}
