// Stand-in for the uGUI controls (Unity UI): Button, Toggle, Slider and Dropdown values that raise their UnityEvents on change.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Unlike Unity, which also honours enclosing CanvasGroups, this stub checks only the flag
        /// and isActiveAndEnabled.
        /// </summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        // What a click does: invokes onClick when the button is active and interactable.
        public void Press() { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        float v;

        float Fix(float x)
        {
            x = x < minValue ? minValue : x > maxValue ? maxValue : x;
            return wholeNumbers ? MathF.Round(x) : x;
        }

        public float value { get => Fix(v); set { float n = Fix(value); if (n == v) return; v = n; onValueChanged.Invoke(n); } }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();
        int v;

        public int value
        {
            get => v;
            set
            {
                if (options.Count == 0 || value == v) return;
                v = Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// Sets only the caption text, empty for an index past the list; Unity also updates
        /// captionImage and clamps the index.
        /// </summary>
        public void RefreshShownValue() { if (captionText != null) captionText.text = v < options.Count ? options[v].text : ""; }
    }
}
