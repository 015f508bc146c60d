// Stand-in for the uGUI graphics (Unity UI): Text, Image, ICanvasRaycastFilter, Canvas and CanvasGroup as plain data; ContentSizeFitter counts layout rebuilds.
using System;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
    }

    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        // How often the fitter marked its layout for rebuild, as it does on enable.
        [NonSerialized] public int layoutRebuilds;
        protected internal override void OnEngineEnable() { layoutRebuilds++; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public bool interactable = true, blocksRaycasts = true;
    }
}
