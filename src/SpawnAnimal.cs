/*
 * Spawns a creature when an event with code 3 carries the view ID of an object within maxDist of
 * this spawner. The creature is created over the network at the spawn point. The StartSetting RPC
 * then tells every client's copy to head for that object, and later for targetDestroy.
 */
using System.Collections;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class SpawnAnimal : MonoBehaviourPunCallbacks, IOnEventCallback
{
    public GameObject enemyPrefab;
    public Transform spawn;
    public PhotonView targetCurrent;
    public PhotonView targetDestroy;
    public float maxDist = 5f;
    
    public override void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
        base.OnEnable();
    }

    public override void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
        base.OnDisable();
    }

    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent.Code == 3)
        {
            object[] customData = photonEvent.CustomData as object[];

            // Events whose payload is not an object array starting with an int view ID are
            // ignored.
            if (customData == null || customData.Length == 0 || !(customData[0] is int))
            {
                return;
            }

            int viewId  = (int)customData[0];
            
            PhotonView view = PhotonView.Find(viewId);

            if (view == null)
            {
                return;
            }

            Transform tr = view.gameObject.transform;

            // Runs on each client that receives the event and can find that object.
            if (Vector3.Distance(tr.position, transform.position) < maxDist)
            {
                Spawn(viewId);
            }
        }


    }

    private void Spawn(int idTarget)
    {
        // The prefab is instantiated by name, so PhotonNetwork.Instantiate must be able to load it
        // under that name; interest group 0.
        GameObject instance = PhotonNetwork.Instantiate(enemyPrefab.name, spawn.position, spawn.rotation, 0);
        PhotonView pwInstance = instance.GetComponent<PhotonView>();
        // Sent to all clients so each copy stores the destroy ID and its first target.
        pwInstance.RPC("StartSetting", RpcTarget.All, idTarget, targetDestroy.ViewID);
    }
}
