/*
 * Drives a cassette deck whose buttons and holder state arrive as RPCs. Button 0 saves only when a
 * cassette is inserted and the holder is closed. Saving has the owner send Save with pointSave to
 * the save manager, plays the sound, removes the cassette and turns the deck trigger back on after
 * 2.538 seconds. Button 1 sets the hinge spring to swing the holder to −45. No button does
 * anything while a save is running.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class CassettePlayer : MonoBehaviour
{
    public int pointSave;
    public bool open;
    public bool cassette;
    public GameObject triggerDeck;
    public GameObject cassetteMesh;
    public PhotonView saveManagerPhotonView;
    public AudioSource audioSource;

    HingeJoint joint;

    PhotonView photonView;

    bool saving;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        joint = GetComponent<HingeJoint>();
    }

    [PunRPC]
    public void ButtonPressed(int inf)
    {
        if (!saving)
        {
            if (inf == 0)
            {
                //Save Game
                if (cassette)
                {
                    if (!open)
                    {
                        StartCoroutine(Saving());
                        saving = true;
                    }
                }
            }
            else if (inf == 1)
            {
                //Eject Cassette
                JointSpring spring = joint.spring;
                spring.spring = 50;
                spring.damper = 5;
                spring.targetPosition = -45;
                joint.spring = spring;
            }
        }
    }

    [PunRPC]
    public void CassetteHolder(int inf)
    {
        if (inf == 0)
        {
            open = false;
        }
        else if (inf == 1)
        {
            open = true;
        }
    }

    [PunRPC]
    public void CassetteAttached(bool attached)
    {
        triggerDeck.SetActive(false);
        // The deck trigger is turned off here and comes back on only at the end of Saving.
        cassette = attached;
        cassetteMesh.SetActive(true);
    }

    IEnumerator Saving()
    {
        saving = true;
        if (photonView.IsMine)
        {
            saveManagerPhotonView.RPC("Save", RpcTarget.All, pointSave);
        }
        audioSource.Play();
        cassette = false;
        cassetteMesh.SetActive(false);
        yield return new WaitForSeconds(2.538f);
        triggerDeck.SetActive(true);
        saving = false;
    }
}
