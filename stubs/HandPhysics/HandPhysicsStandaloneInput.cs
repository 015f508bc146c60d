// Stand-in for HandPhysicsStandaloneInput (HandPhysics asset): mouse buttons bend the fingers, mouse axes move or turn the hand.
using UnityEngine;

namespace HandPhysicsExtenstions
{
    public class HandPhysicsStandaloneInput : MonoBehaviour
    {
        public HandPhysicsController Controller;
        public bool ControlsEnabled = true;
        public bool following;
        public bool holdRotation;
        public KeyCode bendKey = KeyCode.Mouse0;
        public KeyCode rotateKey = KeyCode.Mouse1;
        public string moveY = "Mouse ScrollWheel";
        public float moveStep = 0.02f;
        public float rotateStep = 2f;

        void Awake()
        {
            if (Controller == null) Controller = GetComponent<HandPhysicsController>();
            if (Controller != null && Controller.handInput == null) Controller.handInput = this;
        }

        void Update()
        {
            if (Controller == null) return;
            holdRotation = ControlsEnabled && Input.GetKey(rotateKey);
            if (ControlsEnabled && Input.GetKeyDown(bendKey)) Controller.StartBendFingers();
            if (ControlsEnabled && Input.GetKeyUp(bendKey)) Controller.StopBendFingers();
            if (!ControlsEnabled && !following) return;
            float mx = Input.GetAxis("Mouse X"), my = Input.GetAxis("Mouse Y"), wheel = Input.GetAxis(moveY);
            if (holdRotation)
            {
                var wrist = Controller.Parts.Wrist != null ? Controller.Parts.Wrist.transform : Controller.transform;
                float s = rotateStep * Controller.sensitivityRotateHands;
                wrist.localRotation = wrist.localRotation * Quaternion.Euler(-my * s, mx * s, 0f);
                mx = my = 0f;
            }
            // A following hand only goes along with the active hand's height.
            if (!ControlsEnabled) mx = my = 0f;
            var move = new Vector3(mx, wheel, my) * (moveStep * Controller.sensitivityMovementHands);
            if (move == Vector3.zero) return;
            var forearm = Controller.Parts.Forearm != null ? Controller.Parts.Forearm.transform : Controller.transform;
            forearm.localPosition += move;
        }
    }
}
