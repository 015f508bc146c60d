// Stand-in for UnityEngine colliders and CharacterController (Unity physics): shapes as data, ray tests, a controller that moves its transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Local box of the shape; the default is the unit cube (a mesh collider's default mesh).
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }

        public Bounds bounds
        {
            get
            {
                LocalBox(out Vector3 c, out Vector3 s);
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        // Ray (unit dir) or swept sphere against the oriented box; false when the origin starts inside.
        internal virtual bool Intersect(Vector3 origin, Vector3 dir, float radius, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            LocalBox(out Vector3 c, out Vector3 s);
            Transform t = transform;
            Vector3 lo = t.InverseTransformPoint(origin), ld = t.InverseTransformPoint(origin + dir) - lo, sc = t.lossyScale;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = At(lo, i) - At(c, i), d = At(ld, i), k = Mathf.Abs(At(sc, i));
                float h = At(s, i) * 0.5f + (k > 1e-6f ? radius / k : 0);
                if (Mathf.Abs(d) < 1e-9f) { if (Mathf.Abs(o) > h) return false; continue; }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                if (Mathf.Min(t1, t2) > tmin) { tmin = Mathf.Min(t1, t2); axis = i; sign = d > 0 ? -1 : 1; }
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            if (axis < 0 || tmin > tmax || tmin < 0) return false;
            dist = tmin;
            Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            normal = t.TransformDirection(n * sign * Mathf.Sign(At(sc, axis)));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * radius * 2; }

        internal override bool Intersect(Vector3 origin, Vector3 dir, float castRadius, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            Vector3 sc = transform.lossyScale, wc = transform.TransformPoint(center);
            float r = radius * Mathf.Max(Mathf.Abs(sc.x), Mathf.Max(Mathf.Abs(sc.y), Mathf.Abs(sc.z))) + castRadius;
            Vector3 m = origin - wc;
            float b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - r * r, disc = b * b - c;
            if (c <= 0 || b > 0 || disc < 0) return false;
            dist = -b - MathF.Sqrt(disc);
            normal = (origin + dir * dist - wc).normalized;
            return true;
        }
    }

    // Capsules are tested as their enclosing box.
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = CapsuleSize(radius, height, direction); }
        internal static Vector3 CapsuleSize(float r, float h, int dir)
        {
            float l = Mathf.Max(h, 2 * r);
            return new Vector3(dir == 0 ? l : 2 * r, dir == 1 ? l : 2 * r, dir == 2 ? l : 2 * r);
        }
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// No test reads this mesh, so the shape never follows it, unlike Unity's mesh collider.
        /// </summary>
        public Mesh sharedMesh;
    }

    public class WheelCollider : Collider
    {
        /// <summary>
        /// motorTorque, brakeTorque and steerAngle are only stored: nothing in this class turns or
        /// drives the wheel, which Unity's wheel simulation does.
        /// </summary>
        public float radius = 0.5f, motorTorque, brakeTorque, steerAngle;
        // Revolutions per minute of a wheel rolling at its body's forward speed.
        public float rpm
        {
            get
            {
                Rigidbody rb = attachedRigidbody;
                return rb == null || radius <= 0 ? 0 : Vector3.Dot(rb.velocity, transform.forward) / (2 * Mathf.PI * radius) * 60;
            }
        }
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = Vector3.zero; s = Vector3.one * 2 * radius; }
        // Rays pass through wheels; the wheel only carries its body on the ground.
        internal override bool Intersect(Vector3 o, Vector3 d, float r, out float dist, out Vector3 n) { dist = 0; n = Vector3.zero; return false; }
    }

    public class CharacterController : Collider
    {
        public float height = 2f, radius = 0.5f;
        public Vector3 center = Vector3.zero;
        /// <summary>
        /// Settable fields here; Unity's isGrounded and velocity are read-only and set by the
        /// controller's own moves.
        /// </summary>
        [NonSerialized] public bool isGrounded;
        [NonSerialized] public Vector3 velocity;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = CapsuleCollider.CapsuleSize(radius, height, 1); }

        // Moves the transform; a downward move stops on the first solid collider below the controller's foot, and only that grounds it.
        public void Move(Vector3 motion)
        {
            if (!enabled) return;
            Transform t = transform;
            Vector3 start = t.position;
            isGrounded = false;
            if (motion.y < 0)
            {
                float foot = bounds.min.y, skin = 0.01f;
                Vector3 o = new Vector3(start.x, foot + skin, start.z);
                isGrounded = Physics.Cast(o, Vector3.down, 0, out RaycastHit hit, skin - motion.y, Physics.AllLayers, QueryTriggerInteraction.Ignore, c => c.transform.IsChildOf(t));
                if (isGrounded) motion.y = Mathf.Min(0, skin - hit.distance);
            }
            t.position = start + motion;
            if (Time.deltaTime > 0) velocity = motion / Time.deltaTime;
        }

        // Horizontal speed per second; falls at gravity's speed.
        public bool SimpleMove(Vector3 speed)
        {
            Move(new Vector3(speed.x, Physics.gravity.y, speed.z) * Time.deltaTime);
            return isGrounded;
        }
    }
}
