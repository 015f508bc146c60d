// Stand-in for the Zone UI kit (Michsky.UI.Zone): panel switching, switches, selectors, blur and timed events without animation.
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.Zone
{
    public class MainPanelManager : MonoBehaviour
    {
        public List<GameObject> panels = new List<GameObject>();
        public int currentPanelIndex;

        public void PanelAnim(int newPanel)
        {
            currentPanelIndex = newPanel;
            for (int i = 0; i < panels.Count; i++)
                if (panels[i] != null) panels[i].SetActive(i == newPanel);
        }
    }

    public class SwitchManager : MonoBehaviour
    {
        public bool isOn;

        public void SetAnimateSwitch(bool on) { isOn = on; }
    }

    public class HorizontalSelector : MonoBehaviour
    {
        public List<string> elements = new List<string>();
        public int index;
        public TextMeshProUGUI label;

        public void SetIndex(int newIndex)
        {
            index = newIndex;
            if (label != null && index >= 0 && index < elements.Count) label.text = elements[index];
        }
    }

    public class BlurManager : MonoBehaviour
    {
        public bool isBlurred;

        public void BlurInAnim() { isBlurred = true; }
        public void BlurOutAnim() { isBlurred = false; }
    }

    public class TimedAction : MonoBehaviour
    {
        public float timer = 1f;
        public UnityEvent timerAction = new UnityEvent();

        public void TimedEventOn() { StartCoroutine(Fire()); }

        IEnumerator Fire()
        {
            yield return new WaitForSeconds(timer);
            timerAction.Invoke();
        }
    }
}
