/*
 * Drives audio and visual components through a simulated engine and a test Photon room, then
 * checks mixer snapshots, audio source state, alarm events, shadow render requests, rendered
 * lights and layout. The constructor registers the test as a Photon callback target, so events
 * with code 3 are recorded as view IDs in arrival order for later comparison. The helpers build
 * root objects with the listed components, attach audio sources with generated clips of a given
 * length, and create a tagged player owned by a second client. Each test ends by asserting that no
 * errors were logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Michsky.UI.Zone;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

public class SoundVisualTests : GameTest, IOnEventCallback
{
    /// <summary>
    /// The assertions compare the whole sequence, so both order and duplicates matter.
    /// </summary>
    readonly List<int> alarms = new List<int>();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test starts with an empty list and its
    /// own registration.
    /// </summary>
    public SoundVisualTests() { PhotonNetwork.AddCallbackTarget(this); }
    /// <summary>
    /// The cast assumes the payload is an object array whose first element is an int; any other
    /// shape throws inside the callback.
    /// </summary>
    public void OnEvent(EventData e) { if (e.Code == 3) alarms.Add((int)((object[])e.CustomData)[0]); }

    /// <summary>
    /// Passing a null parent makes the new object a scene root; T is added on top of the component
    /// types listed in parts.
    /// </summary>
    static T Obj<T>(string name, params Type[] parts) where T : Component => Scenes.Child(null, name, parts).AddComponent<T>();
    static AudioSource Source(Component c, float seconds)
    {
        // Reuses an AudioSource the object already has, such as on crates created with
        // typeof(AudioSource), instead of adding a second one.
        var s = c.GetComponent<AudioSource>() ?? c.gameObject.AddComponent<AudioSource>();
        // The clip is named after the object and lasts the given seconds; the tests time clip ends
        // from this length.
        s.clip = Scenes.Clip(c.name, seconds);
        return s;
    }
    /// <summary>
    /// Serves as a collider that belongs to no player.
    /// </summary>
    static Collider Ground() => GameObject.Find("Ground").GetComponent<Collider>();

    // A player object owned by another client in the room.
    static Collider Remote()
    {
        // The object carries the Player tag but its view is owned by this other client, so
        // components that react only to the local player should ignore it.
        var other = PhotonNetwork.Server.PlayerEnters(new Player("Other"));
        var go = new GameObject("Remote") { tag = "Player" };
        go.AddComponent<PhotonView>().TransferOwnership(other);
        return go.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// oldClip sets the length of the clip the zone is already playing; the incoming Cave clip is 2
    /// seconds long, so the tests can use a zone whose old clip has the same length and one whose
    /// old clip is shorter.
    /// </summary>
    static LocationMusic Zone(float oldClip)
    {
        var zone = Obj<LocationMusic>("Zone", typeof(BoxCollider));
        zone.audioSource = Source(zone, oldClip);
        zone.clip = Scenes.Clip("Cave", 2f);
        zone.stopMusic = new AudioMixerSnapshot(Scenes.mixer, "Stop");
        zone.air = new AudioMixerSnapshot(Scenes.mixer, "Up");
        return zone;
    }

    [Fact]
    public void SoundsFollowTheLocalPlayerTheMusicListHitsAndSpeed()
    {
        var pc = Player();
        var zone = Zone(1f);
        var music = Obj<RandomMusic>("Song");
        music.audioSource = Source(music, 0.5f);
        music.clips = new[] { music.audioSource.clip };
        // With a 0.5 s clip, the song is silent at 0.6 s and playing again by 1.1 s, as the
        // assertions below check.
        music.timeNext = 0.5f;
        var crack = Engine.Prefab("Crack").AddComponent<RandomSound>();
        crack.audioSource = Source(crack, 0.5f);
        crack.clips = new[] { crack.audioSource.clip };
        crack.photonView = crack.gameObject.AddComponent<PhotonView>();
        // Components are added to the prefab before Spawn so that the spawned copy carries them;
        // the variable then points to the spawned instance, which is expected to be destroyed once
        // its 0.5 s clip ends.
        crack = Spawn(crack.gameObject, Vector3.zero).GetComponent<RandomSound>();
        var crate = Obj<SoundCollision>("Crate", typeof(PhotonView), typeof(AudioSource));
        crate.clips = new[] { Scenes.Clip("Bang") };
        var wheel = Obj<SoundVelocity>("Wheel", typeof(PhotonView), typeof(Rigidbody));
        wheel.sendAlarm = true;
        var creak = Source(wheel, 5f);
        // With an angular speed of 3, one step is expected to give a volume of 0.03 and a pitch of
        // 0.9, and the volume should reach 0.3 after 1.1 more seconds.
        wheel.GetComponent<Rigidbody>().angularVelocity = new Vector3(0f, 3f, 0f);
        Engine.Step();

        // The Stop snapshot is applied at once; the Cave clip and the Up snapshot are checked only
        // after 1.1 s, once the old 1 s clip is over.
        zone.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.Equal("Stop", Scenes.mixer.currentSnapshot.name);
        // An impact speed of 3 gives the Bang clip at volume 0.6, and the hit adds the crate's
        // view ID to the alarm list.
        crate.SendMessage("OnCollisionEnter", new Collision(Ground(), new Vector3(0f, -3f, 0f)));
        var bang = crate.GetComponent<AudioSource>();
        Assert.Equal(("Bang", 0.6f, true), (bang.clip.name, bang.volume, bang.isPlaying));
        Assert.True(creak.isPlaying);
        Assert.Equal(0.03f, creak.volume, 4);
        Assert.Equal(0.9f, creak.pitch, 4);

        Engine.Run(0.6f);
        Assert.False(music.audioSource.isPlaying);
        Assert.True(crack == null);
        Engine.Run(0.5f);
        Assert.True(music.audioSource.isPlaying);
        Assert.Equal((zone.clip, true, "Up"), (zone.audioSource.clip, zone.audioSource.isPlaying, Scenes.mixer.currentSnapshot.name));
        Assert.Equal(0.3f, creak.volume, 2);
        // One alarm for the loud hit; the wheel raises one a second.
        Assert.Equal(new[] { wheel.GetComponent<PhotonView>().ViewID, crate.GetComponent<PhotonView>().ViewID, wheel.GetComponent<PhotonView>().ViewID }, alarms);

        // Once the spin stops, the creak must stop on the very next step.
        wheel.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        Engine.Step();
        Assert.False(creak.isPlaying);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void SoundsIgnoreOtherPlayersSameMusicRepeatedSoftHitsAndObjectsTheyDoNotDestroy()
    {
        var pc = Player();
        var same = Zone(2f);
        var other = Zone(1f);
        var crate = Obj<SoundCollision>("Crate", typeof(PhotonView), typeof(AudioSource));
        crate.clips = new[] { Scenes.Clip("Bang") };
        var keep = Obj<RandomSound>("Keep", typeof(PhotonView));
        keep.audioSource = Source(keep, 0.1f);
        keep.clips = new[] { keep.audioSource.clip };
        keep.photonView = keep.GetComponent<PhotonView>();
        keep.destroy = false;
        Engine.Step();

        same.SendMessage("OnTriggerEnter", pc.trigger);
        // The zone named other is entered only by a remote player and by the ground, so it must
        // keep its 1 s clip.
        other.SendMessage("OnTriggerEnter", Remote());
        other.SendMessage("OnTriggerEnter", Ground());
        var hit = new Collision(Ground(), new Vector3(0f, 2f, 0f));
        crate.SendMessage("OnCollisionEnter", hit);
        // A speed-4 hit right after the speed-2 hit still leaves the volume at 0.4, so the quick
        // second hit does not replace the first.
        crate.SendMessage("OnCollisionEnter", new Collision(Ground(), new Vector3(0f, 4f, 0f)));
        Assert.Equal(0.4f, crate.GetComponent<AudioSource>().volume, 3);
        Engine.Run(0.2f);
        // A 0.04 speed hit 0.2 s later also leaves the volume unchanged.
        crate.SendMessage("OnCollisionEnter", new Collision(Ground(), new Vector3(0f, 0.04f, 0f)));
        Assert.Equal(0.4f, crate.GetComponent<AudioSource>().volume, 3);
        crate.SendMessage("OnCollisionEnter", hit);
        Engine.Run(1.2f);

        // The mixer is expected to read Pause here, not Stop or Up.
        Assert.Equal("Pause", Scenes.mixer.currentSnapshot.name);
        Assert.Equal(1f, other.audioSource.clip.length);
        Assert.Empty(alarms);
        // Because destroy is false, the object must outlive its 0.1 s clip.
        Assert.True(keep != null);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void SoundVelocityUsesLinearSpeedOnAJointAndRemoteCopiesPlayTheOwnersSpeed()
    {
        Level();
        // The joint makes the speed come from linear velocity: 2 along z is expected to read as
        // velocity 2 with a pitch of 0.8.
        var owner = Obj<SoundVelocity>("Lever", typeof(PhotonView), typeof(Rigidbody), typeof(ConfigurableJoint));
        var source = Source(owner, 5f);
        owner.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 2f);
        var copy = Obj<SoundVelocity>("Copy", typeof(PhotonView), typeof(Rigidbody));
        var copySource = Source(copy, 5f);
        // The copy is owned by another client, so it must not start playing from its own
        // rigidbody.
        copy.GetComponent<PhotonView>().TransferOwnership(PhotonNetwork.Server.PlayerEnters(new Player("Other")));
        Engine.Step();
        Assert.Equal(2f, owner.velocity);
        Assert.Equal(0.8f, source.pitch);
        Assert.False(copySource.isPlaying);

        // Writes the owner's state into a stream and reads it into the copy, as a network sync
        // would; the Play RPC then sounds the copy at the owner's speed, with an expected volume
        // of 0.02.
        var stream = new PhotonStream(true);
        owner.OnPhotonSerializeView(stream, default);
        copy.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), default);
        copy.GetComponent<PhotonView>().RPC("Play", RpcTarget.All);
        Engine.Step();
        Assert.Equal(2f, copy.velocity);
        Assert.Equal(0.02f, copySource.volume, 4);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void VisualsSpinShowPlayersHideLightsRequestShadowsPickIndicesAndFixLayout()
    {
        var pc = Player();
        PhotonNetwork.Server.PlayerEnters(new Player("Other"));
        var loader = Obj<Loader>("Loader");
        var montage = Obj<MontagePlayers>("Montage");
        montage.players = Enumerable.Range(0, 3).Select(i => Scenes.Child(montage.gameObject, "P" + i)).ToArray();
        foreach (var p in montage.players) p.SetActive(false);
        var spot = Obj<Light>("Spot Light Camera");
        var sun = Obj<Light>("Sun");
        var cam = Obj<DisableLighting>("CutsceneCamera", typeof(Camera)).GetComponent<Camera>();
        var lamp = Obj<ShadowUpdateMode>("Lamp", typeof(HDAdditionalLightData));
        var fitter = Obj<ContentSizeFitter>("List");
        var fix = fitter.gameObject.AddComponent<ContentSizeFitterFix>();
        // Captured before stepping so that the loader's z rotation can be checked against the
        // elapsed time at 180 degrees per second.
        float start = Time.time;
        Engine.Step();

        // The local player is inside for 0.5 s and outside for another 0.5 s, and 25 shadow map
        // requests are expected in total.
        lamp.SendMessage("OnTriggerEnter", pc.trigger);
        Engine.Run(0.5f);
        lamp.SendMessage("OnTriggerExit", pc.trigger);
        Engine.Run(0.5f);
        Assert.Equal(180f * (Time.time - start), loader.transform.eulerAngles.z, 1);
        // Two players are in the room, so the first two of the three slots are shown.
        Assert.Equal(new[] { true, true, false }, montage.players.Select(p => p.activeSelf));
        // The cutscene camera renders the sun but not the camera spot light, which stays enabled
        // and still renders for the player's camera.
        Assert.Contains(sun, cam.renderedLights);
        Assert.DoesNotContain(spot, cam.renderedLights);
        Assert.Contains(spot, pc.cam.GetComponent<Camera>().renderedLights);
        Assert.True(spot.enabled);
        Assert.Equal(25, lamp.GetComponent<HDAdditionalLightData>().shadowMapRenderRequests);
        // The fitter is expected to rebuild twice, after which the fix component is destroyed and
        // the fitter stays enabled.
        Assert.Equal(2, fitter.layoutRebuilds);
        Assert.True(fix == null && fitter.enabled);

        var animator = Obj<Animator>("Zombie");
        animator.behaviours.Add(new RandomInt { length = 3 });
        var seen = new SortedSet<int>();
        // Thirty state entries with length 3 must produce every index from 0 to 2.
        for (int i = 0; i < 30; i++) { animator.Play("State" + i); seen.Add(animator.GetInteger("RandomIndex")); }
        Assert.Equal(new[] { 0, 1, 2 }, seen);

        var panel = Obj<IgnoreUiRaycastWhenInactive>("Button");
        Assert.True(((ICanvasRaycastFilter)panel).IsRaycastLocationValid(default, null));
        panel.transform.SetParent(Scenes.Child(null, "Menu").transform);
        panel.transform.parent.gameObject.SetActive(false);
        // When the parent is deactivated, raycasts on the panel must be rejected.
        Assert.False(((ICanvasRaycastFilter)panel).IsRaycastLocationValid(default, null));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void ShadowsIgnoreOtherPlayersAndMontageShowsNoneOutsideARoom()
    {
        // Outside a room, the single montage slot must stay hidden after a step.
        Menu(false);
        var montage = Obj<MontagePlayers>("Montage");
        montage.players = new[] { Scenes.Child(montage.gameObject, "P0") };
        montage.players[0].SetActive(false);
        Engine.Step();
        Assert.False(montage.players[0].activeSelf);

        var pc = Player();
        var lamp = Obj<ShadowUpdateMode>("Lamp", typeof(HDAdditionalLightData));
        Engine.Step();
        // Entries by the remote player and by the ground must produce no shadow requests during
        // 0.1 s.
        lamp.SendMessage("OnTriggerEnter", Remote());
        lamp.SendMessage("OnTriggerEnter", Ground());
        Engine.Run(0.1f);
        Assert.Equal(0, lamp.GetComponent<HDAdditionalLightData>().shadowMapRenderRequests);
        lamp.SendMessage("OnTriggerEnter", pc.trigger);
        // Exits by the remote player and by the ground must not cancel the local player's entry,
        // which gives 5 requests in 0.1 s.
        lamp.SendMessage("OnTriggerExit", Remote());
        lamp.SendMessage("OnTriggerExit", Ground());
        Engine.Run(0.1f);
        Assert.Equal(5, lamp.GetComponent<HDAdditionalLightData>().shadowMapRenderRequests);
        Assert.Empty(Debug.errors);
    }
}
