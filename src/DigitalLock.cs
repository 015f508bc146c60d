/*
 * A four-digit keypad lock synced over Photon. Each ButtonPressed RPC plays the digit's clip and
 * appends the digit to the displayed code, and the first press starts the alarm. After the fourth
 * press the button trigger is destroyed, and one second later EndCode compares the entry with
 * clock.code. A match turns the display green, stops the alarm and has the owner deactivate the
 * bomb, then opens the door through eventTarget two seconds later. A mismatch shows Error in red.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;

public class DigitalLock : MonoBehaviour
{
    public TextMeshPro textDisplay;
    public Clock clock;
    Material materialDisplay;
    public MeshRenderer meshRendererDisplay;

    public AudioClip[] clips;
    public string eventTarget = "Activation";
    public GameObject buttonTrigger;

    public Animation animFlasher;
    public GameObject sirena;
    public GameObject lightSirena;

    [Header("Activation Bomb")]
    public PhotonView photonViewBomb;

    [Header("Parametrs Door")]
    public PhotonView photonViewTarget;
    bool firstPressed;
    public Light pointLight;
    PhotonView photonView;
    int count = 0;
    string code;
    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        photonView = GetComponent<PhotonView>();

        audioSource = GetComponent<AudioSource>();

        materialDisplay = meshRendererDisplay.materials[0];
        materialDisplay.SetColor("_EmissiveColor", Color.white);
    }

    [PunRPC]
    public void ButtonPressed(int inf)
    {
        Debug.Log(inf);
        count++;
        // Presses after the fourth still raise count but do nothing else, so the code never grows
        // past four digits.
        if (count <= 4)
        {
            // inf both selects the clip and becomes the next digit of the code; for example,
            // presses 3, 1, 4, 1 give "3141".
            audioSource.clip = clips[inf];
            audioSource.Play();
            code += inf.ToString();
            textDisplay.text = code;

            // The first press starts the alarm lights and siren on every client; the owner arms
            // the bomb for everyone.
            if (firstPressed == false)
            {
                if (photonView.IsMine)
                    photonViewBomb.RPC("Activate", RpcTarget.All);
                animFlasher.Play();
                sirena.SetActive(true);
                firstPressed = true;
            }

            if (count == 4)
            {
                Destroy(buttonTrigger);
                StartCoroutine(EndCode());
            }
        }
    }

    IEnumerator EndCode ()
    {
        yield return new WaitForSeconds(1.0f);

        if (clock.code == code)
        {
            pointLight.color = Color.green;
            materialDisplay.SetColor("_EmissiveColor", Color.green);

            audioSource.clip = clips[10];
            audioSource.Play();

            sirena.SetActive(false);
            animFlasher.Stop();

            lightSirena.SetActive(false);

            textDisplay.text = "Ok";
            Debug.Log("Successful Code");

            if (photonView.IsMine)
                photonViewBomb.RPC ("Deactivate", RpcTarget.All);

            // Invoke finds DoorOpen by name after 2 seconds, so renaming that method would stop
            // the door from opening without any error.
            Invoke("DoorOpen", 2);
        }
        else
        {
            audioSource.clip = clips[11];
            audioSource.Play();

            pointLight.color = Color.red;
            materialDisplay.SetColor("_EmissiveColor", Color.red);
            textDisplay.text = "Error";
            Debug.Log("Error Code");
        }
    }

    void DoorOpen ()
    {
        if (photonView.IsMine)
        {
            photonViewTarget.RPC (eventTarget, RpcTarget.All, 0);
        }
    }
}
