// Stand-in for UnityEngine.AI.NavMeshAgent (Unity navigation): walks its transform straight to the destination, no navmesh.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        public bool isStopped, updatePosition = true, updateRotation = true;
        [NonSerialized] public bool hasPath;
        [NonSerialized] public Vector3 velocity;
        Vector3 target;

        public bool pathPending => false;
        public Vector3 destination { get => target; set => SetDestination(value); }
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0;
        public Vector3 desiredVelocity => hasPath && !isStopped && remainingDistance > stoppingDistance ? (target - transform.position).normalized * speed : Vector3.zero;

        /// <summary>
        /// Accepts any point and always returns true; Unity's agent returns false when the point
        /// cannot be placed on the navmesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        protected internal override void OnEngineUpdate()
        {
            velocity = Vector3.zero;
            float dt = Time.deltaTime, left = remainingDistance - stoppingDistance;
            if (!hasPath || isStopped || dt <= 0 || left <= 0) return;
            Vector3 step = (target - transform.position).normalized * Mathf.Min(speed * dt, left);
            velocity = step / dt;
            if (updatePosition) transform.position += step;
            Vector3 flat = new Vector3(step.x, 0, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
