/*
 * Shows a tunnel gate box's state when a lever RPC arrives. State 0 turns the light and emissive
 * colour red and hides the button trigger; any other state turns them green and shows the button.
 */
using Photon.Pun;
using UnityEngine;

public class TunnelGateControlBox : MonoBehaviour
{
    public GameObject triggerButton;
    public MeshRenderer meshRenderer;
    public Light pointLight;
    Material material;

    void Start()
    {
        // Renderer.materials returns instance copies, so colour changes affect only this renderer.
        material = meshRenderer.materials[0];
    }

    [PunRPC]
    public void LeverSwitched(int stateCurrent)
    {
        Debug.Log(gameObject.name + ": State " + stateCurrent);
        if (stateCurrent == 0)
        {
            pointLight.color = Color.red;
            material.SetColor("_EmissiveColor", Color.red);
            triggerButton.SetActive(false);
        }
        else
        {
            pointLight.color = Color.green;
            material.SetColor("_EmissiveColor", Color.green);
            triggerButton.SetActive(true);
        }
    }
}
