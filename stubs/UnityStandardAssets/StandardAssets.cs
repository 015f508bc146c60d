// Stand-in for Unity Standard Assets (UnityStandardAssets): cross-platform input over Input, and a third-person mover.
using UnityEngine;
using UnityEngine.AI;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) { return Input.GetAxis(name); }
        public static bool GetButton(string name) { return Input.GetButton(name); }
        public static bool GetButtonDown(string name) { return Input.GetButtonDown(name); }
        public static bool GetButtonUp(string name) { return Input.GetButtonUp(name); }
    }
}

namespace UnityStandardAssets.Characters.ThirdPerson
{
    public class ThirdPersonCharacter : MonoBehaviour
    {
        public float moveSpeedMultiplier = 1f;
        [System.NonSerialized] public bool crouching, jumping;

        // Turns the body to face the horizontal move and walks it, unless a NavMeshAgent already moves this transform.
        public void Move(Vector3 move, bool crouch, bool jump)
        {
            crouching = crouch;
            jumping = jump;
            Vector3 flat = new Vector3(move.x, 0f, move.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
            NavMeshAgent agent = GetComponentInChildren<NavMeshAgent>();
            if (agent == null || !agent.enabled || !agent.updatePosition)
                transform.position += move * moveSpeedMultiplier * Time.deltaTime;
        }
    }
}
