/*
 * Stores checkpoint state with Easy Save 3 under keys built from each object's name plus a suffix.
 * Save writes positions, rotations, active flags, animator "State" bools, timeline flags and
 * kinematic flags. Objects destroyed since the last save are first collected in a separate
 * "Destroy" file. SendSaveFile sends the raw file to every client, present and future, through a
 * buffered RPC, and Load writes it locally and applies it. The master also stores the checkpoint
 * in the room properties and raises event 2 so that LevelManager shows "Saving...".
 */
using System.Collections;
using System.IO;
using UnityEngine;
using DitzelGames.FastIK;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class SaveManager : MonoBehaviour
{
    public string fileSave = "PointSave.es3";
    public int debugPointSave;

    public GameObject[] active;
    public Transform[] transforms;
    public Animator[] animators;
    public PlayTimeline[] playTimelines;
    public Rigidbody[] rigidbodies;

    public LevelManager levelManager;
    public PhotonView photonView;

    void Start()
    {
        // Removes destruction records left over from an earlier session so they do not reach the
        // next save.
        if (ES3.FileExists("Destroy" + fileSave))
        {
            ES3.DeleteFile("Destroy" + fileSave);
        }
    }

    [PunRPC]
    public void Save(int pointSave) {
        if (ES3.FileExists(fileSave)) {
            ES3.DeleteFile(fileSave);
        }

        // The new save starts as a copy of the destruction records, so destroyed objects keep
        // "Enable" = false. Destroyed transforms fail the null check below, so their entries are
        // not overwritten.
        ES3.CopyFile("Destroy" + fileSave, fileSave);
        ES3.Save("PointSave", pointSave, fileSave);
        // Deleted after copying so the next checkpoint records only newer destructions.
        ES3.DeleteFile("Destroy" + fileSave);

        foreach (Transform transform in transforms)
        {
            if (transform != null)
            {
                // Keys depend only on object names, so two saved objects with the same name
                // overwrite each other.
                ES3.Save(transform.name + "Position", transform.position, fileSave);
                ES3.Save(transform.name + "Rotation", transform.rotation, fileSave);
                ES3.Save(transform.name + "Enable", transform.gameObject.activeSelf, fileSave);
            }
        }
        foreach (Animator anim in animators)
        {
            ES3.Save(anim.name + "State", anim.GetBool("State"), fileSave);
        }

        foreach (PlayTimeline playTimeline in playTimelines)
        {
            if(playTimeline != null){
                ES3.Save(playTimeline.name + "Activated", playTimeline.activated, fileSave);
            }
        } foreach (Rigidbody rigidbody in rigidbodies)
        {
            if (rigidbody != null)
            {
                ES3.Save(rigidbody.name + "IsKinematic", rigidbody.isKinematic, fileSave);
            }
        }
        
        // Only the master writes "pointSave", which LevelManager.LoadingSave reads when a client
        // enters the room.
        if (PhotonNetwork.IsMasterClient) {
            Hashtable roomProperties = new Hashtable() { { "pointSave", pointSave } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProperties);

            string message = "Saving...";
            byte eventCode = 2;

            RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
            SendOptions sendOptions = new SendOptions { Reliability = true };
            PhotonNetwork.RaiseEvent(eventCode, new object[] { message }, raiseEventOptions, sendOptions);
        }
    }

    public void SaveDestroy(Transform transform) {
        if (transform != null) {
            // Records into the destruction file, not the main save; it is merged at the next Save.
            ES3.Save(transform.name + "Enable", false, "Destroy" + fileSave);
        }
    }

    public void SendSaveFile() {
        // Without a "PointSave" key nothing is sent and no Load runs.
        if (ES3.KeyExists("PointSave", fileSave)) {
            string jsonString = ES3.LoadRawString(fileSave);

                // AllBuffered runs Load on the sender too and caches the call on the server, so
                // players who join later also receive it.
                photonView.RPC("Load", RpcTarget.AllBuffered, jsonString);
        }
    }

    [PunRPC]
    public void Load(string jsonString) {
        // Overwrites the local file so later key lookups match the sender's save.
        ES3.SaveRaw(jsonString, fileSave);

        foreach (Transform transform in transforms)
        {
            if (transform != null)
            {
                // Rotation is loaded only when the position key exists, since Save writes both
                // together.
                if (ES3.KeyExists(transform.name + "Position", fileSave))
                {
                    transform.position = ES3.Load<Vector3>(transform.name + "Position", fileSave);
                    transform.rotation = ES3.Load<Quaternion>(transform.name + "Rotation", fileSave);
                }
                if (ES3.KeyExists(transform.name + "Enable", fileSave))
                {
                    bool enable = ES3.Load<bool>(transform.name + "Enable", fileSave);
                    transform.gameObject.SetActive(enable);
                }
            }
        }

        foreach (Animator anim in animators)
        {
            bool state = ES3.Load<bool>(anim.name + "State", fileSave);

            anim.SetBool("State", state);
            // The bool's text, "True" or "False", is used as the state name, so the controller
            // needs states with those names.
            anim.Play(state.ToString());
        }

        foreach (PlayTimeline playTimeline in playTimelines)
        {
            if (playTimeline != null){
                playTimeline.activated = ES3.Load<bool>(playTimeline.name + "Activated", fileSave);
            }
        }
        foreach (Rigidbody rigidbody in rigidbodies)
        {
            if (rigidbody != null)
            {
                rigidbody.isKinematic = ES3.Load<bool>(rigidbody.name + "IsKinematic", fileSave);
            }
        }
    }
}
