// Stand-in for UnityEngine.Rigidbody (Unity physics): forces change velocity; a free body moves, falls and lands on colliders below.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1f, drag;
        public bool isKinematic, useGravity = true;

        /// <summary>
        /// Changes velocity at once; Unity accumulates forces and applies them at the next physics
        /// step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float m = mass > 0 ? mass : 1;
            velocity += mode == ForceMode.Force ? force / m * Time.fixedDeltaTime
                : mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime
                : mode == ForceMode.Impulse ? force / m : force;
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void MovePosition(Vector3 position) => transform.position = position;

        // A body held by a joint stays with it; otherwise velocity and gravity move it until it lands.
        protected internal override void OnEngineUpdate()
        {
            float dt = Time.deltaTime;
            if (isKinematic || dt <= 0 || GetComponent<Joint>() != null) return;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Clamp01(1 - drag * dt);
            Vector3 move = velocity * dt;
            if (move.y < 0)
            {
                float foot = transform.position.y, skin = 0.01f;
                foreach (Collider c in GetComponentsInChildren<Collider>())
                    if (!c.isTrigger && c.enabled && c.attachedRigidbody == this) foot = Mathf.Min(foot, c.bounds.min.y);
                Vector3 o = new Vector3(transform.position.x, foot + skin, transform.position.z);
                if (Physics.Cast(o, Vector3.down, 0, out RaycastHit hit, skin - move.y, Physics.AllLayers, QueryTriggerInteraction.Ignore, c => c.attachedRigidbody == this))
                {
                    move.y = Mathf.Min(0, skin - hit.distance);
                    velocity = Vector3.zero;
                }
            }
            transform.position += move;
        }
    }
}
