/*
 * A remote-callable switch that drives the Animator's State bool and plays a sound. Activation
 * toggles State when flip is set and otherwise applies the state field. ActivationInt maps 0 to
 * false and any other value to true, but only the owning client sets the Animator.
 */
using UnityEngine;
using Photon.Pun;

public class AnimationSwitch : MonoBehaviour
{
    public bool state;
    public bool flip;
    public int stateInt;

    PhotonView photonView;
    Animator animator;

    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        animator = GetComponent<Animator>();

        audioSource = GetComponent<AudioSource>();
    }

    [PunRPC]
    public void Activation (bool _state)
    {
        if (flip == true) state = !animator.GetBool("State");

        animator.SetBool("State", state);

        if (audioSource != null) audioSource.Play ();
    }

    [PunRPC]
    public void ActivationInt(int _stateInt)
    {
        stateInt = _stateInt;
        if (stateInt == 0) state = false; else state = true;

        if (photonView.IsMine) animator.SetBool("State", state);
        if (audioSource != null) audioSource.Play();
    }
}
