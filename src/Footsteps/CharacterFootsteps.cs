/*
 * Plays surface-dependent footstep sounds for a character. Each frame it sphere-casts down for
 * ground and plays a landing clip on the frame grounding begins. In TRAVELED_DISTANCE mode it also
 * turns the animator's Forward and Turn values into a speed tier, which fills a step counter until
 * the tier's step length is reached. Clips come from SurfaceManager.singleton using the collider
 * and point of the latest ground hit, so CheckGround has to run before any clip is picked.
 * TryPlayFootstep lets outside callers trigger a step, gated on the same grounded state.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Footsteps
{
    /// <summary>
    /// Handles playing character footsteps.
    /// </summary>
    public class CharacterFootsteps : MonoBehaviour
    {

        [Tooltip("The method of triggering footsteps.")]
        [SerializeField] TriggeredBy triggeredBy;
        [Tooltip("This is used to determine what distance has to be traveled in order to play the footstep sound.")]
        [SerializeField] float distanceBetweenSteps;
        [Tooltip("To know how much the character moved, a reference to a rigidbody / character controller is needed.")]
        [SerializeField] ControllerType controllerType;
        Rigidbody characterRigidbody;
        CharacterController characterController;
        public Animator animatorController;
        [Tooltip("You need an audio source to play a footstep sound.")]
        [SerializeField] AudioSource audioSource;
        [Tooltip("What are the layers that should be taken into account when checking for ground.")]
        [SerializeField] LayerMask groundLayers;
        [Range(0, 5)]
        public float runStepLenghten = 0.81f;

        [Range(0, 5)]
        public float walkStepLenghten = 0.52f;

        [SerializeField] float minVolume = 0.05f;
        [SerializeField] float maxVolume = 0.15f;

        [Tooltip("If this is enabled, you can see how far the script will check for ground, and the radius of the check.")]
        [SerializeField] bool debugMode = true;
        [Tooltip("How high, relative to the character's pivot point the start of the ray is.")]
        [SerializeField] float groundCheckHeight = 0.5f;
        [Tooltip("What is the radius of the ray.")]
        [SerializeField] float groundCheckRadius = 0.5f;
        [Tooltip("How far the ray is casted.")]
        [SerializeField] float groundCheckDistance = 0.3f;

        public float maxSpeedWalk = 0.65f;
        public float maxSpeedRun = 1.2f;
        // Privates
        Transform thisTransform;
        RaycastHit currentGroundInfo;

        float stepCycleProgress;

        float lastPlayTime;
        bool previouslyGrounded;
        bool isGrounded;
        public float speedForward;
        public float speedTurn;
        public float speed;

        void Start()
        {
            // A mask value of 0 matches no layer, so the cast could never hit; 1 selects only
            // layer 0, Unity's Default layer.
            if (groundLayers.value == 0)
            {
                groundLayers = 1;
            }

            characterRigidbody = gameObject.GetComponent<Rigidbody>();
            characterController = gameObject.GetComponent<CharacterController>();

            thisTransform = transform;

            //Check for configuration errors!
            string configurationErrors = "";

            if (configurationErrors != "")
            {
                Debug.LogError(configurationErrors);
                enabled = false;
            }
        }

        void Update()
        {
            CheckGround();

            if (triggeredBy == TriggeredBy.TRAVELED_DISTANCE)
            {
                // animatorController must be assigned in this mode; both parameters are made
                // positive so backward motion and turning either way count as speed.
                speedForward = animatorController.GetFloat("Forward");
                speedTurn = animatorController.GetFloat("Turn");

                if (speedForward < 0f)
                {
                    speedForward = -speedForward;
                }

                if (speedTurn < 0f)
                {
                    speedTurn = -speedTurn;
                }

                // Either axis alone can pick the tier. Example: Forward 0.8 and Turn 0.1 exceed
                // maxSpeedWalk 0.65 but not maxSpeedRun 1.2, so speed is 1 and steps are 0.52
                // apart.
                if (speedForward > maxSpeedRun || speedTurn > maxSpeedRun)
                {
                    speed = 2f;
                    distanceBetweenSteps = runStepLenghten;
                }
                else if (speedForward > maxSpeedWalk || speedTurn > maxSpeedWalk)
                {
                    speed = 1f;
                    distanceBetweenSteps = walkStepLenghten;
                }
                else
                {
                    speed = 0f;
                    // With speed 0 the counter does not grow; leftover progress is kept, not
                    // reset, while idle.
                    distanceBetweenSteps = 100f;
                }

                if (isGrounded)
                {
                    // Progress counts speed-scaled seconds, not metres: walking (1, 0.52) plays a
                    // step about every 0.52 s, running (2, 0.81) about every 0.405 s. Airborne
                    // frames add nothing.
                    AdvanceStepCycle(speed * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Plays footsteps based on input parameters.
        /// </summary>
        public void TryPlayFootstep()
        {
            //If we should only play when colliding with the ground, make sure we're grounded.
            if (isGrounded)
            {
                //Handle Surface here.
                PlayFootstep();
            }
        }

        void PlayLandSound()
        {
            // Uses the hit from this frame's successful cast and plays at full volume, unlike
            // regular steps.
            AudioClip footstep = SurfaceManager.singleton.GetFootstep(currentGroundInfo.collider, currentGroundInfo.point);

            if (footstep != null)
            {
                audioSource.PlayOneShot(footstep);
            }
        }

        void AdvanceStepCycle(float increment)
        {
            stepCycleProgress += increment;

            // Resetting to 0 drops any overshoot: if progress reaches 0.53 against 0.52, the next
            // step still needs a full 0.52.
            if (stepCycleProgress >= distanceBetweenSteps)
            {
                stepCycleProgress = 0;
                PlayFootstep();
            }
        }

        void PlayFootstep()
        {
            AudioClip footstep = SurfaceManager.singleton.GetFootstep(currentGroundInfo.collider, currentGroundInfo.point);

            // Float Random.Range includes both ends, so with defaults each step plays at a volume
            // between 0.05 and 0.15.
            float volume = UnityEngine.Random.Range(minVolume, maxVolume);

            if (footstep)
            {
                audioSource.PlayOneShot(footstep, volume);
            }
        }

        private void OnDrawGizmos()
        {
            if (debugMode)
            {
                //Draw the ground check sphere
                Gizmos.DrawWireSphere(transform.position + Vector3.up * groundCheckHeight, groundCheckRadius);

                //Draw the ray for the ground check
                Gizmos.color = Color.red;
                // Length is distance plus radius, so the tip marks the lowest point of the
                // sweeping sphere: with defaults the sphere starts with its bottom at the pivot
                // and the tip lands 0.3 below it.
                Gizmos.DrawRay(transform.position + Vector3.up * groundCheckHeight, Vector3.down * (groundCheckDistance + groundCheckRadius));

            }
        }

        void CheckGround()
        {
            previouslyGrounded = isGrounded;

            // SphereCast skips colliders already overlapping the start sphere, and trigger
            // colliders are ignored.
            if (Physics.SphereCast(new Ray(thisTransform.position + Vector3.up * groundCheckHeight, Vector3.down), groundCheckRadius, out currentGroundInfo, groundCheckDistance, groundLayers, QueryTriggerInteraction.Ignore))
            {
                isGrounded = true;
            }
            else
            {
                isGrounded = false;
            }

            // Rising edge only; isGrounded starts false, so a character that begins on the ground
            // hears a landing on its first Update.
            if (!previouslyGrounded && isGrounded)
            {
                PlayLandSound();
            }
        }
    }
}
