// Stand-in for SurfaceManager and enums (Footsteps asset): picks a random footstep clip for the ground collider's surface.
using System;
using UnityEngine;

namespace Footsteps
{
    public enum TriggeredBy { COLLISION_DETECTION, TRAVELED_DISTANCE }

    public enum ControllerType { RIGIDBODY, CHARACTER_CONTROLLER }

    public class SurfaceManager : MonoBehaviour
    {
        // A surface matches a collider whose tag or object name equals its name.
        [Serializable]
        public class SurfaceDefinition
        {
            public string name;
            public AudioClip[] footsteps = new AudioClip[0];
        }

        public static SurfaceManager singleton;
        public SurfaceDefinition[] definedSurfaces = new SurfaceDefinition[0];
        public AudioClip[] defaultSurface = new AudioClip[0];

        void Awake()
        {
            singleton = this;
        }

        void OnDestroy()
        {
            if (singleton == this) singleton = null;
        }

        public AudioClip GetFootstep(Collider groundCollider, Vector3 worldPosition)
        {
            var clips = defaultSurface;
            if (groundCollider != null)
                foreach (var s in definedSurfaces)
                    if (s != null && (groundCollider.tag == s.name || groundCollider.gameObject.name == s.name))
                    {
                        clips = s.footsteps;
                        break;
                    }
            return clips == null || clips.Length == 0 ? null : clips[UnityEngine.Random.Range(0, clips.Length)];
        }
    }
}
