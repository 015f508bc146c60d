/*
 * Requests an HDRP shadow map render of this light each frame while a locally owned PhotonView's
 * collider is inside the trigger. Otherwise no requests are made, so shadows updated on demand
 * keep their last render.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Photon.Pun;

public class ShadowUpdateMode : MonoBehaviour
{
    HDAdditionalLightData HDAdditionalLightData;
    public bool activate;

    void Start()
    {
        HDAdditionalLightData = GetComponent<HDAdditionalLightData>();
    }

    void OnTriggerEnter(Collider other)
    {
        // Only a PhotonView on the collider's own object counts; one on a parent is ignored.
        PhotonView photonView = other.GetComponent<PhotonView>();
        
        if (photonView == null) return;

        if (photonView.IsMine) {
            activate = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        PhotonView photonView = other.GetComponent<PhotonView>();
        
        if (photonView == null) return;

        if (photonView.IsMine) {
            // Any local exit clears the flag, even if another local collider is still inside.
            activate = false;
        }
    }

    void LateUpdate()
    {
        if (activate)
            HDAdditionalLightData.RequestShadowMapRendering();
    }
}
