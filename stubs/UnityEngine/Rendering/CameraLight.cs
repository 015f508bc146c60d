// Stand-in for UnityEngine.Camera and Light (Unity rendering): settings as data; Camera.main finds the enabled "MainCamera"; cameras render each frame.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.CompareTag("MainCamera"));
        // The lights that were on while this camera last rendered.
        [NonSerialized] public Light[] renderedLights = new Light[0];

        // Called by the frame loop after LateUpdate: the camera's scripts hear OnPreCull and OnPreRender, it renders, then OnPostRender.
        internal void Render()
        {
            gameObject.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
            gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
            renderedLights = FindObjectsOfType<Light>();
            gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }
}
