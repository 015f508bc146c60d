/*
 * Hides the lights in `lights` from the camera this script sits on. Each light is switched off
 * before that camera culls and renders, and switched back on after it renders, so other cameras
 * still light the scene with them.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableLighting : MonoBehaviour
{
    public List<Light> lights = new List<Light>();
    string scene = "";

	void Start()
	{

        // If the scene has an object of this name, its Light joins the inspector list; if it has
        // none, the list is left as set.
        GameObject s = GameObject.Find("Spot Light Camera");

        if (s != null)
            lights.Add(s.GetComponent<Light>());
    }

    void OnPreCull()
	{
		foreach (Light looplight in lights)
        {
            if(looplight != null)
                looplight.enabled = false;
        }
	}

	void OnPreRender()
	{
        foreach (Light looplight in lights)
        {
            if (looplight != null)
                looplight.enabled = false;
        }
	}

	void OnPostRender()
	{
        foreach (Light looplight in lights)
        {
            if (looplight != null)
                looplight.enabled = true;
        }
	}
}
