/*
 * Runs on every client but acts only for that client's own player. When the player enters the
 * trigger, the creature's Attack RPC goes to all clients and health is lowered locally. This
 * repeats once per second while the player stays inside, and a dead player ends the cycle with
 * Normal sent to all clients.
 */
using System;
using Photon.Pun;
using UnityEngine;

public class AnimalEat : MonoBehaviour
{
    public PhotonView photonView;
    public float damage = -15f;

    private GameObject enemy;
    private float timeEating;
    private bool eating;
    private string message;

    private void Start()
    {
        // Example: a creature named "AnimalFox(Clone)" gives "Fox Attack -15".
        message = photonView.gameObject.name.ToString().Replace("(Clone)", "").Replace("Animal", "") + " Attack " + damage.ToString();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            // Each client handles only its own player, so each player takes damage on one client
            // only.
            if (other.gameObject.GetComponentInParent<PhotonView>().IsMine)
            {
                enemy = other.gameObject;
                eating = true;
                Eating();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (other.gameObject.GetComponentInParent<PhotonView>().IsMine)
            {
                timeEating = 0;
                eating = false;
            }       
        }
    }

    private void Update()
    {
        if (eating && enemy != null)
        {
            timeEating += Time.deltaTime;
            // One bite per second inside the trigger; leaving resets the timer.
            if (timeEating > 1f)
            {
                Eating();
                timeEating = 0;
            } 
        }
    }

    private void Eating()
    {
        photonView.RPC("Attack", RpcTarget.All);
        
        PlayerController player = enemy.gameObject.GetComponentInParent<PlayerController>();

        if (player.dead)
        {
            timeEating = 0;
            eating = false;
            photonView.RPC("Normal", RpcTarget.All);
            return;    
        }
        
        player.PlaySoundDamage();           
        // damage is negative, so this lowers health.
        player.UpdateHelth(damage);
    }
}
