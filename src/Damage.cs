/*
 * Tracks an object's health and breaks the object once. Damaging adds the amount. The first time
 * health reaches zero or below, Damaged deals −100 to each linked damageObject, spawns one
 * networked object per spawn point and destroys this object on all clients.
 */
using Photon.Pun;
using UnityEngine;

public class Damage : MonoBehaviour
{
    public bool prefix;

    public string displayName = "Object";

    public string nameCreateObject;

    public float health = 100;

    public GameObject[] spawns;

    public GameObject[] damageObjects;

    public PhotonView photonView;

    bool damaged;

    string nameObject;

    public void Damaging(float damage)
    {
        health += damage;
        if (health <= 0)
        {
            if (!damaged)
            {
                damaged = true;
                Damaged();
            }
        }
    }

    public void Damaged()
    {
        foreach (GameObject damageObject in damageObjects)
        {
            if (damageObject != null)
            {
                damageObject.GetComponent<Damage>().Damaging(-100);
            }
        }
        int prefixInt = 0;
        foreach (GameObject obj in spawns)
        {
            nameObject = nameCreateObject;
            if (prefix == true)
            {
                prefixInt++;
                // With prefix set, names are numbered from 1: Crate gives Crate_01, Crate_02, and
                // so on, and the tenth becomes Crate_010.
                nameObject = string.Format("{0}_0{1}", nameCreateObject, prefixInt);
            }
            PhotonNetwork.Instantiate(nameObject, obj.transform.position, obj.transform.rotation);
        }
        photonView.RPC("DestroyObject", RpcTarget.All);
    }
}
