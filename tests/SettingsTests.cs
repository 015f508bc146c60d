using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

public class SettingsTests : GameTest
{
    static float F(string key) => PlayerPrefs.GetFloat(key);
    static int I(string key) => PlayerPrefs.GetInt(key);
    static float Mixer(string name) { Scenes.mixer.GetFloat(name, out float v); return v; }
    /// <summary>
    /// Expects the profile to hold a DepthOfField override, since its mode is read without
    /// checking.
    /// </summary>
    static DepthOfFieldMode Dof(SettingsManager s) { s.profile.TryGet(out DepthOfField d); return d.focusMode.value; }

    [Fact]
    public void StoredSettingsAreShownAndAppliedToTheLevelsPlayer()
    {
        // Each sensitivity maps as 0.1 + 1.9 × slider: 0.2 gives 0.48, 0.4 gives 0.86 and 1 gives
        // 2.
        PlayerPrefs.SetFloat("MovementHands", 0.2f); PlayerPrefs.SetFloat("RotateHands", 0.4f); PlayerPrefs.SetFloat("RotateHead", 1f);
        PlayerPrefs.SetInt("InvertYAxis", -1);
        // Volumes map as -80 + 80 × value in decibels: 0.5 gives -40, 0.25 gives -60, 0 gives -80
        // and 0.75 gives -20.
        PlayerPrefs.SetFloat("VolumeMaster", 0.5f); PlayerPrefs.SetFloat("VolumeMusic", 0.25f);
        PlayerPrefs.SetFloat("VolumeSoundEffects", 0f); PlayerPrefs.SetFloat("VoiceChat", 0.75f);
        PlayerPrefs.SetInt("VSync", 0); PlayerPrefs.SetInt("Resolution", 0); PlayerPrefs.SetInt("FullScreen", 0); PlayerPrefs.SetInt("DepthOfField", 1);

        var pc = Player();
        var s = pc.levelManager.settingsManager;
        Assert.Equal(0.2f, s.sliderMovementHands.value);
        Assert.Equal(0.48f, pc.leftHandController.sensitivityMovementHands, 3);
        Assert.Equal(0.48f, pc.rightHandController.sensitivityMovementHands, 3);
        Assert.Equal(0.86f, pc.rightHandController.sensitivityRotateHands, 3);
        Assert.Equal(2f, pc.sensitivityRotateHead, 3);
        Assert.True(s.switchInvertYAxis.isOn);
        Assert.Equal(-1f, pc.invertYAxis);
        Assert.Equal(0.25f, s.sliderMusic.value);
        Assert.Equal(new[] { -40f, -60f, -80f, -20f }, new[] { Mixer("VolumeGeneral"), Mixer("VolumeMusic"), Mixer("VolumeSoundEffects"), Mixer("VoiceChat") });
        // The engine's quality level (High) brings vsync 1; the stored choice overrides it.
        Assert.Equal("High", s.selectorGraphicsQuality.label.text);
        Assert.False(s.sliderVSync.isOn);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // Stored index 0 selects the first listed mode, and the screen is resized to it.
        Assert.Equal(new[] { "1280x720 60", "1920x1080 60", "2560x1440 60" }, s.selectorResolution.elements);
        Assert.Equal("1280x720 60", s.selectorResolution.label.text);
        Assert.Equal(1280, Screen.width);
        Assert.False(s.sliderFullscreen.isOn);
        Assert.False(Screen.fullScreen);
        Assert.True(s.sliderDepthOfField.isOn);
        Assert.Equal(DepthOfFieldMode.Manual, Dof(s));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void EachHandlerSavesItsKeyAndAppliesTheValue()
    {
        var pc = Player();
        var s = pc.levelManager.settingsManager;
        // With the same 0.1 + 1.9 × slider mapping, 1 gives 2 and 0 gives the floor of 0.1.
        s.sliderMovementHands.value = 1f; s.OnMovementHands();
        s.sliderRotateHands.value = 0f; s.OnRotateHands();
        s.sliderRotateHead.value = 0f; s.OnRotateHead();
        s.switchInvertYAxis.isOn = true; s.OnInvertYAxis();
        Assert.Equal((1f, 0f, 0f, -1), (F("MovementHands"), F("RotateHands"), F("RotateHead"), I("InvertYAxis")));
        Assert.Equal((2f, 0.1f, 0.1f, -1f), (pc.leftHandController.sensitivityMovementHands, pc.leftHandController.sensitivityRotateHands, pc.sensitivityRotateHead, pc.invertYAxis));

        s.sliderMaster.value = 0f; s.OnVolumeMaster();
        s.sliderMusic.value = 0.5f; s.OnVolumeMusic();
        s.sliderSoundEffects.value = 0.25f; s.OnSoundEffects();
        s.sliderVoiceChat.value = 0f; s.OnVoiceChat();
        Assert.Equal((0f, 0.5f, 0.25f, 0f), (F("VolumeMaster"), F("VolumeMusic"), F("VolumeSoundEffects"), F("VoiceChat")));
        Assert.Equal((-80f, -40f, -60f, -80f), (Mixer("VolumeGeneral"), Mixer("VolumeMusic"), Mixer("VolumeSoundEffects"), Mixer("VoiceChat")));

        // A quality level shows the vsync it brings: Low has none.
        s.selectorGraphicsQuality.SetIndex(0); s.OnGraphicsQuality();
        Assert.Equal((0, false), (QualitySettings.GetQualityLevel(), s.sliderVSync.isOn));
        s.sliderVSync.isOn = true; s.OnVSync();
        s.sliderShadows.isOn = false; s.OnShadows();
        s.sliderPostProcessing.isOn = false; s.OnPostProcessing();
        // Index 2 is 2560x1440 in the list shown above, so the screen width and height follow it.
        s.selectorResolution.SetIndex(2); s.OnResolution();
        s.sliderFullscreen.isOn = false; s.OnFullScreen();
        s.sliderDepthOfField.isOn = true; s.OnDepthOfField();
        Assert.Equal((1, 0, 0, 2, 0, 1), (I("VSync"), I("Shadows"), I("PostProc"), I("Resolution"), I("FullScreen"), I("DepthOfField")));
        Assert.Equal((1, ShadowQuality.Disable, 2560, 1440, false), (QualitySettings.vSyncCount, QualitySettings.shadows, Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(DepthOfFieldMode.Manual, Dof(s));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void InTheMenuWithoutStoredKeysTheDefaultsAndTheScreenAreSaved()
    {
        // Modes under 30 Hz are left out, so the current mode's index counts only the others.
        Screen.resolutions = new[] { new Resolution(1280, 720, 24), new Resolution(1280, 720, 60), new Resolution(1920, 1080, 60) };
        Menu(false);
        Engine.Run(0.1f);
        var s = Find<SettingsManager>();
        Assert.True(s.isMenu);
        Assert.Equal(new[] { "1280x720 60", "1920x1080 60" }, s.selectorResolution.elements);
        Assert.Equal("1920x1080 60", s.selectorResolution.label.text);
        // Saved defaults include Resolution 1: the current 1920x1080 mode is second once the 24 Hz
        // mode is dropped.
        Assert.Equal((0.5f, 1, 1f, 0, 1, 1, 0), (F("RotateHead"), I("InvertYAxis"), F("VoiceChat"), I("VSync"), I("Resolution"), I("FullScreen"), I("DepthOfField")));
        Assert.Equal(0f, Mixer("VolumeGeneral"));
        Assert.True(Screen.fullScreen);
        Assert.Equal(DepthOfFieldMode.Off, Dof(s));
        Assert.Empty(Debug.errors);
        // A current mode the list lacks falls back to its first; the rest still loads.
        Scenes.Register();
        // Only Resolution and FullScreen are removed, so just these are rewritten from the new
        // screen.
        PlayerPrefs.DeleteKey("Resolution"); PlayerPrefs.DeleteKey("FullScreen");
        Screen.resolutions = new[] { new Resolution(1280, 720, 60) };
        Menu(false);
        Engine.Run(0.1f);
        // With a single 1280x720 mode, the stored index is 0 and full screen is saved as 1.
        Assert.Equal((0, 1280, 1), (I("Resolution"), Screen.width, I("FullScreen")));
        Assert.Empty(Debug.errors);
    }
}
