/*
 * Holds the hand's serialized settings: wrist and finger tuning values edited in the Inspector,
 * and HandParts, which gathers the forearm, wrist and every finger part into one array so
 * operations can cover the whole hand. GetAll feeds SetController, IgnoreCollisions,
 * DisableAllCollisions and CheckIfNull, and it puts null entries in its result for missing parts
 * so that CheckIfNull can report an incomplete setup.
 */
using System;
using UnityEngine;

namespace HandPhysicsExtenstions
{
    // Configuration for many parts of hand

    /// <summary>
    /// Exposes configurable values related to wrist behavior
    /// </summary>
    [Serializable]
    public sealed class WristConfig
    {
        [Tooltip("Rotation speed along joint X axis")]
        public float RotationSpeed = 8;
        [Tooltip("Determines rotation responsivity. Set it to 1 for full control")]
        [Range(0, 1)]
        public float RotationHardness = 0.2f;
        [Tooltip("If enabled, wrist will always return to its initial rotation")]
        public bool HoldRotation = true;
    }
    
    /// <summary>
    /// Exposed configurable values related to finger behavior
    /// </summary>
    [Serializable]
    public sealed class FingersConfig
    {
        [Space]
        [Tooltip("If enabled, only objects with PickableObject component attached may be picked")]
        public bool AttachPickableOnly;

        [Tooltip("Sets rotation mode for finger parts")]
        public FingerRotationMode RotationMode = FingerRotationMode.Smooth;
        [Tooltip("Determines rotation speed for all finger parts")]
        public float BendSpeed = 8;
        [Tooltip("Determines joint break force for attached object")]
        public float ForceToDetachObject = Mathf.Infinity;
    }

    // Configuration of many parts of hand
    
    [Serializable]
    public struct HandParts
    {
        public HandPart Forearm;
        public HandPart Wrist;
        public Finger[] Fingers;

        public void SetController(HandPhysicsController controller)
        {
            // The loop does not skip nulls from GetAll, so call this once CheckIfNull returns
            // false.
            foreach (var part in GetAll())
                part.Controller = controller;
        }

        /// <summary>
        /// Enables or disables collisions with actor rigidbody all game object handled by controller
        /// </summary>
        public void IgnoreCollisions(Rigidbody rigidbody, bool ignore)
        {
            // Only the rigidbody's first Collider is paired with the parts; a body with no
            // collider is skipped silently.
            var col = rigidbody.GetComponent<Collider>();
            if (col == null)
                return;

            var parts = GetAll();

            foreach (var part in parts) 
                Physics.IgnoreCollision(col, part.Collider, ignore);
        }

        public void DisableAllCollisions()
        {
            var parts = GetAll();

            // Covers every ordered pair, self-pairs included, so n parts make n*n calls, such as
            // 289 for 17 parts.
            for (int i = 0; i < parts.Length; i++)
                for (int j = 0; j < parts.Length; j++)
                    Physics.IgnoreCollision(parts[i].Collider, parts[j].Collider, true);
        }

        /// <summary>
        /// Returns array of all configured game objects as HandPart objects
        /// </summary>
        public HandPart[] GetAll()
        {
            var list = new System.Collections.Generic.List<HandPart>();

            list.Add(Forearm);
            list.Add(Wrist);

            // An empty finger array adds a null marker so CheckIfNull reports the hand as
            // incomplete; a null Fingers array would throw on Length.
            if (Fingers.Length == 0)
            {
                list.Add(null);
                return list.ToArray();
            }

            for (int i = 0; i < Fingers.Length; i++)
            {
                // A missing finger likewise becomes one null entry rather than being skipped.
                if (Fingers[i] != null)
                    list.AddRange(Fingers[i].Parts);
                else
                    list.Add(null);
            }

            return list.ToArray();
        }

        public bool CheckIfNull()
        {
            foreach (var part in GetAll()) 
                if (part == null) 
                    return true;

            return false;
        }
    }
}
