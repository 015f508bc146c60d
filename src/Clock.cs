/*
 * Sets a clock to the local time of the first owner-side entry. When a Player-tagged collider
 * enters, the owning client sends SetClock with its current hour and minute, so every client shows
 * the same time. SetClock builds the four-digit code, turns the hands through the two curves,
 * plays the sound and the cutscene, and disables the collider.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class Clock : MonoBehaviour
{
    public string code;

    public Text text;

    public GameObject arrowHour;

    public GameObject arrowMin;

    public AnimationCurve rotArrowHour;
    public AnimationCurve rotArrowMin;

    PhotonView photonView;

    AudioSource audioSource;

    public PlayableDirector cutscene;

    Collider col;
    bool installed;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        col = GetComponent<Collider>();
        audioSource = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!installed)
        {
            if(other.tag == "Player")
            {
                if (photonView.IsMine)
                {
                    float hourCur = System.DateTime.Now.Hour;
                    float minCur = System.DateTime.Now.Minute;

                    photonView.RPC("SetClock", RpcTarget.All, hourCur, minCur);
                    installed = true;
                }
            }
        }
    }

    [PunRPC]
    public void SetClock(float hourCur, float minCur)
    {
        // Hour and minutes are zero-padded to two digits, so 9:05 gives code "0905".
        string min = minCur.ToString();
        if(minCur < 10)
        {
            min = 0 + min;
        }
        string hour = hourCur.ToString();
        if(hourCur < 10)
        {
            hour = 0 + hour;
        }
        code = hour + min;
        // Afternoon hours fold to 1 to 11 for the hour hand, so 15 becomes 3; 0 and 12 are left as
        // they are.
        if (hourCur > 12)
        {
            hourCur = hourCur - 12;
            hourCur = Mathf.Abs(hourCur);
        }
        arrowHour.transform.localEulerAngles = new Vector3(0, 180, rotArrowHour.Evaluate(hourCur));
        arrowMin.transform.localEulerAngles = new Vector3(-180, 0, rotArrowMin.Evaluate(minCur));
        audioSource.Play();
        text.text = "As of now, it stands at " + hour + ":" + min;
        cutscene.Play();
        Debug.Log("Code " + code);
        col.enabled = false;
        installed = true;
    }
}
