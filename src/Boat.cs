/*
 * Starts a boat once the voltmeter has a charged battery and the ignition key is on, then moves it
 * when the gas lever is used. LateUpdate times how long starting holds, and after more than 4
 * seconds it sends Started to all clients, which lights the lamp and the train lighting. The
 * master client sends Move once both started and gasLever are true, whichever of Started and
 * GasLever comes second. Moving then waits 2 seconds, destroys the local player instance, plays
 * the cutscene and disables the boat.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;


public class Boat : MonoBehaviour
{
    public Voltmeter voltmeter;
    public GameObject ignitionKey;
    public GameObject SoundStarting, SoundWorking;
    public PlayableDirector cutscene;
    public GameObject trainLighting;
    public LevelManager levelManager;

    public MeshRenderer meshRendererLight;

    bool starting, started;
    bool keyActivated;

    bool gasLever;

    PhotonView photonView;

    float time;

    Material material;

    void Start()
    {
        photonView = gameObject.GetComponent<PhotonView>();
        material = meshRendererLight.materials[0];
        material.SetColor("_EmissiveColor", Color.black);
    }

    void LateUpdate()
    {
        if (!started)
        {
            // starting is recomputed every frame, so removing the key or draining the battery
            // resets the timer to zero.
            starting = false;
            if (voltmeter.battery != null)
            {
                if (keyActivated)
                {
                    if (voltmeter.battery.chargeLevel > 0)
                    {
                        starting = true;
                        Debug.Log("Starting");
                    }
                }
            }
            if (starting)
            {
                time += Time.deltaTime;
                // Any client whose own timer passes 4 seconds sends this, and it keeps sending
                // each frame until started is set on that client.
                if (time > 4)
                {
                    photonView.RPC("Started", RpcTarget.All);
                }
            }
            else
            {
                time = 0;
            }
        }

        // The voltmeter runs its UseBattery step only while starting is true.
        voltmeter.useBattery = starting;
        SoundWorking.SetActive(started);
    }

    [PunRPC]
    public void Started()
    {
        material.SetColor("_EmissiveColor", Color.white);
        trainLighting.SetActive(true);
        started = true;
        starting = false;
        if (gasLever)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("Move", RpcTarget.All);
            };
        }
    }

    [PunRPC]
    public void AttachIgnitionKey(bool state)
    {
        // The received state is ignored, and the key is always shown.
        ignitionKey.SetActive(true);
    }

    [PunRPC]
    public void IgnitionKey(int stateCurrent)
    {
        Debug.Log("IgnitionKey " + stateCurrent);
        // Any nonzero value counts as the key being on.
        if (stateCurrent == 0)
        {
            keyActivated = false;
        }
        else
        {
            keyActivated = true;
        }
    }

    [PunRPC]
    public void GasLever(int state)
    {
        gasLever = true;
        Debug.Log("GasLever");
        if (started)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("Move", RpcTarget.All);
            };
        }
    }

    [PunRPC]
    public void Move()
    {
        StartCoroutine(Moving());
    }

    IEnumerator Moving()
    {
        yield return new WaitForSeconds(2);
        if (PhotonNetwork.LocalPlayer.IsLocal)
        {
            PhotonNetwork.Destroy(levelManager.playerInstance);
        }
        cutscene.Play();
        gameObject.SetActive(false);
        print("Move");
    }
}
