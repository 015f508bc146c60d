// Stand-in for UnityEngine.Camera and Light (Unity rendering): settings as data; Camera.main finds the enabled "MainCamera".
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.CompareTag("MainCamera"));
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }
}
