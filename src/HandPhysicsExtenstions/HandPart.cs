/*
 * Gives other hand code cached access to a hand part's Collider, Rigidbody and ConfigurableJoint,
 * plus the controller that owns it. Each getter looks its component up on first use and again
 * whenever the cache compares equal to null, which with Unity's == also covers destroyed
 * components.
 */
using UnityEngine;

namespace HandPhysicsExtenstions
{
    /// <summary>
    /// Describes single hand part. Attach to each hand part game object
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class HandPart : MonoBehaviour
    {
        private Collider _collider;
        private Rigidbody _rigidbody;
        private ConfigurableJoint _joint;

        public Collider Collider
        {
            get
            {
                if (_collider == null)
                    _collider = GetComponent<Collider>();

                return _collider;
            }
        }

        public Rigidbody Rigidbody
        {
            get
            {
                // No RequireComponent backs this or Joint, so both return null when the component
                // is absent.
                if (_rigidbody == null)
                    _rigidbody = GetComponent<Rigidbody>();

                return _rigidbody;
            }
        }

        public ConfigurableJoint Joint
        {
            get
            {
                if (_joint == null)
                    _joint = GetComponent<ConfigurableJoint>();

                return _joint;
            }
        }

        public HandPhysicsController Controller { get; internal set; }
    }
}
