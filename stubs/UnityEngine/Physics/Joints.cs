// Stand-in for UnityEngine joints (Unity physics): settings as data; a fixed joint keeps its body at its pose relative to the connected body.
using System;

namespace UnityEngine
{
    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public class Joint : Component
    {
        /// <summary>
        /// Only stored: nothing in this class breaks the joint when force or torque exceeds these,
        /// as Unity does.
        /// </summary>
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
        Rigidbody body;
        Vector3 relPos;
        Quaternion relRot = Quaternion.identity;

        public Rigidbody connectedBody
        {
            get => body;
            set
            {
                body = value;
                if (body == null) return;
                relPos = body.transform.InverseTransformPoint(transform.position);
                relRot = Quaternion.Inverse(body.transform.rotation) * transform.rotation;
            }
        }

        internal void Follow()
        {
            if (body == null) return;
            transform.position = body.transform.TransformPoint(relPos);
            transform.rotation = body.transform.rotation * relRot;
        }
    }

    public class FixedJoint : Joint
    {
        protected internal override void OnEngineUpdate() => Follow();
    }

    public class HingeJoint : Joint
    {
        public bool useSpring, useMotor;
        public JointSpring spring;
    }

    public class ConfigurableJoint : Joint { }
}
