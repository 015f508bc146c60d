/*
 * Deals hand damage to the local player when this object collides with layer 9. Damage goes
 * through PlayerController.DamageCollisionLocal with the hit bone's index, force 1 and a health
 * change of -10.
 */
using UnityEngine;

public class ZombieHand : MonoBehaviour
{
    public Collider col;
    private bool kick = false;
    float time;

    private void Update()
    {
        if (kick)
        {
            time += Time.deltaTime;
            if (time > 0.3f)
            {
                kick = false;
                time = 0;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == 9)
        {
            // The hand collider is disabled at the first contact on that layer, before any other
            // check.
            col.enabled = false;

            if (collision.relativeVelocity.magnitude < 1 && kick)
            {
                return;
            }

            PlayerController _player = collision.gameObject.GetComponentInParent<PlayerController>();

            if (_player == null)
            {
                return;
            }

            // Проверка а мой ли находится в коллижн объекте(по ViewID)
            if (!_player.photonView.IsMine)
            {
                // Only the client that owns the hit player applies the damage, so it is counted
                // once.
                return;
            }

            Vector3 point = collision.contacts[0].point;
            Vector3 dir = -collision.contacts[0].normal;
            Rigidbody body = collision.rigidbody;

            // Array.IndexOf returns -1 when the hit rigidbody is not one of the player's bones.
            int indexBone = System.Array.IndexOf(_player.bones, body);

            _player.DamageCollisionLocal(dir, point, indexBone, 1, -10);
        }
    }
}
