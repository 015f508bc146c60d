/*
 * Shows a connected battery's charge and changes it while the battery is in use. Each LateUpdate
 * sets the needle target from needleCurve at the charge level and sets the animator State. State
 * is 0 with no connected battery, 1 when connected and 2 while useBattery is set, falling back to
 * 1 at full charge. UseBattery adds chargingSpeed to the charge every half second, clamped to
 * 0–100.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(Animator))]

public class Voltmeter : MonoBehaviour
{
    PhotonView photonView;

    public bool useBattery;
    public float chargingSpeed = 1;
    public bool connected;
    public Transform needle;
    public Battery battery;
    public AnimationCurve needleCurve;

    float time;

    int state;

    [Header("Lamp")]
    public Animator animator;
    public Light pointLight;
    public Color color = Color.red;
    public MeshRenderer meshRenderer;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        pointLight.color = color;
        meshRenderer.materials[0].SetColor("_EmissiveColor", color);
        animator = meshRenderer.GetComponent<Animator>();
    }

    void LateUpdate()
    {
        Vector3 rot = new Vector3(0, 0, 0);
        connected = false;
        state = 0;
        if (battery != null)
        {
            connected = battery.connected;
            if (connected)
            {
                rot = new Vector3(0, 0, needleCurve.Evaluate(battery.chargeLevel));
                state = 1;
            }
            if (useBattery && connected)
            {
                UseBattery();
                state = 2;
            }
            if (connected && battery.chargeLevel == 100)
            {
                state = 1;
            }
        }
        animator.SetInteger("State", state);
        // The needle eases toward rot by deltaTime of the gap per frame, about 1.7% at 60 fps.
        needle.localEulerAngles = Vector3.Lerp(needle.localEulerAngles, rot, 1 * Time.deltaTime);
    }

    void UseBattery()
    {
        if (battery != null)
        {
            time += Time.deltaTime;
            if (time > 0.5f)
            {
                // With the default chargingSpeed of 1 the charge rises by about 2 per second, so
                // 15 reaches 100 in about 42 seconds.
                float level = battery.chargeLevel + chargingSpeed;
                battery.chargeLevel = Mathf.Clamp(level, 0, 100);
                time = 0;
            }
        }
    }
}
