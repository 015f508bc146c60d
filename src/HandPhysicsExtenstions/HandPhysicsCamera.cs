/*
 * Eases the camera toward the target position plus a world-space offset, covering
 * FollowTargetSpeed of the remaining gap per physics step: at 0.2 a 10-unit gap shrinks to 8 after
 * one step.
 */
using UnityEngine;

namespace HandPhysicsExtenstions
{
    [RequireComponent(typeof(Camera))]
    public class HandPhysicsCamera : MonoBehaviour
    {
        public Transform CameraTarget;
        [Range(0, 1)]
        public float FollowTargetSpeed = 0.2f;

        public Vector3 PositionOffset = new Vector3(0, 8, 5);

        private void FixedUpdate()
        {
            MoveCamera();
        }

        private void MoveCamera()
        {
            if (CameraTarget == null)
                return;

            transform.position = Vector3.Lerp(transform.position, CameraTarget.position + PositionOffset, FollowTargetSpeed);
        }
    }
}
