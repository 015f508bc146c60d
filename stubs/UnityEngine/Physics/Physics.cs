// Stand-in for UnityEngine.Physics queries and contact data (Unity physics): rays and sphere casts against the scene's colliders.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider == null ? null : collider.transform;
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider = null, Collider otherCollider = null)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
        }
    }

    // What OnCollisionEnter receives: the other collider and the contacts.
    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public Collision(Collider other, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
            // Without given contacts, one at the other collider facing against the motion.
            this.contacts = contacts != null && contacts.Length > 0 ? contacts
                : new[] { new ContactPoint(other.transform.position, -relativeVelocity.normalized, null, other) };
        }
        // The body's object when the collider has a Rigidbody, else the collider's own.
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        // Contacts are sent by the host (SendMessage), so there is no collision pass to leave these two out of.
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0, out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, 0, out hitInfo, maxDistance, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask, q);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask, q);

        // Nearest hit of a ray (radius 0) or swept sphere among enabled colliders of active objects in the mask.
        internal static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q, Func<Collider, bool> skip = null)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            // UseGlobal counts as Collide; Unity follows Physics.queriesHitTriggers instead, which
            // is true by default, so results match only while that setting stays on.
            bool triggers = q != QueryTriggerInteraction.Ignore;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0 || (skip != null && skip(c))) continue;
                if (c.Intersect(origin, dir, radius, out float d, out Vector3 n) && d <= best)
                {
                    best = d; found = true;
                    hit = new RaycastHit { point = origin + dir * d - n * radius, normal = n, distance = d, collider = c };
                }
            }
            return found;
        }
    }
}
