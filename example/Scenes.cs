// The host's part of the example: the menu scene, the level scenes and the prefabs the scripts instantiate by name,
// built in code with the project's own components and the references a scene file would hold.
using System;
using System.Collections.Generic;
using System.Reflection;
using Footsteps;
using HandPhysicsExtenstions;
using Michsky.UI.Zone;
using Photon.Pun;
using RootMotion.FinalIK;
using Dissonance;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds no state of its own besides mixer; every scene object and prefab is built fresh each time
/// a builder runs.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Map names in scene order, because Register gives map i the build index i + 1, so "Forest" is
    /// scene 1 and "Island" scene 4; BuildMenu also makes one LaunchManager.Map per name.
    /// </summary>
    public static readonly string[] maps = { "Forest", "Sewer", "Development", "Island" };
    // A standing man's bones: joint (x, height), the bone's length up (+) or down (-) from it, and its collider's radius.
    // bones[8] and bones[15] are the thighs, which PlayerController's crash check expects within 0.2 m of each other.
    static readonly (string name, float x, float y, float length, float radius)[] bodyBones =
    {
        ("Hips", 0f, 0.9f, 0.2f, 0.14f), ("Spine", 0f, 1.1f, 0.15f, 0.13f), ("Chest", 0f, 1.25f, 0.25f, 0.15f),
        ("Neck", 0f, 1.5f, 0.1f, 0.05f), ("CC_Base_Head", 0f, 1.6f, 0.25f, 0.11f),
        ("UpperArm.L", -0.2f, 1.45f, -0.28f, 0.05f), ("LowerArm.L", -0.2f, 1.17f, -0.26f, 0.04f), ("Hand.L", -0.2f, 0.91f, -0.16f, 0.04f),
        ("UpperLeg.R", 0.09f, 0.9f, -0.42f, 0.07f),
        ("UpperArm.R", 0.2f, 1.45f, -0.28f, 0.05f), ("LowerArm.R", 0.2f, 1.17f, -0.26f, 0.04f), ("Hand.R", 0.2f, 0.91f, -0.16f, 0.04f),
        ("LowerLeg.R", 0.09f, 0.48f, -0.4f, 0.05f), ("Foot.R", 0.09f, 0.08f, -0.08f, 0.04f),
        ("LowerLeg.L", -0.09f, 0.48f, -0.4f, 0.05f), ("UpperLeg.L", -0.09f, 0.9f, -0.42f, 0.07f), ("Foot.L", -0.09f, 0.08f, -0.08f, 0.04f)
    };
    /// <summary>
    /// Created in Register and shared by both SettingsManagers and by the Air and Pause snapshots
    /// of both scene builders, so Register has to run before any scene is built.
    /// </summary>
    public static AudioMixer mixer;

    // Registers every scene and prefab, as a build's settings and Resources folder would hold them.
    public static void Register()
    {
        Engine.Reset();
        mixer = new AudioMixer { name = "MainMixer" };
        // Scenes are handed over as builder methods and not built here; no menu or level object
        // exists until BuildMenu or BuildLevel is invoked.
        SceneManager.Register(0, "Menu", BuildMenu);
        // All levels share BuildLevel, so they differ only in name and index; for example i = 2
        // registers "Development" as scene 3.
        for (int i = 0; i < maps.Length; i++) SceneManager.Register(i + 1, maps[i], BuildLevel);
        // Registered before any level can be built, because BuildLevel takes its playerPrefab from
        // Resources.Load("Player").
        Resources.Register("Player", PlayerPrefab());
        // FirePrefabs registers its prefabs itself through Networked, which is why it returns
        // nothing to register here.
        FirePrefabs();
        Resources.Register("Explosion", ExplosionPrefab());
        Resources.Register("Bullet", BulletPrefab());
        Resources.Register("Wolf", WolfPrefab());
        Resources.Register("Bees", BeesPrefab());
    }

    /// <summary>
    /// Makes a named object, parents it when parent is not null, and adds each listed component
    /// type in order; with no types it returns a bare object.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the new object keeps its zero local values, so it sits at
        // the parent's origin until a caller moves it.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// A new child object that carries exactly one component T; the component is returned, not the
    /// object.
    /// </summary>
    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>
    /// Writes a field by name through reflection, public or not, for fields the builders do not
    /// assign directly, such as CharacterFootsteps' triggeredBy.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // Only fields visible on the runtime type are searched, so a private field declared on a
        // base class is not found; for an unknown name GetField returns null and the SetValue call
        // throws a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public static AudioClip Clip(string name, float seconds = 1f)
    {
        // A mono clip at 44100 Hz whose sample count is seconds × 44100 truncated to an int; for
        // example, 0.5 s gives 22050 samples.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static AnimationCurve Line(float from, float to)
    {
        // Two keys, so the curve evaluates to from at time 0 and to at time 1; Line(0.3f, 0.3f)
        // stays at 0.3 throughout.
        return new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));
    }

    static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
    {
        var t = Add<TextMeshProUGUI>(parent, name);
        t.text = text;
        return t;
    }

    static Button Button(GameObject parent, string name)
    {
        return Add<Button>(parent, name);
    }

    static MainPanelManager Panels(GameObject parent, int count)
    {
        var manager = Add<MainPanelManager>(parent, "MainPanelManager");
        // Panels are appended in order, so list index i is the object Panel i; the menu gets 12
        // panels and the level's in-game menu gets 3.
        for (int i = 0; i < count; i++) manager.panels.Add(Child(manager.gameObject, "Panel" + i));
        return manager;
    }

    static Slider Slider(GameObject parent, string name, float value)
    {
        var s = Add<Slider>(parent, name);
        s.value = value;
        return s;
    }

    static SwitchManager Switch(GameObject parent, string name, bool on)
    {
        var s = Add<SwitchManager>(parent, name);
        s.isOn = on;
        return s;
    }

    static HorizontalSelector Selector(GameObject parent, string name)
    {
        var s = Add<HorizontalSelector>(parent, name);
        // Each selector gets its own Label text child as its label.
        s.label = Text(s.gameObject, "Label");
        return s;
    }

    /// <summary>
    /// Builds a SettingsManager with every slider, switch, selector, curve, mixer and profile it
    /// references; the menu passes null for levelManager and the level passes its own LevelManager.
    /// </summary>
    public static SettingsManager Settings(GameObject parent, LevelManager levelManager)
    {
        var go = Child(parent, "SettingsManager");
        var s = go.AddComponent<SettingsManager>();
        // Added disabled; nothing in this class enables it again.
        s.enabled = false;
        s.levelManager = levelManager;
        // The hand and head sliders start at the middle, 0.5, and all four volume sliders start
        // full at 1.
        s.sliderMovementHands = Slider(go, "MovementHands", 0.5f);
        s.sliderRotateHands = Slider(go, "RotateHands", 0.5f);
        s.sliderRotateHead = Slider(go, "RotateHead", 0.5f);
        s.switchInvertYAxis = Switch(go, "InvertYAxis", false);
        s.sensitivityCurve = Line(0.1f, 2f);
        s.sliderMaster = Slider(go, "Master", 1f);
        s.sliderMusic = Slider(go, "Music", 1f);
        s.sliderSoundEffects = Slider(go, "SoundEffects", 1f);
        s.sliderVoiceChat = Slider(go, "VoiceChat", 1f);
        s.mainAudioMixer = mixer;
        // The curve runs from -80 to 0, the audio mixer's decibel range from silent to full level.
        s.volumeCurve = Line(-80f, 0f);
        s.selectorGraphicsQuality = Selector(go, "GraphicsQuality");
        // QualitySettings.names is ordered by quality level, so element i of the selector is level
        // i.
        s.selectorGraphicsQuality.elements.AddRange(QualitySettings.names);
        s.sliderVSync = Switch(go, "VSync", false);
        s.sliderShadows = Switch(go, "Shadows", true);
        s.sliderPostProcessing = Switch(go, "PostProcessing", true);
        s.selectorResolution = Selector(go, "Resolution");
        s.sliderFullscreen = Switch(go, "Fullscreen", true);
        s.sliderDepthOfField = Switch(go, "DepthOfField", false);
        // A new VolumeProfile holding one DepthOfField override, so a depth-of-field lookup on the
        // profile finds a component; the matching switch starts off.
        s.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        s.profile.components.Add(ScriptableObject.CreateInstance<DepthOfField>());
        return s;
    }

    /// <summary>
    /// Makes a row prefab with script T and, for each name given, a child text that Set assigns to
    /// T's field of the same name; a name with no such field throws. RegionButton, for example,
    /// gets regionText and locationText.
    /// </summary>
    static GameObject Row<T>(string name, params string[] texts) where T : MonoBehaviour
    {
        var row = Engine.Prefab(name);
        T script = row.AddComponent<T>();
        foreach (string field in texts) Set(script, field, Text(row, field));
        return row;
    }

    // Scene 0: the menu with LaunchManager and every reference its scripts use.
    public static void BuildMenu()
    {
        // The canvas starts inactive, so every UI piece parented under it is inactive in the
        // hierarchy until something activates lm.canvas.
        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        var go = new GameObject("LaunchManager");
        var lm = go.AddComponent<LaunchManager>();
        // One Map per name in maps; "Development" allows 8 players and the other three allow 4.
        lm.maps = Array.ConvertAll(maps, m => new LaunchManager.Map { mapName = m, maxPlayers = m == "Development" ? 8 : 4 });
        lm.regions = new[]
        {
            new LaunchManager.Region { region = "Europe", location = "Amsterdam", regionCode = "eu" },
            new LaunchManager.Region { region = "USA", location = "Washington", regionCode = "us" },
            new LaunchManager.Region { region = "Asia", location = "Singapore", regionCode = "asia" }
        };
        lm.canvas = canvas;
        lm.continueButton = Child(canvas, "ContinueButton");
        lm.continueButton.SetActive(false);
        // VolumeDepth has no parent, so it lies outside the canvas, and it is made inactive on its
        // own.
        lm.volumeDepth = Child(null, "VolumeDepth");
        lm.volumeDepth.SetActive(false);
        lm.logo = Child(canvas, "Logo");
        lm.splashScreen = Child(canvas, "SplashScreen");
        lm.splashScreenAnimator = lm.splashScreen.AddComponent<Animator>();
        // Twelve panels with indices 0 to 11; Program prints currentPanelIndex to show which one
        // is current.
        lm.mainPanelManager = Panels(canvas, 12);
        lm.mainPanelsAnimator = lm.mainPanelManager.gameObject.AddComponent<Animator>();
        lm.timedAction = Add<TimedAction>(canvas, "TimedAction");
        lm.versionText = Text(canvas, "Version", "1.0");
        lm.loadingText = Text(canvas, "Loading");
        lm.regionInfo = Text(canvas, "RegionInfo");
        lm.regionContent = Child(canvas, "RegionContent");
        var region = Row<RegionButton>("RegionButton", "regionText", "locationText");
        // The Button is added to the row root beside its texts, after Row has built them, and is
        // then handed to the script.
        region.GetComponent<RegionButton>().regionButton = region.AddComponent<Button>();
        lm.regionPrefab = region;
        lm.serverBrowserContent = Child(canvas, "ServerContent");
        var server = Row<ServerButton>("ServerButton", "serverNameText", "mapText", "playersText", "statusText", "passwordText");
        server.GetComponent<ServerButton>().joinRoomButton = server.AddComponent<Button>();
        lm.serverPrefab = server;
        lm.serversCounterText = Text(canvas, "ServersCounter");
        lm.playersCounterText = Add<Text>(canvas, "PlayersCounter");
        lm.filterMapsDropdown = Add<Dropdown>(canvas, "FilterMaps");
        lm.filterStatusSwitchManager = Switch(canvas, "FilterStatus", false);
        lm.filterPasswordSwitchManager = Switch(canvas, "FilterPassword", false);
        lm.mapContentTitle = Text(canvas, "MapTitle");
        lm.mapContent = Child(canvas, "MapContent");
        // Map rows also carry a preview image and a border image; the border starts disabled.
        var map = Row<MapButton>("MapButton", "nameMapText", "maxPlayersText");
        var mapButton = map.GetComponent<MapButton>();
        mapButton.previewMapImage = Add<Image>(map, "Preview");
        mapButton.borderMapImage = Add<Image>(map, "Border");
        mapButton.borderMapImage.enabled = false;
        mapButton.mapButton = map.AddComponent<Button>();
        lm.mapPrefab = map;
        lm.roomNameInputField = Add<TMP_InputField>(canvas, "RoomName");
        lm.maxPlayersText = Text(canvas, "MaxPlayers");
        lm.hasPasswordToggle = Switch(canvas, "HasPassword", false);
        lm.passwordText = Add<TMP_InputField>(canvas, "Password");
        lm.joinPasswordText = Add<TMP_InputField>(canvas, "JoinPassword");
        lm.messagePasswordText = Text(canvas, "MessagePassword");
        lm.lobbyBrowserContent = Child(canvas, "LobbyContent");
        var lobbyPlayer = Row<LobbyPlayer>("LobbyPlayer", "playerNameText");
        lobbyPlayer.GetComponent<LobbyPlayer>().avatarImage = Add<Image>(lobbyPlayer, "Avatar");
        lm.lobbyPlayerPrefab = lobbyPlayer;
        lm.startGameButton = Child(canvas, "StartGame");
        lm.lobbyPlayersCounterText = Text(canvas, "LobbyPlayersCounter");
        // The menu scene has no LevelManager, so this SettingsManager gets null for it.
        lm.settingsManager = Settings(canvas, null);
        // Both snapshots wrap the mixer from Register, which must be set before this builder runs.
        lm.air = new AudioMixerSnapshot(mixer, "Air");
        lm.pause = new AudioMixerSnapshot(mixer, "Pause");
    }

    // Scenes 1..n: a level with LevelManager, SaveManager, spawn points, the HUD, the message log and the menu.
    public static void BuildLevel()
    {
        var ground = new GameObject("Ground");
        // The ground is on the Ground layer, the same mask that PlayerPrefab gives
        // CharacterFootsteps as groundLayers; its name matches the only surface definition below.
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        // A 200 × 1 × 200 box moved down by half its height, so its top face is at y = 0, the
        // height of the spawn points.
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        // A single surface named "Ground" with one step clip of 0.3 s.
        Add<SurfaceManager>(null, "Surfaces").definedSurfaces = new[] { new SurfaceManager.SurfaceDefinition { name = "Ground", footsteps = new[] { Clip("StepGround", 0.3f) } } };

        var go = new GameObject("LevelManager");
        go.AddComponent<PhotonView>();
        var lm = go.AddComponent<LevelManager>();
        // Spawn points are created in one loop and placed in a second: Spawn0 at (0, 0, 5), Spawn1
        // at (10, 0, 5), Spawn2 at (20, 0, 5), set as world positions.
        for (int i = 0; i < 3; i++)
            lm.spawnPoints.Add(Child(go, "Spawn" + i).transform);
        for (int i = 0; i < 3; i++)
            lm.spawnPoints[i].position = new Vector3(i * 10f, 0f, 5f);
        // SaveManager sits on its own root object with its own PhotonView and points back to the
        // LevelManager; all five of its arrays start empty, so it refers to no scene objects.
        var save = Child(null, "SaveManager");
        lm.saveManager = save.AddComponent<SaveManager>();
        lm.saveManager.photonView = save.AddComponent<PhotonView>();
        lm.saveManager.levelManager = lm;
        lm.saveManager.active = new GameObject[0];
        lm.saveManager.transforms = new Transform[0];
        lm.saveManager.animators = new Animator[0];
        lm.saveManager.playTimelines = new PlayTimeline[0];
        lm.saveManager.rigidbodies = new Rigidbody[0];
        // This Load depends on Register having put "Player" into Resources before the level is
        // built.
        lm.playerPrefab = Resources.Load<GameObject>("Player");

        var hud = new GameObject("HUD");
        // Status and its sliders are siblings under HUD, and both sliders start full at 1.
        var status = Child(hud, "Status").AddComponent<Status>();
        status.healthSlider = Slider(hud, "Health", 1f);
        status.energySlider = Slider(hud, "Energy", 1f);
        status.colorEnergyImage = Add<Image>(hud, "EnergyColor");
        // Messages go under the MessageLog transform, and the Message prefab's text child is
        // assigned to its script.
        lm.messageLog = Child(hud, "MessageLog").transform;
        var message = Engine.Prefab("Message");
        message.AddComponent<Message>().textMesh = Text(message, "Text");
        lm.messagePrefab = message;
        lm.restartButton = Child(hud, "RestartButton");
        // The restart button starts hidden.
        lm.restartButton.SetActive(false);
        // Set up before it wakes, as a scene file holds it: a one-second fade to black that holds until the level reloads.
        var fade = Child(hud, "InBlack");
        fade.SetActive(false);
        lm.inBlack = fade.AddComponent<PlayableDirector>();
        lm.inBlack.playOnAwake = false;
        lm.inBlack.playableAsset = new PlayableAsset { duration = 1.0 };
        lm.inBlack.extrapolationMode = DirectorWrapMode.Hold;
        fade.SetActive(true);
        lm.buttonEatAnimator = Add<Animator>(hud, "ButtonEat");
        lm.bManagerModal = Add<BlurManager>(hud, "Blur");
        lm.menu = Child(hud, "Menu");
        // The in-game menu has three panels and is hidden once built; the panels themselves stay
        // active as children of an inactive object.
        lm.mainPanelManager = Panels(lm.menu, 3);
        lm.menu.SetActive(false);
        // Unlike the menu's SettingsManager, this one is given the level's LevelManager.
        lm.settingsManager = Settings(hud, lm);
        lm.air = new AudioMixerSnapshot(mixer, "Air");
        lm.pause = new AudioMixerSnapshot(mixer, "Pause");

        // Untagged: once the player is in, Camera.main is the player's own camera.
        new GameObject("SceneCamera").AddComponent<Camera>();
    }

    // A bone at its joint with a kinematic body and a capsule along it, hittable on layer 9 while the player lives.
    static void Bone(GameObject skeleton, (string name, float x, float y, float length, float radius) b, List<Rigidbody> bones, List<Collider> colliders, List<PhotonView> views)
    {
        // Each bone is a direct child of Skeleton rather than of the bone before it, so the
        // table's x and height are relative to the skeleton.
        var bone = Child(skeleton, b.name);
        bone.layer = 9;
        bone.transform.localPosition = new Vector3(b.x, b.y, 0f);
        var rb = bone.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        var col = bone.AddComponent<CapsuleCollider>();
        col.radius = b.radius;
        col.height = Mathf.Abs(b.length);
        // The centre is half the signed length, so a downward bone hangs below its joint. For
        // example, UpperLeg.R at 0.9 with length -0.42 gets height 0.42 and a centre at -0.21,
        // reaching down to 0.48, where LowerLeg.R starts.
        col.center = new Vector3(0f, b.length / 2f, 0f);
        // The three lists are filled together, so index i in each refers to the same bone in
        // bodyBones order; index 4 is CC_Base_Head.
        bones.Add(rb);
        colliders.Add(col);
        views.Add(bone.AddComponent<PhotonView>());
    }

    // One hand: forearm with the controller, input and joint; a hand-sized wrist whose kinematic body holds a grabbed item's joint;
    // two fingers whose parts carry a trigger.
    static HandPhysicsController Hand(GameObject hands, string side, PlayerController pc, List<GameObject> fingerTriggers, List<Rigidbody> handBodies)
    {
        var forearm = Child(hands, "Forearm" + side);
        // The left forearm sits at x -0.3 and the right at 0.3, both 1.2 up and 0.4 forward of the
        // player.
        forearm.transform.localPosition = new Vector3(side == "L" ? -0.3f : 0.3f, 1.2f, 0.4f);
        var body = forearm.AddComponent<Rigidbody>();
        body.isKinematic = true;
        handBodies.Add(body);
        forearm.AddComponent<BoxCollider>().size = new Vector3(0.08f, 0.08f, 0.3f);
        var forearmPart = forearm.AddComponent<HandPart>();
        // The forearm's ConfigurableJoint is passed on to PlayerController as handLJoint or
        // handRJoint.
        var joint = forearm.AddComponent<ConfigurableJoint>();
        // The wrist gets its collider, HandPart and body in the order listed, 0.2 forward along
        // the forearm.
        var wrist = Child(forearm, "Wrist" + side, typeof(BoxCollider), typeof(HandPart), typeof(Rigidbody));
        wrist.transform.localPosition = new Vector3(0f, 0f, 0.2f);
        wrist.GetComponent<BoxCollider>().size = new Vector3(0.09f, 0.03f, 0.1f);
        wrist.GetComponent<Rigidbody>().isKinematic = true;
        var fingers = new Finger[2];
        // Two fingers per hand, 0.03 apart in x and 0.08 forward of the wrist; each has a solid
        // capsule along z (direction 2) and a child trigger sphere tagged Finger with its own
        // kinematic body.
        for (int i = 0; i < 2; i++)
        {
            var part = Child(wrist, "Finger" + side + i);
            part.transform.localPosition = new Vector3(i * 0.03f, 0f, 0.08f);
            var capsule = part.AddComponent<CapsuleCollider>();
            capsule.radius = 0.01f;
            capsule.height = 0.05f;
            capsule.direction = 2;
            var trigger = Child(part, "Trigger" + side + i);
            var sphere = trigger.AddComponent<SphereCollider>();
            sphere.radius = 0.02f;
            sphere.isTrigger = true;
            trigger.AddComponent<Rigidbody>().isKinematic = true;
            trigger.AddComponent<FingerPartTrigger>();
            trigger.tag = "Finger";
            fingerTriggers.Add(trigger);
            var fp = part.AddComponent<FingerPart>();
            fp.Trigger = trigger.GetComponent<FingerPartTrigger>();
            // Each finger has exactly one part, and that part's Trigger is the sphere made above.
            fingers[i] = new Finger { Parts = new[] { fp } };
        }
        var controller = forearm.AddComponent<HandPhysicsController>();
        controller.Parts = new HandParts { Forearm = forearmPart, Wrist = wrist.GetComponent<HandPart>(), Fingers = fingers };
        controller.playerController = pc;
        // The controller and its input refer to each other, through input.Controller and
        // controller.handInput.
        var input = forearm.AddComponent<HandPhysicsStandaloneInput>();
        input.Controller = controller;
        // Only the left hand's input starts with controls enabled.
        input.ControlsEnabled = side == "L";
        controller.handInput = input;
        // Any side string other than "L" fills the right-hand set of PlayerController fields.
        if (side == "L") { pc.foreamL = forearm; pc.handL = wrist; pc.leftHandController = controller; pc.leftInput = input; pc.handLJoint = joint; }
        else { pc.foreamR = forearm; pc.handR = wrist; pc.rightHandController = controller; pc.rightInput = input; pc.handRJoint = joint; }
        return controller;
    }

    // The player prefab: PlayerController with the parts its Start, Update and Dead use.
    public static GameObject PlayerPrefab()
    {
        var player = Engine.Prefab("Player");
        player.tag = "Player";
        // Layer 14 is the only bit in WolfPrefab's AnimalController mask.
        player.layer = 14;
        var view = player.AddComponent<PhotonView>();
        var pc = player.AddComponent<PlayerController>();
        pc.photonView = view;
        pc.characterController = player.AddComponent<CharacterController>();
        // 1.8 tall and centred at 0.9, so the capsule spans from y 0 to 1.8; at curve time 0,
        // heightCurve and centerCurve give 1.2 centred at 0.6, which also starts at the feet.
        pc.characterController.center = new Vector3(0f, 0.9f, 0f);
        pc.characterController.height = 1.8f;
        pc.characterController.radius = 0.1f;
        pc.animator = player.AddComponent<Animator>();
        pc.otherAnimatorController = new RuntimeAnimatorController { name = "Other" };
        pc.hitReaction = player.AddComponent<HitReaction>();
        pc.fullBodyBipedIK = player.AddComponent<FullBodyBipedIK>();
        pc.lookAtIK = player.AddComponent<LookAtIK>();
        pc.voiceBroadcastTrigger = player.AddComponent<VoiceBroadcastTrigger>();
        pc.playerEat = player.AddComponent<PlayerEat>();
        pc.playerSnapshots = player.AddComponent<PlayerSnapshots>();
        pc.audioSource = player.AddComponent<AudioSource>();
        pc.damageClips = new[] { Clip("Damage") };
        pc.hungerClips = new[] { Clip("Hunger") };
        pc.thirstClips = new[] { Clip("Thirst") };
        pc.coldClips = new[] { Clip("Cold") };
        // A second capsule on the player, set as a trigger and given to PlayerController as
        // pc.trigger; its size keeps the component defaults.
        var trigger = player.AddComponent<CapsuleCollider>();
        trigger.isTrigger = true;
        pc.trigger = trigger;
        pc.radiusCurve = Line(0.3f, 0.3f);
        pc.heightCurve = Line(1.2f, 1.8f);
        pc.centerCurve = Line(0.6f, 0.9f);
        pc.goalLCurveX = Line(-0.3f, 0.3f);
        pc.goalRCurveX = Line(-0.3f, 0.3f);
        pc.goalCurveY = Line(0f, 1f);
        pc.goalWeightCurve = Line(0f, 1f);
        pc.armWeightRotCurve = Line(0f, 1f);
        pc.hideInactiveHands = true;
        pc.speedRun = 1f;

        var bones = new List<Rigidbody>();
        var colliders = new List<Collider>();
        var views = new List<PhotonView>();
        GameObject skeleton = Child(player, "Skeleton");
        // The arrays handed to PlayerController keep bodyBones order.
        foreach (var b in bodyBones) Bone(skeleton, b, bones, colliders, views);
        pc.bones = bones.ToArray();
        pc.colliders = colliders.ToArray();
        pc.photonViewBones = views.ToArray();
        // bones[4] is the CC_Base_Head entry; the Hair child made on it, with a MeshRenderer, is
        // the only entry in hideObjects.
        pc.head = bones[4].gameObject;
        pc.hideObjects = new[] { Child(pc.head, "Hair", typeof(MeshRenderer)) };
        pc.body = Child(player, "Body");
        pc.skinnedMesh = pc.body.AddComponent<SkinnedMeshRenderer>();
        // The skinned mesh's bones are the same transforms in the same order as pc.bones.
        pc.skinnedMesh.bones = Array.ConvertAll(pc.bones, b => b.transform);
        // Six separate Skin materials, one per slot; headOriginalMaterial is the first of them and
        // is kept alongside headFadeMaterial.
        pc.skinnedMesh.sharedMaterials = Array.ConvertAll(new int[6], i => new Material { name = "Skin" });
        pc.headFadeMaterial = new Material { name = "HeadFade" };
        pc.headOriginalMaterial = pc.skinnedMesh.sharedMaterials[0];
        pc.lipComponents = new Component[0];

        var cam = Child(player, "Camera", typeof(Camera));
        // The player's camera is tagged MainCamera at 1.7 up and 0.15 forward; the aim target is
        // placed lower and further out, at 1.5 up and 0.7 forward.
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(0f, 1.7f, 0.15f);
        pc.cam = cam;
        pc.aimTarget = Child(player, "AimTarget");
        pc.aimTarget.transform.localPosition = new Vector3(0f, 1.5f, 0.7f);
        pc.goalL = Child(player, "GoalL");
        pc.goalR = Child(player, "GoalR");
        pc.grounderFBBIK = Child(player, "GrounderFBBIK");
        // GrounderFBBIK starts inactive.
        pc.grounderFBBIK.SetActive(false);
        pc.nicknameCanvas = Child(player, "NicknameCanvas");
        pc.nicknameText = Text(pc.nicknameCanvas, "Nickname");

        pc.hands = Child(player, "Hands");
        var fingerTriggers = new List<GameObject>();
        var handBodies = new List<Rigidbody>();
        // Left is built before right, so fingerTriggers holds the two left triggers and then the
        // two right ones, and handRigidbodies holds the left forearm body and then the right one.
        Hand(pc.hands, "L", pc, fingerTriggers, handBodies);
        Hand(pc.hands, "R", pc, fingerTriggers, handBodies);
        pc.fingerTriggers = fingerTriggers.ToArray();
        pc.handRigidbodies = handBodies.ToArray();
        // GetComponentsInChildren includes the forearm itself, so each side gets six colliders:
        // forearm box, wrist box, two finger capsules and two trigger spheres.
        pc.handLColliders = pc.foreamL.GetComponentsInChildren<Collider>();
        pc.handRColliders = pc.foreamR.GetComponentsInChildren<Collider>();

        pc.characterCloth = player.AddComponent<CharacterCloth>();
        pc.characterCloth.clothing = new GameObject[0];
        // The one kit holds a Jacket bound to Chest, UpperArm.L and UpperArm.R, names that all
        // occur in bodyBones; CharacterCloth itself starts with no clothing.
        pc.clothKits = new[] { new PlayerController.ClothKit { clothes = new[] { Cloth("Jacket", "Chest", "UpperArm.L", "UpperArm.R") } } };

        var steps = player.AddComponent<CharacterFootsteps>();
        steps.animatorController = pc.animator;
        // CharacterFootsteps is configured by field name: steps are triggered by distance
        // travelled, on the Ground layer, through the AudioSource it shares with PlayerController.
        Set(steps, "triggeredBy", TriggeredBy.TRAVELED_DISTANCE);
        // GetMask returns an int, and SetValue does not convert an int to the LayerMask struct, so
        // the cast is needed.
        Set(steps, "groundLayers", (LayerMask)LayerMask.GetMask("Ground"));
        Set(steps, "audioSource", pc.audioSource);
        pc.characterFootstep = steps;
        return player;
    }

    // The bomb box's blast: a trigger tagged "Explosion", which kills a player inside it.
    public static GameObject ExplosionPrefab()
    {
        var go = Engine.Prefab("Explosion");
        go.tag = "Explosion";
        go.AddComponent<PhotonView>();
        var col = go.AddComponent<SphereCollider>();
        col.isTrigger = true;
        // A trigger sphere of radius 5 around the prefab's origin, with a PhotonView and no
        // script.
        col.radius = 5f;
        return go;
    }

    // A clothing prefab: a skinned mesh bound to bones that Stitcher matches by name on the avatar's skeleton.
    public static GameObject Cloth(string name, params string[] bones)
    {
        var cloth = Engine.Prefab(name);
        var root = Child(cloth, "Hips");
        var mesh = Child(cloth, name + "Mesh").AddComponent<SkinnedMeshRenderer>();
        // The bones are children of a Hips root made inside the cloth prefab, in the order given;
        // for example, the Jacket binds Chest, UpperArm.L and UpperArm.R, all siblings under that
        // root.
        mesh.bones = Array.ConvertAll(bones, b => Child(root, b).transform);
        return cloth;
    }

    // Fire, food and building prefabs their scripts spawn by name: firewood burning down to coals, the spark of struck
    // stones, the crafted torch, an installed wood pole, and plain networked pieces (sounds, fried meat, planks, logs).
    static void FirePrefabs()
    {
        // Ten untagged plain pieces, each registered under its own name with a PhotonView and a
        // Destroy component.
        foreach (string name in new[] { "Coals", "SoundHitWood", "SoundHitAnimal", "WoodPoleBroken", "MeatFried", "MeatBone", "Plank_01", "Plank_02", "Log_01", "Log_02" })
            Networked(name);
        // Firewood names FirewoodBurning as the object it creates, and that in turn names Coals,
        // so this one method registers the whole chain.
        var firewood = Networked("Firewood", "Firewood").AddComponent<Firewood>();
        firewood.gameObject.AddComponent<BoxCollider>();
        // The scripts' photonView fields take the PhotonView that Networked has already added.
        firewood.photonView = firewood.GetComponent<PhotonView>();
        firewood.nameCreateObject = "FirewoodBurning";
        var burning = Networked("FirewoodBurning", "Fire").AddComponent<FirewoodBurning>();
        burning.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        burning.photonView = burning.GetComponent<PhotonView>();
        burning.particleSystem = burning.gameObject.AddComponent<ParticleSystem>();
        burning.r = burning.gameObject.AddComponent<Rigidbody>();
        burning.nameCreateObject = "Coals";
        var spark = Networked("Spark").AddComponent<Spark>();
        spark.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        spark.photonView = spark.GetComponent<PhotonView>();
        spark.r = spark.gameObject.AddComponent<Rigidbody>();
        var torch = Networked("Torch").AddComponent<Torch>();
        torch.gameObject.AddComponent<CapsuleCollider>();
        torch.photonView = torch.GetComponent<PhotonView>();
        torch.effect = Child(torch.gameObject, "Flame");
        torch.effect.SetActive(false);
        torch.particleSystem = torch.effect.AddComponent<ParticleSystem>();
        // The installed pole is tagged BuildResInstalled and names WoodPoleBroken and
        // SoundHitWood, both registered in the first loop.
        var pole = Networked("WoodPoleInstalled", "BuildResInstalled").AddComponent<BuildingResourceInstalled>();
        pole.gameObject.AddComponent<BoxCollider>();
        pole.photonView = pole.GetComponent<PhotonView>();
        pole.nameCreateObject = "WoodPoleBroken";
        pole.nameSound = "SoundHitWood";
    }

    /// <summary>
    /// Makes the prefab, tags it (Untagged by default), adds a PhotonView and Destroy, and
    /// registers it under its name before the caller adds its own script.
    /// </summary>
    static GameObject Networked(string name, string tag = "Untagged")
    {
        var go = Engine.Prefab(name);
        go.tag = tag;
        go.AddComponent<PhotonView>();
        go.AddComponent<Destroy>();
        Resources.Register(name, go);
        return go;
    }

    // The gun's shot: a hitscan Bullet that lives as long as its sound.
    public static GameObject BulletPrefab()
    {
        var go = Engine.Prefab("Bullet");
        var bullet = go.AddComponent<Bullet>();
        bullet.photonView = go.AddComponent<PhotonView>();
        bullet.audioSource = go.AddComponent<AudioSource>();
        // The shot clip is half a second long, 22050 samples at 44100 Hz.
        bullet.audioSource.clip = Clip("Shot", 0.5f);
        return go;
    }

    // A NavMesh animal SpawnAnimal sends out: AnimalController on an agent, seeing players (layer 14).
    public static GameObject WolfPrefab()
    {
        var go = Engine.Prefab("Wolf");
        go.tag = "Animal";
        go.AddComponent<PhotonView>();
        go.AddComponent<UnityEngine.AI.NavMeshAgent>();
        go.AddComponent<UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter>();
        var ac = go.AddComponent<AnimalController>();
        ac.animator = go.AddComponent<Animator>();
        ac.aim = Child(go, "Aim").transform;
        ac.aim.localPosition = new Vector3(0f, 0f, 0.5f);
        // 1 << 14 sets only bit 14, the layer that PlayerPrefab puts the player on.
        ac.layers = 1 << 14;
        ac.audioSource = go.AddComponent<AudioSource>();
        ac.audioSourceLoop = go.AddComponent<AudioSource>();
        // Both fields get the same one-element array, so changing an element through one changes
        // the other.
        ac.attackClips = ac.screamClips = new[] { Clip("Bite") };
        return go;
    }

    // The swarm AnimalTriggerSpawner releases.
    public static GameObject BeesPrefab()
    {
        var go = Engine.Prefab("Bees");
        go.AddComponent<PhotonView>();
        // A body with gravity off and a PhotonView; no script is added.
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }
}
