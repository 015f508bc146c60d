/*
 * An empty component with no members; the player prefab adds it as playerEat.
 */
using UnityEngine;

public class PlayerEat : MonoBehaviour
{
}
