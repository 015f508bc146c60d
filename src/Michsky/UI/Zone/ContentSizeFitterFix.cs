/*
 * Once, shortly after start, turns the sibling ContentSizeFitter off and back on and then removes
 * this component. Start caches the fitter, and the coroutine waits 0.01 seconds before it does the
 * toggle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Michsky.UI.Zone
{
    public class ContentSizeFitterFix : MonoBehaviour
    {
        ContentSizeFitter ctf;

        void Start()
        {
            ctf = gameObject.GetComponent<ContentSizeFitter>();
            StartCoroutine(ExecuteAfterTime(0.01f));
        }

        private IEnumerator ExecuteAfterTime(float time)
        {  
            yield return new WaitForSeconds(time);
  
            ctf.enabled = false;
            ctf.enabled = true;

            StopCoroutine(ExecuteAfterTime(0.01f));

            Object.Destroy(this);
        }
    }
}
