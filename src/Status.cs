/*
 * Shows or hides the health and energy bars at Start according to their flags. It scales 0–100
 * values onto 0–1 sliders and recolours the energy image.
 */
using UnityEngine;
using UnityEngine.UI;

public class Status : MonoBehaviour
{
    public Slider healthSlider;
    public Slider energySlider;
    public Image colorEnergyImage;

    public bool isHealth = true;
    public bool isEnergy = true;

    private void Start()
    {
        healthSlider.gameObject.SetActive(isHealth);
        energySlider.gameObject.SetActive(isEnergy);
    }

    public void UpdateHelth(float health)
    {
        // A health of 75 gives 0.75; the slider keeps results within its own range.
        healthSlider.value = health * 0.01f;
    }

    public void UpdateEnergy(float energy)
    {
        energySlider.value = energy * 0.01f;
    }

    public void ChangeColorEnergy(Color32 color)
    {
        colorEnergyImage.color = color;
    }
}
