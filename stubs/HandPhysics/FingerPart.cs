// Stand-in for the finger types of the HandPhysics asset: finger bend state and the rigidbodies each finger part touches.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HandPhysicsExtenstions
{
    public delegate void ObjectDetached();

    public enum FingerRotationMode { Smooth, Instant }

    [Serializable]
    public class Finger
    {
        public FingerPart[] Parts = new FingerPart[0];
        public bool IsBending { get; internal set; }
        [NonSerialized] public float Bend;

        // Moves the bend amount (0 open .. 1 closed) toward the wanted pose and turns the parts.
        internal void Step(float maxDelta)
        {
            float target = IsBending ? 1f : 0f;
            if (Bend == target) return;
            Bend = Mathf.Clamp01(Bend + (IsBending ? maxDelta : -maxDelta));
            foreach (var p in Parts)
                if (p != null) p.transform.localRotation = p.restRotation * Quaternion.Euler(p.BendAngle * Bend, 0f, 0f);
        }
    }

    public class FingerPart : HandPart
    {
        public FingerPartTrigger Trigger;
        public float BendAngle = 60f;
        [NonSerialized] public List<Rigidbody> TouchingObjects = new List<Rigidbody>();
        [NonSerialized] public bool IsTouchingAnyObject;
        [NonSerialized] internal Quaternion restRotation;

        void Awake()
        {
            if (Trigger == null) Trigger = GetComponentInChildren<FingerPartTrigger>(true);
            if (Trigger != null) Trigger.ParentFingerPart = this;
        }

        void Start()
        {
            restRotation = transform.localRotation;
            Awake();
        }
    }
}
