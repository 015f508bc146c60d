/*
 * Builds each puzzle component in code, points its PhotonView target and RPC name the way a scene
 * would, then drives it with trigger messages, direct RPCs and simulated time, asserting on the
 * resulting object states. Static helpers create root objects with a PhotonView and AudioSource,
 * tagged colliders, meshes, clips and timelines. CodeLock and Dock assemble larger rigs and keep
 * their parts in instance fields for the test that builds them. Dispose runs after each test and
 * fails it if any error was logged, so a mismatched RPC name or argument list fails the test even
 * when its assertions pass.
 */
using System;
using HandPhysicsExtenstions;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;
using static Scenes;

// Puzzles built as their scenes hold them, wired by the RPC names their senders use.
public class PuzzleTests : GameTest, IDisposable
{
    // Every RPC a puzzle sends found its [PunRPC] method with matching arguments (PUN logs an error otherwise).
    public void Dispose() => Assert.Empty(Debug.errors);

    /// <summary>
    /// Creates a root object named after T with a PhotonView and an AudioSource, then adds the
    /// extra components in the given order before T. They therefore already exist when T is added,
    /// and the new T is returned.
    /// </summary>
    static T Make<T>(params Type[] more) where T : Component
    {
        var go = Child(null, typeof(T).Name, typeof(PhotonView), typeof(AudioSource));
        foreach (Type t in more) go.AddComponent(t);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Deactivates and returns the same object so it can be assigned inline; the tests use it for
    /// parts they expect a puzzle to switch on later.
    /// </summary>
    static GameObject Off(GameObject g) { g.SetActive(false); return g; }
    static PhotonView View(Component c) => c.GetComponent<PhotonView>();
    /// <summary>
    /// Sends the named RPC to RpcTarget.All through the component's own PhotonView, with the
    /// arguments passed straight through.
    /// </summary>
    static void Rpc(Component c, string m, params object[] a) => View(c).RPC(m, RpcTarget.All, a);
    /// <summary>
    /// A single fresh shared material is enough for Emissive to read materials[0].
    /// </summary>
    static MeshRenderer Mesh(GameObject g) { var m = g.AddComponent<MeshRenderer>(); m.sharedMaterials = new[] { new Material() }; return m; }
    /// <summary>
    /// Reads the HDRP _EmissiveColor of the first material, which is where the tests check colour
    /// changes on displays and lights.
    /// </summary>
    static Color Emissive(MeshRenderer m) => m.materials[0].GetColor("_EmissiveColor");
    /// <summary>
    /// Assigns a clip with the given name and length to the object's existing Animation and returns
    /// the clip, so a test can tie play time to the length; the component must already carry an
    /// Animation.
    /// </summary>
    static AnimationClip Anim(Component c, float length) => c.GetComponent<Animation>().clip = new AnimationClip { name = "Clip", length = length };
    /// <summary>
    /// Two-key curve from (0, 0) to (t, v); for example, Curve(12, 360) reaches 360 degrees at 12,
    /// and Curve(2, 0.1f) reaches 0.1 at 2.
    /// </summary>
    static AnimationCurve Curve(float t, float v) => new AnimationCurve(new Keyframe(0, 0), new Keyframe(t, v));
    /// <summary>
    /// The director does not start on its own and gets a 10-second asset, so a test can tell
    /// whether a puzzle played, paused or left it alone.
    /// </summary>
    static PlayableDirector Timeline(GameObject g, string n) { var d = Add<PlayableDirector>(g, n); d.playOnAwake = false; d.playableAsset = new PlayableAsset { duration = 10 }; return d; }

    /// <summary>
    /// Creates a standalone box-collider object whose name and tag are both the tag, on the given
    /// layer, to be passed as the other collider in trigger and collision messages.
    /// </summary>
    static Collider Tagged(string tag, int layer = 0)
    {
        var g = Child(null, tag, typeof(BoxCollider));
        (g.tag, g.layer) = (tag, layer);
        return g.GetComponent<Collider>();
    }

    /// <summary>
    /// Delivers OnTriggerEnter through SendMessage instead of physics, so the handler runs inside
    /// this call. The collider is returned so the same one can later be passed to Exit.
    /// </summary>
    static Collider Enter(Component c, Collider other) { c.SendMessage("OnTriggerEnter", other); return other; }
    /// <summary>
    /// Each call makes a new tagged collider, so two enters with the same tag never share one.
    /// </summary>
    static Collider Enter(Component c, string tag) => Enter(c, Tagged(tag));
    static void Exit(Component c, Collider other) => c.SendMessage("OnTriggerExit", other);

    // An offline room: the local player is master and may instantiate.
    static void Room()
    {
        // Offline mode lets CreateRoom succeed with no server. The step after it lets the room
        // settle before the rig is built.
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom(null);
        Engine.Step();
    }

    // A hinged lever: state 1 on "TriggerA", 2 on "TriggerB", sending its state to the target's `ev` RPC.
    static LeverSwitcher Lever(Component target, string ev, FuseBox fuse = null)
    {
        // State 1 leaves tagTrigger unset, and the tests select it with TriggerA. State 2 is
        // selected by TriggerB. The ±90 values are the hinge spring targets that one test checks.
        var l = Make<LeverSwitcher>(typeof(Rigidbody), typeof(HingeJoint));
        l.states = new[] { new LeverSwitcher.State { state = 1, targetPosition = 90 }, new LeverSwitcher.State { state = 2, tagTrigger = "TriggerB", targetPosition = -90 } };
        (l.photonViewTarget, l.eventTarget, l.fuseBox) = (View(target), ev, fuse);
        return l;
    }

    /// <summary>
    /// inf is the integer sent with the event; CodeLock passes 0 to 9 so ButtonPressed learns which
    /// key was hit.
    /// </summary>
    static ActivationButton Button(Component target, string ev, int inf = 0)
    {
        var b = Make<ActivationButton>();
        (b.photonViewTarget, b.eventTarget, b.inf) = (View(target), ev, inf);
        return b;
    }

    /// <summary>
    /// Root object with a PhotonView and a Rigidbody: the parts a door puzzle is expected to turn
    /// into physical, pickable objects.
    /// </summary>
    static GameObject Leaf(string name) => Child(null, name, typeof(PhotonView), typeof(Rigidbody));
    /// <summary>
    /// Makes the body kinematic so a test can detect its release when isKinematic turns false.
    /// </summary>
    static Rigidbody Held(Component c) { var r = c.GetComponent<Rigidbody>(); r.isKinematic = true; return r; }

    [Fact]
    public void KeyLeverButtonAndTriggerOpenDoorGermDoorAndWoodenGate()
    {
        // The door body starts kinematic, and the key lever's Key event is expected to release it.
        var door = Make<Door>(typeof(Rigidbody));
        door.doorRigidbody = Held(door);
        var key = Lever(door, "Key");
        var germ = Make<GermDoor>();
        // The germ door's lever starts hidden and must be shown by the button's Activated event.
        germ.doorLever = Off(Child(germ.gameObject, "Lever"));
        germ.doorRoot = Leaf("Root");
        var button = Button(germ, "Activated");
        var gate = Make<WoodenGate>();
        gate.doorL = Leaf("L");
        gate.doorR = Leaf("R");
        Engine.Step();

        // Each enter runs its handler at once, so the results below are checked without stepping
        // the engine.
        Enter(key, "TriggerA");
        Enter(button, "TriggerA");
        Enter(gate, "TriggerA");
        Assert.False(door.doorRigidbody.isKinematic);
        Assert.True(germ.doorLever.activeSelf);
        foreach (var g in new[] { germ.doorRoot, gate.doorL, gate.doorR }) Assert.NotNull(g.GetComponent<PickableObject>());
    }

    [Fact]
    public void ValveMovesTheDoorWithinLimitsAndALockHitDropsTheShackle()
    {
        var valve = Add<ValveDoor>(null, "Valve");
        valve.door = Child(null, "Door").transform;
        // Spinning the valve's own kinematic body is what moves the door; the sign of the angular
        // velocity sets the direction.
        var spin = Held(valve);
        var lk = Make<MetalLock>(typeof(HingeJoint));
        lk.audioSource = lk.GetComponent<AudioSource>();
        lk.joint = lk.GetComponent<HingeJoint>();
        lk.audioSource.clip = Clip("Break");
        lk.door = Held(Leaf("LockedDoor").transform);
        lk.shackle = Child(lk.gameObject, "Shackle");
        lk.loop = Child(lk.door.gameObject, "Loop");
        // The damage collider is a child with its own PhotonView and GetDamage, and GetDamage is
        // aimed at the lock's view.
        lk.damageCol = Child(lk.gameObject, "Lock", typeof(PhotonView), typeof(BoxCollider), typeof(GetDamage));
        var hit = lk.damageCol.GetComponent<GetDamage>();
        hit.photonViewTarget = View(lk);
        Engine.Step();

        // One second at +100 about Y drives the door up until it stops at 2.75, and the reverse
        // spin brings it back to exactly 0, so the height is held at both ends.
        spin.angularVelocity = new Vector3(0, 100, 0);
        Engine.Run(1f);
        Assert.Equal(2.75f, valve.door.localPosition.y);
        spin.angularVelocity = new Vector3(0, -100, 0);
        Engine.Run(1f);
        Assert.Equal(0f, valve.door.localPosition.y);

        Rpc(hit, "ApplyDamage", -40f); // health 60: holds
        Assert.Same(lk.transform, lk.shackle.transform.parent);
        // The second hit breaks the lock. The break sound plays and the shackle is unparented and
        // falls. The loop gains a Rigidbody, the door is released and the joint is destroyed. The
        // damage collider is hidden and the lock becomes pickable.
        Rpc(hit, "ApplyDamage", -100f);
        Assert.True(lk.audioSource.isPlaying);
        Engine.Run(0.5f);
        Assert.True(lk.shackle.transform.parent == null && lk.shackle.transform.position.y < -0.5f);
        Assert.True(lk.loop.GetComponent<Rigidbody>() != null && !lk.door.isKinematic);
        Assert.True(lk.joint == null && !lk.damageCol.activeSelf && lk.GetComponent<PickableObject>() != null);
        // Five seconds later the lock object itself is expected to be deactivated.
        Engine.Run(5f);
        Assert.False(lk.gameObject.activeSelf);
    }

    [Fact]
    public void LeverWaitsForTheFuseBoxThenDrivesTheTunnelGateControlBox()
    {
        var box = Make<TunnelGateControlBox>();
        box.meshRenderer = Mesh(box.gameObject);
        box.pointLight = box.gameObject.AddComponent<Light>();
        // The box's button starts hidden and should show only while the fuse box is ready and the
        // lever is on.
        box.triggerButton = Off(Child(box.gameObject, "Button"));
        var fuse = Make<FuseBox>();
        var lever = Lever(box, "LeverSwitched", fuse);
        Engine.Step();

        // Entering sets the lever to state 1 and its hinge spring target to 90, but the box keeps
        // the button hidden until the fuse box is ready.
        var handle = Enter(lever, "TriggerA");
        Assert.True(lever.attached && lever.GetComponent<HingeJoint>().spring.targetPosition == 90f);
        // AttachedA and AttachedB each report one fuse, and one alone leaves the button hidden.
        Rpc(fuse, "AttachedA", true);
        Engine.Step();
        Assert.False(box.triggerButton.activeSelf);
        Rpc(fuse, "AttachedB", true);
        Engine.Step();
        Assert.True(fuse.ready && box.triggerButton.activeSelf && box.pointLight.color == Color.green);
        Assert.Equal(Color.green, Emissive(box.meshRenderer));
        // Removing a fuse turns the box red and hides the button; restoring it shows the button
        // again without touching the lever.
        Rpc(fuse, "AttachedA", false);
        Engine.Step();
        Assert.True(!box.triggerButton.activeSelf && box.pointLight.color == Color.red);
        Rpc(fuse, "AttachedA", true);
        Engine.Step();
        Assert.True(box.triggerButton.activeSelf);

        Exit(lever, handle); // within 0.2 s of the switch: ignored
        Assert.Equal(1, lever.state);
        // After 0.3 s the exit counts: the lever returns to state 0 and detaches, and the box
        // hides its button.
        Engine.Run(0.3f);
        Exit(lever, handle);
        Assert.True(lever.state == 0 && !lever.attached && !box.triggerButton.activeSelf);
    }

    [Fact]
    public void CounterFreesItsObjectWhenTheLeverStatesAddUp()
    {
        // The counter's body starts kinematic and is freed when the states of its levers add up to
        // amount, which is 3 here.
        var counter = Make<LeverSwitherCounter>(typeof(Rigidbody));
        var body = Held(counter);
        counter.amount = 3;
        var a = Lever(counter, "Check");
        var b = Lever(counter, "Check");
        b.once = true;
        counter.leverSwither = new[] { a, b };
        Engine.Step();

        var ha = Enter(a, "TriggerA");
        var hb = Enter(b, "TriggerA");
        Engine.Run(0.3f);
        Exit(b, hb); // a once lever stays put
        Exit(a, ha);
        // The sum is 1 here (a back at 0, b held at 1), so nothing is freed.
        Assert.True(b.state == 1 && a.state == 0 && body.isKinematic);
        Engine.Run(0.3f);
        // TriggerB puts a in state 2, and 2 + 1 = 3 matches amount, so the body goes non-kinematic
        // and becomes pickable.
        Enter(a, "TriggerB");
        Assert.True(!body.isKinematic && counter.GetComponent<PickableObject>() != null);
    }

    [Fact]
    public void SwitchesButtonsAndTriggersDriveAnimations()
    {
        Room();
        var sw = Make<AnimationSwitch>(typeof(Animator));
        // With flip set, repeated Activation events toggle the Animator's State bool, as the two
        // finger presses below show.
        sw.flip = true;
        var animator = sw.GetComponent<Animator>();
        var ts = Make<TriggerSwitcher>();
        (ts.photonViewTarget, ts.eventTarget) = (View(sw), "Activation");
        // The lever sends its state as an int through ActivationInt, and state 2 is expected to
        // set stateInt to 2 and State to true.
        var plain = Make<AnimationSwitch>(typeof(Animator));
        var lever = Lever(plain, "ActivationInt");
        var obj = Make<ObjectActivation>();
        Anim(obj, 0.3f);
        var anim = obj.GetComponent<Animation>();
        (obj.checkTrigger, obj.canStop, obj.attachTargetTag) = (true, true, "Cart");
        var button = Button(obj, "Activation");
        Engine.Step();

        var finger = Enter(ts, "Finger");
        Assert.True(ts.state && animator.GetBool("State"));
        Enter(ts, finger); // debounced
        Engine.Run(0.3f);
        Enter(ts, finger);
        Assert.False(ts.state || animator.GetBool("State"));

        Enter(lever, "TriggerB");
        Assert.True(plain.stateInt == 2 && plain.GetComponent<Animator>().GetBool("State"));

        // The 0.3 s clip plays while the cart is inside and stops when it leaves.
        var cart = Enter(obj, "Cart");
        Assert.True(anim.isPlaying);
        Exit(obj, cart);
        Assert.False(anim.isPlaying);
        Enter(button, "TriggerA");
        Assert.True(anim.isPlaying);
        // The 0.3 s clip has ended by 0.4 s, and the press here is ignored, so nothing plays. The
        // press 0.2 s later, 0.6 s after the first, starts it again.
        Engine.Run(0.4f);
        Enter(button, "TriggerA"); // the button re-arms only after 0.5 s
        Assert.False(anim.isPlaying);
        Engine.Run(0.2f);
        Enter(button, "TriggerA");
        Assert.True(anim.isPlaying);
    }

    /// <summary>
    /// Parts of the most recent CodeLock rig, kept so the tests can reach them after it is built.
    /// </summary>
    Clock clock;
    BombBox bomb;
    Animation doorAnim;
    /// <summary>
    /// Key i sends digit i, and Dial indexes this array by character.
    /// </summary>
    ActivationButton[] keys = new ActivationButton[10];

    // A code lock with its clock, bomb box, door and ten ActivationButtons sending ButtonPressed(digit).
    DigitalLock CodeLock()
    {
        // The clock holds the code that the lock checks; the tests set it through SetClock or by a
        // Player entering the clock.
        clock = Make<Clock>(typeof(BoxCollider));
        clock.text = Add<Text>(clock.gameObject, "Text");
        clock.arrowHour = Child(clock.gameObject, "Hour");
        clock.arrowMin = Child(clock.gameObject, "Min");
        // Both hands share one curve that reaches 360 degrees at 12.
        clock.rotArrowHour = clock.rotArrowMin = Curve(12, 360);
        clock.cutscene = Timeline(clock.gameObject, "Cutscene");
        bomb = Make<BombBox>();
        // BombBoxOpen is the clip the tests watch: it plays forwards when the box opens and at
        // speed -1 once the right code is entered.
        bomb.GetComponent<Animation>().AddClip(new AnimationClip { length = 1 }, "BombBoxOpen");
        bomb.textDisplay = Add<TextMeshPro>(bomb.gameObject, "Display");
        bomb.clips = new[] { Clip("Tick"), Clip("Boom"), Clip("Open") };
        bomb.bomb = Child(bomb.gameObject, "Bomb");
        var door = Make<ObjectActivation>();
        // The door's 10-second clip is long enough to still be playing when the test checks it
        // after the code is accepted.
        Anim(door, 10);
        doorAnim = door.GetComponent<Animation>();
        var lk = Make<DigitalLock>();
        lk.textDisplay = Add<TextMeshPro>(lk.gameObject, "Display");
        lk.clock = clock;
        lk.meshRendererDisplay = Mesh(lk.gameObject);
        // Twelve tone clips; the int array only supplies the count.
        lk.clips = Array.ConvertAll(new int[12], i => Clip("Tone"));
        lk.buttonTrigger = Child(lk.gameObject, "Buttons");
        lk.animFlasher = Add<Animation>(lk.gameObject, "Flasher");
        // The flasher loops, so it keeps playing until the lock stops it.
        Anim(lk.animFlasher, 1).wrapMode = WrapMode.Loop;
        lk.sirena = Off(Child(lk.gameObject, "Sirena"));
        lk.lightSirena = Child(lk.gameObject, "LightSirena");
        (lk.photonViewBomb, lk.photonViewTarget) = (View(bomb), View(door));
        lk.pointLight = lk.gameObject.AddComponent<Light>();
        // The keys are parented under buttonTrigger, and a correct code is expected to destroy
        // that object, which the test checks with buttonTrigger == null.
        for (int i = 0; i < 10; i++)
        {
            keys[i] = Button(lk, "ButtonPressed", i);
            keys[i].transform.SetParent(lk.buttonTrigger.transform);
        }
        // One step lets the new components initialise before the test drives them.
        Engine.Step();
        return lk;
    }

    /// <summary>
    /// Presses the key for each digit in turn, so "905" presses 9, 0 and then 5. The 0.6 s gap is
    /// longer than the 0.5 s a button takes to re-arm, so each press registers.
    /// </summary>
    void Dial(string code)
    {
        foreach (char c in code)
        {
            // c - '0' turns a digit character into its key index, so only the characters 0 to 9
            // are valid.
            Enter(keys[c - '0'], "TriggerA");
            Engine.Run(0.6f);
        }
    }

    [Fact]
    public void ClockCodeBeforeTenIsFourDigitsAndOpensTheDoorAndDisarmsTheBomb()
    {
        var lk = CodeLock();
        // SetClock(9, 5) gives the code 0905 with a zero-padded hour, sets the shown text and
        // starts the cutscene.
        Rpc(clock, "SetClock", 9f, 5f);
        Assert.Equal("0905", clock.code);
        Assert.Equal("As of now, it stands at 09:05", clock.text.text);
        Assert.Equal(PlayState.Playing, clock.cutscene.state);

        // The first digit raises the alarm: the siren turns on and the bomb box starts opening.
        Dial("0");
        Assert.True(lk.sirena.activeSelf && bomb.GetComponent<Animation>().IsPlaying("BombBoxOpen"));
        // Completing 0905 shows Ok, turns the light green, removes the buttons, stops the alarm
        // and reverses BombBoxOpen. The door clip starts only in the following two seconds.
        Dial("905");
        Engine.Run(0.5f);
        Assert.Equal("Ok", lk.textDisplay.text);
        Assert.True(lk.pointLight.color == Color.green && lk.buttonTrigger == null);
        Assert.False(lk.sirena.activeSelf || lk.lightSirena.activeSelf || lk.animFlasher.isPlaying || doorAnim.isPlaying);
        Assert.Equal(-1f, bomb.GetComponent<Animation>()["BombBoxOpen"].speed);
        Engine.Run(2f);
        Assert.True(doorAnim.isPlaying);
        // Long after the door opened, the bomb object is still active because it never went off.
        Engine.Run(15f);
        Assert.True(bomb.bomb.activeSelf);

        var open = bomb.GetComponent<Animation>()["BombBoxOpen"];
        // Activate reopens the box forwards. Deactivate followed at once by Activate must leave a
        // single running countdown.
        Rpc(bomb, "Activate");
        Engine.Run(0.3f);
        Assert.Equal(0.3f, open.time, 1); // opens again, forwards
        Rpc(bomb, "Deactivate");
        Rpc(bomb, "Activate");
        Engine.Run(2.5f);
        Assert.Equal("8", bomb.textDisplay.text); // one countdown, from 9
    }

    [Fact]
    public void WrongCodeShowsErrorAndTheBombExplodes()
    {
        Room();
        var lk = CodeLock();
        // A Player entering the clock sets a four-digit code.
        Enter(clock, "Player");
        Assert.Matches("^[0-9]{4}$", clock.code);
        // Dials whichever of 1234 and 4321 differs from the code, so the entry is wrong whatever
        // code was set.
        Dial(clock.code == "1234" ? "4321" : "1234");
        Engine.Run(0.5f);
        Assert.Equal("Error", lk.textDisplay.text);
        // Error turns the display red and leaves the siren on.
        Assert.True(Emissive(lk.meshRendererDisplay) == Color.red && lk.sirena.activeSelf);
        Engine.Run(9f); // first tick 2 s after the first digit, then one a second
        Assert.Equal("0", bomb.textDisplay.text);
        Assert.True(bomb.bomb.activeSelf);
        // In the 2.6 s after zero the bomb goes off: the bomb object is hidden, the door never
        // opens and an object tagged Explosion exists.
        Engine.Run(2.6f);
        Assert.False(bomb.bomb.activeSelf || doorAnim.isPlaying);
        Assert.NotNull(GameObject.FindWithTag("Explosion"));
    }

    [Fact]
    public void WrenchTimeOnBothBoltsDropsThemAndTheSewerFalls()
    {
        var quest = Make<QuestSewerage>();
        quest.triggerWall = Child(null, "Wall");
        quest.triggerShrader = Child(null, "Shrader");
        quest.working = Timeline(quest.gameObject, "Working");
        // The working timeline is already playing, and the finished quest is expected to pause it.
        quest.working.Play();
        quest.destruction = Timeline(quest.gameObject, "Destruction");
        quest.wrench = Timeline(quest.gameObject, "Wrench");
        var nuts = new WorkingOnTrigger[2];
        var bolts = new Bolt[2];
        for (int i = 0; i < 2; i++)
        {
            nuts[i] = Make<WorkingOnTrigger>();
            (nuts[i].timer, nuts[i].attachTargetTag) = (2, "Wrench");
            bolts[i] = Child(nuts[i].gameObject, "Bolt", typeof(PhotonView), typeof(Rigidbody), typeof(Bolt)).GetComponent<Bolt>();
            Held(bolts[i]);
            (bolts[i].workingOnTrigger, bolts[i].animationCurve, bolts[i].photonViewTarget) = (nuts[i], Curve(2, 0.1f), View(quest));
            // The nut reports to its bolt, and the bolt reports to the quest.
            nuts[i].photonViewTarget = View(bolts[i]);
        }
        Engine.Step();

        var wrench = Enter(nuts[0], "Wrench");
        Engine.Run(1f);
        Exit(nuts[0], wrench);
        Engine.Run(1f); // paused while out
        Assert.Equal(1f, nuts[0].timer, 1);
        Assert.Equal(0.05f, bolts[0].transform.localPosition.y, 2);
        // Re-entering resumes with 1 s left; 1.1 s later the bolt is unparented, disabled and
        // dropped.
        Enter(nuts[0], wrench);
        Engine.Run(1.1f);
        Assert.True(bolts[0].transform.parent == null && !bolts[0].enabled && !bolts[0].GetComponent<Rigidbody>().isKinematic);
        // One dropped bolt leaves the wall trigger active, because the quest needs both.
        Assert.True(quest.triggerWall.activeSelf);
        Enter(nuts[1], wrench);
        // The second bolt completes the pair: both triggers hide, the destruction timeline plays
        // and the working timeline pauses.
        Engine.Run(2.1f);
        Assert.False(quest.triggerWall.activeSelf || quest.triggerShrader.activeSelf);
        Assert.True(quest.destruction.state == PlayState.Playing && quest.working.state == PlayState.Paused);
    }

    Battery battery;
    Voltmeter volt;
    Clemm[] clamps = new Clemm[2];
    /// <summary>
    /// poles[i] and clamps[i] share a tag: index 0 is ClemmPlus and index 1 is ClemmMinus.
    /// </summary>
    Collider[] poles = new Collider[2];

    // A battery with both terminals, a draining voltmeter, its two clamps and a boat.
    Boat Dock(float charge)
    {
        // charge is the starting level: the boat test uses 15 and the flat-battery test uses 1.
        battery = Make<Battery>();
        battery.chargeLevel = charge;
        volt = Make<Voltmeter>();
        volt.meshRenderer = Mesh(volt.gameObject);
        volt.pointLight = volt.gameObject.AddComponent<Light>();
        volt.needle = Child(volt.gameObject, "Needle").transform;
        (volt.needleCurve, volt.chargingSpeed) = (Curve(100, 180), -1);
        string[] tags = { "ClemmPlus", "ClemmMinus" };
        for (int i = 0; i < 2; i++)
        {
            poles[i] = Tagged(tags[i]);
            // The terminals are children of the battery, and a clamp touching one is expected to
            // hand that battery to the voltmeter.
            poles[i].transform.SetParent(battery.transform);
            clamps[i] = Add<Clemm>(null, tags[i]);
            (clamps[i].clemmTag, clamps[i].voltmeter) = (tags[i], volt);
        }
        var boat = Make<Boat>();
        boat.voltmeter = volt;
        // The key and the lights start hidden. AttachIgnitionKey shows the key, and a successful
        // start shows the lights.
        boat.ignitionKey = Off(Child(boat.gameObject, "Key"));
        boat.SoundWorking = Child(boat.gameObject, "Working");
        boat.cutscene = Timeline(boat.gameObject, "Leave");
        boat.trainLighting = Off(Child(boat.gameObject, "Lights"));
        boat.meshRendererLight = Mesh(boat.gameObject);
        Engine.Step();
        return boat;
    }

    [Fact]
    public void ClampedBatteryStartsTheBoatWithTheKeyAndTheGasLeverSendsItOff()
    {
        // Level supplies the level manager whose playerInstance is expected to be cleared when the
        // boat leaves.
        var level = Level();
        var boat = Dock(15);
        boat.levelManager = level;
        var lamp = volt.GetComponent<Animator>();
        var key = Lever(boat, "IgnitionKey");
        var gas = Lever(boat, "GasLever");
        Engine.Step();

        // One clamp sets only the plus side. connected needs both, but the voltmeter already holds
        // the battery and its lamp reads 0.
        Enter(clamps[0], poles[0]);
        Engine.Step();
        Assert.True(battery.stateClemmPlus && !battery.connected && volt.battery == battery);
        Assert.Equal(0, lamp.GetInteger("State"));
        Enter(clamps[1], poles[1]);
        Engine.Step();
        Assert.True(battery.connected && lamp.GetInteger("State") == 1);
        Rpc(boat, "AttachIgnitionKey", true);
        Assert.True(boat.ignitionKey.activeSelf);

        // After the key turns, the lamp state is 2 at 2 s while the lights are still off. By 4.2 s
        // the engine runs with white light, and the charge has fallen from 15 into the range 6 to
        // 8.
        Enter(key, "TriggerA");
        Engine.Run(2f);
        Assert.True(lamp.GetInteger("State") == 2 && !boat.trainLighting.activeSelf);
        Engine.Run(2.2f);
        Assert.True(boat.trainLighting.activeSelf && boat.SoundWorking.activeSelf && Emissive(boat.meshRendererLight) == Color.white);
        Assert.InRange(battery.chargeLevel, 6, 8);

        // About two seconds after the gas lever, the boat is hidden, the leave cutscene plays and
        // the level's player instance is gone.
        Enter(gas, "TriggerA");
        Engine.Run(2.1f);
        Assert.True(!boat.gameObject.activeSelf && boat.cutscene.state == PlayState.Playing && level.playerInstance == null);
        // Unclamping either side disconnects the battery and clears the voltmeter's reference to
        // it.
        Exit(clamps[1], poles[1]);
        Assert.True(!battery.connected && volt.battery == null);
    }

    [Fact]
    public void AFlatBatteryDrainsToZeroAndTheBoatDoesNotStart()
    {
        var boat = Dock(1);
        Enter(clamps[0], poles[0]);
        Enter(clamps[1], poles[1]);
        // IgnitionKey is sent directly with state 1 instead of through a lever.
        Rpc(boat, "IgnitionKey", 1);
        Engine.Run(6f);
        // A charge of 1 runs out within 6 s and stops at exactly 0. The lights stay off and the
        // voltmeter stops using the battery.
        Assert.Equal(0f, battery.chargeLevel);
        Assert.False(boat.trainLighting.activeSelf || volt.useBattery);
    }

    [Fact]
    public void KickstartedTractorMovesInGearAndCrashesThroughTheGarageGate()
    {
        var t = Make<TractorController>(typeof(Rigidbody), typeof(HDAdditionalLightData));
        var g = t.gameObject;
        var body = Held(t);
        // Fields are filled by name through Set, one child per field. The next loops supply wheel
        // colliders and then objects that start inactive.
        foreach (string f in new[] { "FL_MeshRoot", "FR_MeshRoot", "FL_Mesh", "FR_Mesh", "BL_Mesh", "BR_Mesh", "steeringWheel", "centerMass", "centerMassUncentered" })
            Set(t, f, Child(g, f).transform);
        foreach (string f in new[] { "FL_Wheel", "FR_Wheel", "BL_Wheel", "BR_Wheel" })
            Set(t, f, Add<WheelCollider>(g, f));
        foreach (string f in new[] { "BR_WheelMesh", "steeringWheelMesh", "triggerDamageF", "triggerDamageB", "soundStarted", "soundMove", "soundStop", "pickableKickStarterCollider" })
            Set(t, f, Off(Child(g, f)));
        t.triggers = Child(g, "Triggers");
        t.pickableKickStarter = Child(g, "Kick");
        t.triggerDamageF.AddComponent<BoxCollider>();
        // The front damage trigger is tagged Tractor, and the garage gate reacts to it entering.
        t.triggerDamageF.tag = "Tractor";
        t.steeringWheelJoint = t.steeringWheel.gameObject.AddComponent<HingeJoint>();
        t.steeringWheelJoint.useMotor = true;
        t.angleSteeringWheel = Curve(180, 30);
        t.hDAdditionalLightData = g.GetComponent<HDAdditionalLightData>();
        var kick = Child(g, "Kickstarter", typeof(PhotonView), typeof(Rigidbody), typeof(HingeJoint), typeof(AudioSource), typeof(SoundVelocity));
        (t.kickstarterRigidbody, t.kickstarterJoint, t.kickstarterSoundVelocity) = (kick.GetComponent<Rigidbody>(), kick.GetComponent<HingeJoint>(), kick.GetComponent<SoundVelocity>());
        (t.kickstarterPhotonView, t.kickstarterMinTorque, t.timeStartTractor) = (View(kick.transform), 5, 1);
        t.leverSwitcher = Lever(t, "LeverSwitched");
        var gate = Make<GarageGate>(typeof(BoxCollider));
        gate.tag = "GarageGate";
        gate.bones = new[] { Held(Leaf("Plank").transform) };
        Engine.Step();

        // Attaching the wheel and the steering wheel shows their meshes and turns off the steering
        // joint's motor.
        Rpc(t, "AttachWheel", true);
        Rpc(t, "AttachSteeringWheel", true);
        Assert.True(t.BR_WheelMesh.activeSelf && t.steeringWheelMesh.activeSelf && !t.steeringWheelJoint.useMotor);
        t.kickstarterRigidbody.angularVelocity = new Vector3(0, 0, 10);
        Engine.Run(0.5f);
        Assert.False(t.soundStarted.activeSelf);
        Engine.Run(0.7f);
        Assert.True(t.soundStarted.activeSelf);

        // Lever on: the drive sound and front damage trigger turn on, the triggers go off and the
        // body is released with the rear wheels at -100 torque. The kickstarter is detached and
        // swapped for its pickable collider.
        Enter(t.leverSwitcher, "TriggerA");
        Engine.Step();
        Assert.True(t.soundMove.activeSelf && t.triggerDamageF.activeSelf && !t.triggers.activeSelf && !body.isKinematic);
        Assert.True(t.BL_Wheel.motorTorque == -100f && t.BR_Wheel.motorTorque == -100f);
        Assert.True(t.kickstarterJoint == null && t.kickstarterRigidbody.transform.parent == null);
        Assert.True(t.pickableKickStarterCollider.activeSelf && !t.pickableKickStarter.activeSelf);

        // The gate, seeing the tractor's damage trigger, releases its planks. The tractor, seeing
        // the gate, crashes and switches to the stop sound.
        Enter(gate, t.triggerDamageF.GetComponent<Collider>());
        Enter(t, gate.GetComponent<Collider>());
        Assert.False(gate.bones[0].isKinematic);
        Assert.True(t.tractorCrashed && t.soundStop.activeSelf && !t.soundMove.activeSelf);
        // 1.6 s after the crash the tractor is kinematic again with no torque, and a single shadow
        // map render has been requested.
        Engine.Run(1.6f);
        Assert.True(body.isKinematic && !t.triggerDamageF.activeSelf && t.BL_Wheel.motorTorque == 0f);
        Assert.Equal(1, t.hDAdditionalLightData.shadowMapRenderRequests);
    }

    /// <summary>
    /// Sends OnCollisionEnter with a Collision built from the collider and a vertical relative
    /// velocity of speed, so a test can vary impact strength.
    /// </summary>
    void Hit(Charge c, Collider by, float speed) => c.SendMessage("OnCollisionEnter", new Collision(by, new Vector3(0, speed, 0)));

    [Fact]
    public void FireTubeRepeatsTimelinePlaysOnceAndChargeStaysLitAfterTheLastHit()
    {
        var tube = Make<FireTube>();
        (tube.timeStart, tube.timeRestart) = (1, 3);
        Anim(tube, 1);
        var anim = tube.GetComponent<Animation>();
        var tl = Make<PlayTimeline>();
        tl.director = Timeline(tl.gameObject, "Director");
        var charge = Make<Charge>();
        charge.workingObject = Child(charge.gameObject, "Working");
        charge.light = charge.gameObject.AddComponent<Light>();
        var col = Tagged("Player");
        col.gameObject.AddComponent<PhotonView>();
        // Before any hit, the charge's light and working object are off.
        Engine.Run(0.4f);
        Assert.False(charge.light.enabled || charge.workingObject.activeSelf);

        Enter(tube, col);
        Engine.Run(0.9f);
        Assert.False(anim.isPlaying);
        Engine.Run(0.2f);
        Assert.True(anim.isPlaying);
        Engine.Run(1.5f);
        Assert.False(anim.isPlaying);
        Engine.Run(1.5f);
        Assert.True(anim.isPlaying);

        // The director plays on the first entry only; after it is stopped, a second entry leaves
        // it paused.
        Enter(tl, col);
        Assert.True(tl.activated && tl.director.state == PlayState.Playing);
        tl.director.Stop();
        Enter(tl, col); // once
        Assert.Equal(PlayState.Paused, tl.director.state);

        var hand = Tagged("Hand", 9);
        // A hand hit at 0.5 does not charge it, and neither does a stick hit at 5 on layer 0.
        Hit(charge, hand, 0.5f);
        Hit(charge, Tagged("Stick"), 5);
        Engine.Step();
        Assert.False(charge.charged);
        // Two hand hits at 2, 0.2 s apart, light the charge; 0.2 s after that the light and
        // working object are off again.
        Hit(charge, hand, 2);
        Engine.Run(0.2f);
        Hit(charge, hand, 2);
        Engine.Run(0.2f);
        Assert.True(charge.light.enabled && charge.workingObject.activeSelf);
        Engine.Run(0.2f);
        Assert.False(charge.light.enabled || charge.workingObject.activeSelf);
    }
}
