/*
 * A torch that lights when the owner sees it touch an object tagged Fire. It then burns for a
 * random 300 to 600 seconds by default, after which the owner broadcasts Burned, which stops its
 * particles and untags it. Once the particles have stopped, the owner hides the effect and, for a
 * torch that burned out, broadcasts DestroyObject.
 */
using UnityEngine;
using Photon.Pun;

public class Torch : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public GameObject effect;
    public PhotonView photonView;

    public float burningTimeMin = 300;
    public float burningTimeMax = 600;

    bool burned = false;
    bool burning;
    float burningTime;

    float time;
    // Start is called before the first frame update
    void Start()
    {
        // The float overload of Random.Range includes both ends, so each torch gets its own burn
        // time between burningTimeMin and burningTimeMax.
        burningTime = Random.Range(burningTimeMin, burningTimeMax);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine && other.gameObject.tag == "Fire" && burning == false)
        {
            burning = true;
            photonView.RPC("Burning", RpcTarget.All);
        }

        // Touching an object on layer 4 puts the torch out without setting burned, so it can be
        // relit later instead of being destroyed.
        if (photonView.IsMine && other.gameObject.layer == 4)
        {
            photonView.RPC("Burned", RpcTarget.All);
            burning = false;
        }
    }

    void Update()
    {
        if (photonView.IsMine)
        {
            if (burning == true)
            {
                time += Time.deltaTime;
                if (time > burningTime && burned == false)
                {
                    photonView.RPC("Burned", RpcTarget.All);
                    burned = true;
                }
            }

            if (particleSystem.isStopped == true)
            {
                effect.SetActive(false);
                if (burned == true)
                {
                    photonView.RPC("DestroyObject", RpcTarget.All);
                }
            }
        }
    }

    [PunRPC]
    public void Burned()
    {
        particleSystem.Stop();
        // A torch that is out lights nothing.
        tag = "Untagged";
    }

    [PunRPC]
    public void Burning()
    {
        effect.SetActive(true);
        particleSystem.Play();
        burning = true;
        tag = "Fire";
    }

    [PunRPC]
    public void SetTorch(int viewId)
    {
        Transform parent = PhotonView.Find(viewId).transform.Find("Spawn");
        transform.SetParent(parent);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }
}
