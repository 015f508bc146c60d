/*
 * Loads stored player settings from PlayerPrefs into the settings UI and applies each one through
 * its handler. For each setting, SetSettings puts a saved value into its slider, switch or
 * selector when the key exists, and then always calls the matching On handler. That handler reads
 * the control, applies it and writes it back to PlayerPrefs. Control sensitivities reach the
 * player controller through sensitivityCurve, and only outside the menu. Volumes reach the mixer
 * through volumeCurve, and visual settings change QualitySettings, Screen and the depth-of-field
 * override in profile. Start must build the filtered resolution list before SetSettings runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using Michsky.UI.Zone;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.HighDefinition;
using System.Linq;

public class SettingsManager : MonoBehaviour
{
    public LevelManager levelManager;

    public bool isMenu;

    [Header("Controls")]
    public Slider sliderMovementHands;
    public Slider sliderRotateHands;
    public Slider sliderRotateHead;
    public SwitchManager switchInvertYAxis;

    /// <summary>
    /// Maps the raw slider value to the sensitivity handed to the controllers. PlayerPrefs keeps
    /// the raw value, so editing the curve changes every saved sensitivity on the next load.
    /// </summary>
    public AnimationCurve sensitivityCurve;

    [Header("Sound")]
    public Slider sliderMaster;
    public Slider sliderMusic;
    public Slider sliderSoundEffects;
    public Slider sliderVoiceChat;
    public AudioMixer mainAudioMixer;
    /// <summary>
    /// Maps a volume slider value to the number set on the mixer's exposed parameter, so its output
    /// must be in that parameter's units.
    /// </summary>
    public AnimationCurve volumeCurve;

    [Header("Visual")]
    public HorizontalSelector selectorGraphicsQuality;
    public Michsky.UI.Zone.SwitchManager sliderVSync;
    public Michsky.UI.Zone.SwitchManager sliderShadows;
    public Michsky.UI.Zone.SwitchManager sliderPostProcessing;
    public Michsky.UI.Zone.HorizontalSelector selectorResolution;
    public Michsky.UI.Zone.SwitchManager sliderFullscreen;
    public Michsky.UI.Zone.SwitchManager sliderDepthOfField;
    /// <summary>
    /// Filled by profile.TryGet in SetSettings and again in OnDepthOfField; each fetch replaces it.
    /// </summary>
    DepthOfField depthOfField;

    Resolution[] resolutions;

    public VolumeProfile profile;

    private void Start()
    {
        // Only modes of 30 Hz or more are kept. The selector labels and the saved Resolution index
        // are positions in this filtered array, so changing the filter shifts what stored indices
        // point to.
        resolutions = Screen.resolutions.Where(resolution => resolution.refreshRate >= 30).ToArray();

        // Scene 0 forces menu mode, which keeps the control handlers away from levelManager.
        // Nothing here sets isMenu back to false.
        if (SceneManager.GetActiveScene().buildIndex == 0)
            isMenu = true;

        // A zero-delay Invoke runs SetSettings later instead of inline within Start.
        Invoke("SetSettings", 0);
    }

    public void SetSettings()
    {
        #region Controls

        // This is the pattern for each setting below. A saved value overrides the control's
        // current one, and the handler runs either way and saves what the control now holds, so
        // after one run every one of these keys exists.
        if (PlayerPrefs.HasKey("MovementHands"))
        {
            float valueHand = PlayerPrefs.GetFloat("MovementHands");
            sliderMovementHands.value = valueHand;
        }

        OnMovementHands();

        if (PlayerPrefs.HasKey("RotateHands"))
        {
            float valueRotateHands = PlayerPrefs.GetFloat("RotateHands");
            sliderRotateHands.value = valueRotateHands;
        }
        OnRotateHands();

        if (PlayerPrefs.HasKey("RotateHead"))
        {
            float valueRotateHead = PlayerPrefs.GetFloat("RotateHead");
            sliderRotateHead.value = valueRotateHead;
        }
        OnRotateHead();

        // Stored as a multiplier, -1 for inverted and 1 for normal, matching OnInvertYAxis. Any
        // other stored number counts as not inverted.
        if (PlayerPrefs.HasKey("InvertYAxis"))
        {
            int valueYAxis = PlayerPrefs.GetInt("InvertYAxis");

            bool isInverted = false;
            if (valueYAxis == -1) isInverted = true;

            switchInvertYAxis.SetAnimateSwitch(isInverted);
        }
        OnInvertYAxis();

        #endregion 

        #region Sound

        if (PlayerPrefs.HasKey("VolumeMaster"))
        {
            float valueVolumeMaster = PlayerPrefs.GetFloat("VolumeMaster");
            sliderMaster.value = valueVolumeMaster;
        }
        OnVolumeMaster();

        if (PlayerPrefs.HasKey("VolumeMusic"))
        {
            float valueVolumeMusic = PlayerPrefs.GetFloat("VolumeMusic");
            sliderMusic.value = valueVolumeMusic;
        }
        OnVolumeMusic();

        if (PlayerPrefs.HasKey("VolumeSoundEffects"))
        {
            float valueVolumeSoundEffects = PlayerPrefs.GetFloat("VolumeSoundEffects");
            sliderSoundEffects.value = valueVolumeSoundEffects;
        }
        OnSoundEffects();

        if (PlayerPrefs.HasKey("VoiceChat"))
        {
            float valueVoiceChat = PlayerPrefs.GetFloat("VoiceChat");
            sliderVoiceChat.value = valueVoiceChat;
        }
        OnVoiceChat();

        #endregion

        #region Visuals

        // Quality comes from the active level, not from PlayerPrefs. It is applied before VSync
        // because OnGraphicsQuality brings in the level's own vSyncCount and syncs the switch to
        // it; the saved VSync below then overrides that.
        int value = QualitySettings.GetQualityLevel();
        selectorGraphicsQuality.SetIndex(value);
        OnGraphicsQuality();

        // Without a stored key VSync starts off: isOn stays false, OnVSync sets vSyncCount to 0
        // and saves 0.
        bool isOn = false; 
        if (PlayerPrefs.HasKey("VSync"))
        {
            if(PlayerPrefs.GetInt("VSync") == 1)
            {
                isOn = true;
            }
        }

        sliderVSync.SetAnimateSwitch(isOn);
        OnVSync();

        // Labels are rebuilt from the filtered list in order, for example "1920x1080 60", so
        // selector index i names resolutions[i].
        selectorResolution.elements.Clear();
        foreach (Resolution resolution in resolutions)
        {
            selectorResolution.elements.Add(resolution.width + "x" + resolution.height + " " + resolution.refreshRate);
        }

        int index = 0;
        if (PlayerPrefs.HasKey("Resolution"))
        {
            index = PlayerPrefs.GetInt("Resolution");
        }
        else
        {
            Resolution resolution = Screen.currentResolution;
            // IndexOf compares whole Resolution values, including refresh rate, and gives -1 when
            // the current mode is absent.
            index = System.Array.IndexOf(resolutions, resolution);
        }
        // A current mode missing from the list, or an index stored for another display, falls back into it.
        index = Mathf.Clamp(index, 0, resolutions.Length - 1);

        selectorResolution.SetIndex(index);
        OnResolution();

        isOn = false;
        // Unlike VSync, a missing FullScreen key falls back to the window's present state.
        if (PlayerPrefs.HasKey("FullScreen"))
        {
            if (PlayerPrefs.GetInt("FullScreen") == 1)
            {
                isOn = true;
            }
        }
        else
        {
            isOn = Screen.fullScreen;
        }

        sliderFullscreen.SetAnimateSwitch(isOn);
        OnFullScreen();

        isOn = false;
        // Without a stored key the switch mirrors the profile: Manual focus mode counts as on and
        // every other mode as off.
        if (PlayerPrefs.HasKey("DepthOfField"))
        {
            if (PlayerPrefs.GetInt("DepthOfField") == 1)
            {
                isOn = true;
            }
        }
        else
        {
            profile.TryGet(out depthOfField);
            if (depthOfField.focusMode == DepthOfFieldMode.Manual)
            {
                isOn = true;
            }
        }

        sliderDepthOfField.SetAnimateSwitch(isOn);
        OnDepthOfField();

        #endregion
    }

    /// <summary>
    /// Only a vSyncCount of exactly 1 shows as on, so a count of 2 appears off. This method only
    /// moves the switch; nothing is applied or saved.
    /// </summary>
    public void GetVisuals()
    {
        // update vsync
        int vsync = QualitySettings.vSyncCount;
        bool isVsync = false;
        if (vsync == 1)
        {
            isVsync = true;
        }

        sliderVSync.SetAnimateSwitch(isVsync);
    }

    #region Player Controls

    /// <summary>
    /// Saves the raw slider value and hands the curve-mapped value to both hand controllers. In the
    /// menu, or without levelManager, only the save happens.
    /// </summary>
    public void OnMovementHands()
    {
        float value = sliderMovementHands.value;
        PlayerPrefs.SetFloat("MovementHands", value);

        if(!isMenu && levelManager != null)
        {
            float v = sensitivityCurve.Evaluate(value);
            levelManager.playerController.leftHandController.sensitivityMovementHands = v;
            levelManager.playerController.rightHandController.sensitivityMovementHands = v;
        }
    }
    public void OnRotateHands()
    {
        float value = sliderRotateHands.value;
        PlayerPrefs.SetFloat("RotateHands", value);

        if (!isMenu && levelManager != null)
        {
            float v = sensitivityCurve.Evaluate(value);
            levelManager.playerController.leftHandController.sensitivityRotateHands = v;
            levelManager.playerController.rightHandController.sensitivityRotateHands = v;
        }
    }
    /// <summary>
    /// Head rotation goes to the player controller itself, not to the hand controllers.
    /// </summary>
    public void OnRotateHead()
    {
        float value = sliderRotateHead.value;
        PlayerPrefs.SetFloat("RotateHead", value);

        if (!isMenu && levelManager != null)
        {
            float v = sensitivityCurve.Evaluate(value);
            levelManager.playerController.sensitivityRotateHead = v;
        }
    }
    /// <summary>
    /// The value is saved even in the menu, so a later SetSettings can restore it.
    /// </summary>
    public void OnInvertYAxis()
    {
        bool isOn = switchInvertYAxis.isOn;

        int value = 1;
        if (isOn) value = -1;

        if (!isMenu && levelManager != null)
        {
            levelManager.playerController.invertYAxis = value;
        }

        PlayerPrefs.SetInt("InvertYAxis", value);
    }

    #endregion

    #region Sound

    /// <summary>
    /// Master volume is saved under VolumeMaster but set on the mixer parameter VolumeGeneral; the
    /// other three sound handlers use one name for both.
    /// </summary>
    public void OnVolumeMaster()
    {
        float value = sliderMaster.value;
        PlayerPrefs.SetFloat("VolumeMaster", value);

        float v = volumeCurve.Evaluate(value);

        mainAudioMixer.SetFloat("VolumeGeneral", v);
    }

    public void OnVolumeMusic()
    {
        float value = sliderMusic.value;
        PlayerPrefs.SetFloat("VolumeMusic", value);

        float v = volumeCurve.Evaluate(value);

        mainAudioMixer.SetFloat("VolumeMusic", v);
    }
    public void OnSoundEffects()
    {
        float value = sliderSoundEffects.value;
        PlayerPrefs.SetFloat("VolumeSoundEffects", value);

        float v = volumeCurve.Evaluate(value);
        
        mainAudioMixer.SetFloat("VolumeSoundEffects", v);
    }
    public void OnVoiceChat()
    {
        float value = sliderVoiceChat.value;
        PlayerPrefs.SetFloat("VoiceChat", value);

        float v = volumeCurve.Evaluate(value);
        
        mainAudioMixer.SetFloat("VoiceChat", v);
    }

    #endregion

    #region Visuals

    /// <summary>
    /// Passing true also applies the level's costly changes at once. The new level carries its own
    /// vSyncCount, hence GetVisuals afterwards. The chosen level is not saved here.
    /// </summary>
    public void OnGraphicsQuality()
    {
        QualitySettings.SetQualityLevel(selectorGraphicsQuality.index, true);
        GetVisuals();
    }

    public void OnVSync()
    {
        bool isVSync = sliderVSync.isOn;
        int value = 0;

        if (isVSync) value = 1;

        QualitySettings.vSyncCount = value;
        PlayerPrefs.SetInt("VSync", value);
    }

    /// <summary>
    /// Switches between all shadows and none, and stores 1 or 0 under Shadows.
    /// </summary>
    public void OnShadows()
    {
        bool isShadows = sliderShadows.isOn;

        if(isShadows)
        {
            QualitySettings.shadows = ShadowQuality.All;
        }
        else
        {
            QualitySettings.shadows = ShadowQuality.Disable;
        }

        int value = 0;
        if (isShadows) value = 1;

        PlayerPrefs.SetInt("Shadows", value);
    }
    public void OnPostProcessing()
    {
        bool isPostProcessing = sliderPostProcessing.isOn;

        int value = 0;
        if (isPostProcessing) value = 1;

        PlayerPrefs.SetInt("PostProc", value);
    }

    /// <summary>
    /// Applies the selected entry of the filtered list while keeping the current full-screen state,
    /// and saves the index, not the width and height. In SetSettings this runs before OnFullScreen,
    /// so any mode change comes second.
    /// </summary>
    public void OnResolution()
    {
        int index = selectorResolution.index;

        Resolution resolution = resolutions[index];

        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);

        PlayerPrefs.SetInt("Resolution", index);
    }

    public void OnFullScreen()
    {
        bool isFullscreen = sliderFullscreen.isOn;
        int value = 0; 
        
        if (isFullscreen) value = 1;

        Screen.fullScreen = isFullscreen;

        PlayerPrefs.SetInt("FullScreen", value);
    }

    /// <summary>
    /// Picks Off or Manual focus mode. The override is fetched from the profile on each call and
    /// its focusMode value is set directly.
    /// </summary>
    public void OnDepthOfField()
    {
        bool isDOF = sliderDepthOfField.isOn;

        int value = 0;
        DepthOfFieldMode mode = DepthOfFieldMode.Off;
        if (isDOF)
        {
            mode = DepthOfFieldMode.Manual;
            value = 1;
        }

        profile.TryGet(out depthOfField);
        depthOfField.focusMode.value = mode;

        PlayerPrefs.SetInt("DepthOfField", value);
    }

    #endregion
}
