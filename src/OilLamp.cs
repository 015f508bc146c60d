using UnityEngine;

/// <summary>
/// Both message methods are empty, so this component does nothing at runtime.
/// </summary>
public class OilLamp : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
