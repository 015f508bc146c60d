// Stand-in for Final IK (RootMotion.FinalIK): IK components as plain solver settings (no solving); HitReaction records the last hit.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }

    [Serializable] public class IKEffector { public float positionWeight, rotationWeight; }
    [Serializable] public class IKConstraintBend { public float weight; }
    [Serializable] public class FBIKChain { public IKConstraintBend bendConstraint = new IKConstraintBend(); }

    [Serializable]
    public class IKSolverFullBodyBiped
    {
        public IKEffector leftHandEffector = new IKEffector(), rightHandEffector = new IKEffector();
        public FBIKChain leftArmChain = new FBIKChain(), rightArmChain = new FBIKChain();
    }

    [Serializable] public class IKSolverAim { public float IKPositionWeight = 1f; }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public class LookAtIK : MonoBehaviour { }

    public class HitReaction : MonoBehaviour
    {
        [NonSerialized] public Collider lastCollider;
        [NonSerialized] public Vector3 lastForce;
        [NonSerialized] public int hitCount;

        /// <summary>
        /// Only records and counts the hit; Final IK's HitReaction also starts an animated offset
        /// of the bones hit.
        /// </summary>
        public void Hit(Collider collider, Vector3 force, Vector3 point)
        {
            lastCollider = collider;
            lastForce = force;
            hitCount++;
        }
    }
}
