/*
 * Spins its object around its local Z axis at speed degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Loader : MonoBehaviour
{
    public float speed = 180;

    void Update()
    {
        transform.Rotate(0, 0, speed * Time.deltaTime);
    }
}
