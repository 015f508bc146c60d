/*
 * Drives the local player's hands through the game's own scripts in a running level, with no
 * physics overlaps: touches and hits are delivered by SendMessage as trigger and collision calls,
 * and the mouse button, wheel and axes are set through Input. Item and Target build networked
 * objects with a tag, a PhotonView and a BoxCollider. Touch, Press and Holding put an item in the
 * left hand, Hit strikes with it and waits, and Other and OtherPlayer hand a view to a second
 * actor so the local client no longer owns it. Tests assert on layers, joints, health, ownership
 * and Debug.errors.
 */
using System.Linq;
using HandPhysicsExtenstions;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using UnityEngine;
using Xunit;
using static Scenes;

public class HandTests : GameTest
{
    // A networked item whose ownership can change hands, as the level's stones and sticks are.
    static GameObject Item(string tag, bool body = true, bool pickable = true)
    {
        // Destroy is added so the game can remove the item itself, as it does when a fuse or
        // canister is used up.
        var go = Child(null, tag, typeof(PhotonView), typeof(BoxCollider), typeof(Destroy));
        go.tag = tag;
        // Takeover lets a grab take the view from another actor at once; the locked test sets
        // Fixed to show the hand then refuses the item.
        go.GetComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
        if (body) go.AddComponent<Rigidbody>();
        if (pickable) go.AddComponent<PickableObject>();
        return go;
    }

    static GameObject Target(string tag, params System.Type[] types)
    {
        // The caller's components come first and PhotonView and BoxCollider are appended, so a
        // Target always has a collider that Hit can pass in a Collision.
        var go = Child(null, tag, types.Concat(new[] { typeof(PhotonView), typeof(BoxCollider) }).ToArray());
        go.tag = tag;
        return go;
    }

    static void Touch(PlayerController p, GameObject item, int finger = 0, string message = "OnTriggerEnter")
    {
        // No physics runs between the finger trigger and the item, so the trigger's handler is
        // called directly with the item's collider; pass "OnTriggerExit" to end the touch.
        p.fingerTriggers[finger].SendMessage(message, item.GetComponent<Collider>());
    }

    /// <summary>
    /// The 0.06 s run gives the hand scripts a few frames to read the button before the next
    /// assertion.
    /// </summary>
    static void Press(bool down) { Input.SetKey(KeyCode.Mouse0, down); Engine.Run(0.06f); }

    // The local player holding the item in the active (left) hand.
    static GameObject Holding(PlayerController p, string tag)
    {
        var item = Item(tag);
        // The touch must come before the press: pressing with nothing touched leaves the hand
        // empty, as the second test shows.
        Touch(p, item);
        Press(true);
        return item;
    }

    static void Drop(PlayerController p, GameObject item)
    {
        // Releasing alone would leave the finger still touching the item, so a later Holding could
        // pick up the old item too.
        Press(false);
        Touch(p, item, 0, "OnTriggerExit");
    }

    static void Hit(GameObject item, Component target, float speed = 3f)
    {
        // The relative velocity is straight down at the given speed; the default 3 counts as a
        // hit, while 1 is too slow and leaves a zombie at 100.
        item.SendMessage("OnCollisionEnter", new Collision(target.GetComponent<Collider>(), Vector3.down * speed));
        // The 0.32 s run lets the damage RPCs arrive and gives the next Hit the pause that a hit
        // needs after the one before.
        Engine.Run(0.32f);
    }

    static PhotonView Other(PhotonView view)
    {
        // Actor 2 joins the room only once, so calling Other again just moves ownership back to
        // it.
        if (PhotonNetwork.CurrentRoom.GetPlayer(2) == null) PhotonNetwork.Server.PlayerEnters(new Player("Other", 2));
        // After this the view's IsMine is false on the local client, which is the state the
        // ownership tests start from.
        view.TransferOwnership(2);
        return view;
    }

    // Another client's player standing beside the local one.
    static PlayerController OtherPlayer()
    {
        var other = PhotonNetwork.Instantiate("Player", new Vector3(0f, 0f, 3f), Quaternion.identity).GetComponent<PlayerController>();
        // One step lets the transfer and the new player's setup run before a test hits it.
        Other(other.photonView);
        Engine.Step();
        return other;
    }

    [Fact]
    public void BendingHandGrabsATouchedPickableAndReleaseRestoresItsLayers()
    {
        var p = Player();
        var stone = Item("Stone");
        var part = Child(stone, "Part");
        // Layer 5 is set so the test can show the held part moves to 12 and gets its own layer
        // back on release.
        part.layer = 5;
        Touch(p, stone);
        Press(true);
        Assert.True(p.leftHandController.attached);
        Assert.Same(p.leftHandController, stone.GetComponent<AttachedObject>().Controller);
        Assert.Equal(12, part.layer);
        Vector3 hand = p.handL.transform.position, held = stone.transform.position;
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Run(0.2f);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Assert.True(p.handL.transform.position.y - hand.y > 0.1f);
        // The hand and the stone move by the same offset, within 0.001, so the stone follows the
        // hand on a joint.
        Assert.True(Vector3.Distance(p.handL.transform.position - hand, stone.transform.position - held) < 0.001f);
        Press(false);
        Assert.False(p.leftHandController.attached);
        Assert.Null(stone.GetComponent<AttachedObject>());
        Assert.Equal(5, part.layer);
        // The root stone goes back to layer 0, the default layer of a new GameObject.
        Assert.Equal(0, stone.layer);
        // An item whose ownership can't change hands is let go at once.
        var locked = Item("Locked");
        locked.GetComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Fixed;
        // The stone's touch is ended first so that only the locked item is under the finger when
        // the hand closes.
        Touch(p, stone, 0, "OnTriggerExit");
        Touch(p, locked);
        Press(true);
        float y = locked.transform.position.y;
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Run(0.2f);
        // Scrolling raises the hand by more than 0.1 above, yet the locked item does not rise, so
        // it was never joined to the hand.
        Assert.True(locked.transform.position.y <= y);
        Assert.Null(locked.GetComponent<FixedJoint>() ?? (Component)locked.GetComponent<AttachedObject>());
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void FingersIgnoreNonPickablesAndAFistGivesABodilessPickableABody()
    {
        var p = Player();
        // The touch lists are read from the first part of the first finger.
        var finger = p.leftHandController.Parts.Fingers[0].Parts[0];
        var plain = Item("Plain", pickable: false);
        var off = Item("Off");
        off.GetComponent<PickableObject>().Pickable = false;
        var ignored = Item("Ignored");
        ignored.layer = 2;
        var bodiless = Item("Bodiless", body: false);
        var offPart = Child(off, "Part", typeof(BoxCollider));
        // The part of a switched-off pickable is touched too, to show a child collider inherits
        // its root's refusal.
        foreach (var go in new[] { plain, off, offPart, ignored, bodiless }) Touch(p, go);
        Assert.Empty(finger.TouchingObjects);
        Assert.Null(bodiless.GetComponent<Rigidbody>());

        var stone = Item("Stone");
        var part = Child(stone, "Part", typeof(BoxCollider));
        Touch(p, stone);
        // The stone and its own child collider count as one object: ending the child's touch keeps
        // the finger touching until the stone's touch ends.
        Touch(p, part);
        Touch(p, part, 0, "OnTriggerExit");
        Assert.True(finger.IsTouchingAnyObject);
        Touch(p, stone, 0, "OnTriggerExit");
        Assert.False(finger.IsTouchingAnyObject);
        // With no touch left, closing the hand attaches nothing.
        Press(true);
        Assert.False(p.leftHandController.attached);

        // The button is still down from the last Press, so the bodiless item is touched by a
        // closed hand.
        Touch(p, bodiless);
        Assert.True(bodiless.GetComponent<PickableObject>().hasRigidbody);
        Engine.Step();
        Assert.NotNull(bodiless.GetComponent<AttachedObject>().Rigidbody);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AHeldItemBreaksFreeMoreEasilyWhileThePlayerWalks()
    {
        var p = Player();
        var stone = Holding(p, "Stone");
        var held = stone.GetComponent<AttachedObject>();
        // Right after the grab the joint cannot break; moving forward drops the limit to 5000 and
        // layer 17, standing still sets 50000 and layer 12.
        Assert.Equal(Mathf.Infinity, held.Joint.breakForce);
        Input.SetAxis("Vertical", 1f);
        Engine.Run(0.1f);
        Assert.Equal(5000f, held.Joint.breakForce);
        Assert.Equal(17, stone.layer);
        Input.SetAxis("Vertical", 0f);
        Engine.Run(0.1f);
        Assert.Equal(50000f, held.Joint.breakForce);
        Assert.Equal(12, stone.layer);
    }

    // A zombie whose AI is off: the hit reaches its DamageCollision RPC only.
    static Zombie NewZombie()
    {
        var go = Target("Zombie", typeof(AudioSource), typeof(HitReaction));
        var z = go.AddComponent<Zombie>();
        // With the Zombie disabled its Update does not run, so only the hit changes its health and
        // target.
        z.enabled = false;
        z.audioSource = go.GetComponent<AudioSource>();
        z.hitReaction = go.GetComponent<HitReaction>();
        z.damageClips = new[] { Clip("Hurt") };
        var head = Child(go, "Head_M", typeof(BoxCollider), typeof(Rigidbody));
        // The head gets layer 20 and the name Head_M; a hit on it costs 50 of 100, while the same
        // hit on a bone renamed Spine costs 5.
        head.layer = 20;
        z.bones = new[] { head.GetComponent<Rigidbody>() };
        return z;
    }

    [Fact]
    public void AHeldStoneHurtsAnotherPlayerAZombieAndAnAnimal()
    {
        var p = Player();
        var stone = Holding(p, "Stone");
        var other = OtherPlayer();
        var log = other.gameObject.AddComponent<DamageLog>();
        Hit(stone, other.bones[2]);
        // The damage arrives on the other client's DamageLog as a negative number: -10 for
        // bones[2] and -20 for bones[4].
        Assert.Equal(-10f, log.damage);
        Hit(stone, other.bones[4]);
        Assert.Equal(-20f, log.damage);
        // Both hits reached the other player's HitReaction, the last one through colliders[4].
        Assert.Equal(2, other.hitReaction.hitCount);
        Assert.Same(other.colliders[4], other.hitReaction.lastCollider);

        var z = NewZombie();
        Hit(stone, z.bones[0]);
        Assert.Equal(50f, z.health);
        // The zombie turns to the hitter's transform as its target.
        Assert.Same(p.transform, z.target);

        var animal = Target("Animal", typeof(AudioSource)).AddComponent<Animal>();
        animal.damageClips = new AudioClip[0];
        animal.audioSource = animal.GetComponent<AudioSource>();
        // One step runs the new Animal's first frame before it is hit.
        Engine.Step();
        Hit(stone, animal);
        Assert.Equal(50f, animal.health);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AHeldStoneDamagesWoodABuildingPartAndBreaksALock()
    {
        var p = Player();
        var stone = Holding(p, "Stone");
        var wood = Target("Wood", typeof(Damage)).GetComponent<Damage>();
        // photonView is filled in by hand because the built objects come from no scene or prefab.
        wood.photonView = wood.GetComponent<PhotonView>();
        var part = Target("BuildResInstalled", typeof(BuildingResourceInstalled)).GetComponent<BuildingResourceInstalled>();
        part.photonView = part.GetComponent<PhotonView>();
        var lk = Target("Lock", typeof(GetDamage), typeof(AudioSource), typeof(HingeJoint));
        var ml = lk.AddComponent<MetalLock>();
        lk.GetComponent<GetDamage>().photonViewTarget = lk.GetComponent<PhotonView>();
        ml.audioSource = lk.GetComponent<AudioSource>();
        ml.joint = lk.GetComponent<HingeJoint>();
        ml.door = Child(null, "Door", typeof(Rigidbody)).GetComponent<Rigidbody>();
        // A kinematic door shows the broken lock frees it: after the hit the shackle has no parent
        // and the door is no longer kinematic.
        ml.door.isKinematic = true;
        ml.damageCol = Child(lk, "DamageCol");
        ml.shackle = Child(lk, "Shackle");
        ml.loop = Child(lk, "Loop");
        Engine.Step();
        Hit(stone, wood);
        // One stone hit takes wood to 85 and a building part to 90.
        Assert.Equal(85f, wood.health);
        Hit(stone, Target("Wood").transform); // a Wood without Damage only sounds
        Hit(stone, part);
        Assert.Equal(90f, part.health);
        Hit(stone, lk.transform);
        Assert.Null(ml.shackle.transform.parent);
        Assert.False(ml.door.isKinematic);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void StonesSparkABoneOnFatMakesATorchAndAStickStaysInTheGround()
    {
        var p = Player();
        var stone = Holding(p, "Stone");
        var other = Target("Stone");
        other.transform.position = new Vector3(1f, 0f, 1f);
        Hit(stone, other.transform);
        // The spark appears within 0.1 of the struck stone, not at the held one.
        Assert.True(Vector3.Distance(other.transform.position, Object.FindObjectOfType<Spark>().transform.position) < 0.1f);
        // Dropping releases the hand and the finger's touch so the next Holding grabs only the new
        // item.
        Drop(p, stone);

        var bone = Holding(p, "AnimalBone");
        var spawn = Child(bone, "Spawn");
        var fat = Target("Fat", typeof(Destroy));
        Engine.Step();
        Hit(bone, fat.transform);
        // Unity's == reports a destroyed object as null, so this shows the fat was destroyed.
        Assert.True(fat == null);
        Assert.Same(spawn.transform, Object.FindObjectOfType<Torch>().transform.parent);
        Drop(p, bone);

        var stick = Holding(p, "WoodStick");
        stick.AddComponent<WoodStick>();
        Engine.Step();
        // Ground is found by name in the level scene; a stick driven into it leaves the hand,
        // loses its Rigidbody and takes layer 11.
        Hit(stick, GameObject.Find("Ground").transform);
        Assert.False(p.leftHandController.attached);
        Assert.Null(stick.GetComponent<Rigidbody>());
        Assert.Equal(11, stick.layer);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void HitsNeedSpeedControlAndAPauseAndSkipOwnOrDeadBodies()
    {
        var p = Player();
        var stone = Holding(p, "Stone");
        var z = NewZombie();
        z.bones[0].name = "Spine";
        Hit(stone, z.bones[0], 1f);
        Assert.Equal(100f, z.health);
        // A second collision sent with no pause after it: of the two, only one lowers health, from
        // 100 to 95.
        stone.SendMessage("OnCollisionEnter", new Collision(z.bones[0].GetComponent<Collider>(), Vector3.down * 3f));
        Hit(stone, z.bones[0]);
        Assert.Equal(95f, z.health);
        z.dead = true;
        Hit(stone, z.bones[0]);
        Assert.Equal(95f, z.health);

        // A hit on the holder's own body leaves its HitReaction count at 0, as does a hit on a
        // dead player.
        Hit(stone, p.bones[4]);
        Assert.Equal(0, p.hitReaction.hitCount);
        var other = OtherPlayer();
        other.dead = true;
        Hit(stone, other.bones[4]);
        Assert.Equal(0, other.hitReaction.hitCount);

        Drop(p, stone);
        var stick = Holding(p, "WoodStick");
        stick.AddComponent<WoodStick>();
        // Turned 90 degrees about x the stick meets the ground wrong way and keeps its Rigidbody.
        p.handL.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Engine.Step();
        Hit(stick, GameObject.Find("Ground").transform);
        Assert.NotNull(stick.GetComponent<Rigidbody>());
        Input.SetButton("Switching Hands", true);
        Engine.Step();
        z.dead = false;
        // With Switching Hands held, the stick hit leaves the live zombie at 95.
        Hit(stick, z.bones[0]);
        Assert.Equal(95f, z.health);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AFuseSlidesIntoItsSocketPowersTheFuseBoxAndPullingItOutCutsIt()
    {
        var p = Player();
        var box = Target("FuseBox", typeof(FuseBox)).GetComponent<FuseBox>();
        var socket = Child(Child(box.gameObject, "Sockets"), "SocketA", typeof(BoxCollider));
        socket.tag = "FuseA";
        // The socket is placed a metre up and ahead of the player, within reach of the held fuse.
        socket.transform.position = p.transform.position + new Vector3(0f, 1f, 1f);
        var fuse = Holding(p, "Fuse");
        var attach = fuse.AddComponent<AttachObject>();
        attach.attachable = true;
        // The socket's tag must equal attachTargetTag; attachEvent names what the fuse box runs,
        // AttachedA setting stateA.
        attach.attachTargetTag = "FuseA";
        attach.attachEvent = "AttachedA";
        attach.gameObjects = new GameObject[0];
        Engine.Step();
        fuse.SendMessage("OnTriggerEnter", socket.GetComponent<Collider>());
        // Two seconds cover the slide into the socket: then the fuse sits on the socket within
        // 0.001, the hand is free and the fuse has no Rigidbody.
        Engine.Run(2f);
        Assert.True(box.stateA);
        Assert.True(attach.attached);
        Assert.False(p.leftHandController.attached);
        Assert.True(Vector3.Distance(socket.transform.position, fuse.transform.position) < 0.001f);
        Assert.Null(fuse.GetComponent<Rigidbody>());

        Press(false);
        // The button is released and pressed again so the hand closes anew, and the following
        // touch takes the fuse back out of the socket.
        Press(true);
        Touch(p, fuse);
        Engine.Step();
        Assert.True(p.leftHandController.attached);
        fuse.SendMessage("OnTriggerExit", socket.GetComponent<Collider>());
        Assert.False(box.stateA);
        Assert.False(attach.attached);
        // The arrival can reach a client before the item's Start has run there.
        var late = Item("Fuse").AddComponent<AttachObject>();
        // The RPC runs at once, before any Engine.Step lets the new component start.
        late.GetComponent<PhotonView>().RPC("Attached", RpcTarget.All, true);
        Assert.True(late.attached);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AnItemThatIsNotAttachableIsUsedUpAndCanSwitchAnObjectOn()
    {
        var p = Player();
        var target = Target("Generator", typeof(AttachObjectActivate)).GetComponent<AttachObjectActivate>();
        target.objectActivate = Child(target.gameObject, "Light");
        target.objectActivate.SetActive(false);
        var socket = Child(Child(target.gameObject, "Sockets"), "Socket", typeof(BoxCollider));
        socket.tag = "Canister";
        var wrong = Child(null, "Other", typeof(BoxCollider));
        // A collider tagged for another socket is ignored: the hand still holds the canister
        // afterwards.
        wrong.tag = "FuseA";
        var canister = Holding(p, "Canister");
        var attach = canister.AddComponent<AttachObject>();
        attach.attachTargetTag = "Canister";
        attach.attachEvent = "ObjectActivatation";
        attach.gameObjects = new[] { Child(canister, "Handle") };
        Engine.Step();
        canister.SendMessage("OnTriggerEnter", wrong.GetComponent<Collider>());
        Engine.Run(0.2f);
        Assert.True(p.leftHandController.attached);
        canister.SendMessage("OnTriggerEnter", socket.GetComponent<Collider>());
        Engine.Run(0.1f);
        // Within 0.1 s the listed Handle moves to layer 17; after two more seconds the light is on
        // and the canister is gone.
        Assert.Equal(17, attach.gameObjects[0].layer);
        Engine.Run(2f);
        Assert.True(target.objectActivate.activeSelf);
        Assert.True(canister == null);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void TheLocalPlayersTouchTakesOwnershipAndOnlyTheOwnerSimulates()
    {
        var p = Player();
        var ragdoll = Item("Ragdoll");
        var limb = Other(Child(ragdoll, "Limb", typeof(PhotonView)).GetComponent<PhotonView>());
        limb.OwnershipTransfer = OwnershipOption.Takeover;
        var view = Other(ragdoll.GetComponent<PhotonView>());
        ragdoll.AddComponent<RequestOwnershipObject>().photonViewTargets = new[] { limb };
        var other = OtherPlayer();
        var body = ragdoll.GetComponent<Rigidbody>();
        // While actor 2 owns it the ragdoll is kinematic and without gravity, so only the owner
        // simulates it.
        Assert.True(body.isKinematic && !body.useGravity);
        // Another player's trigger takes no ownership; a collision with the local player's
        // collider takes both the ragdoll and the listed limb view.
        ragdoll.SendMessage("OnTriggerEnter", other.trigger);
        Assert.False(view.IsMine);
        ragdoll.SendMessage("OnCollisionEnter", new Collision(p.colliders[1], default));
        Assert.True(view.IsMine && limb.IsMine);
        Engine.Step();
        Assert.True(!body.isKinematic && body.useGravity);
    }

    [Fact]
    public void GrabbingTakesAnItemAndLosingItLaterLetsGo()
    {
        var p = Player();
        var stone = Item("Stone");
        var view = Other(stone.GetComponent<PhotonView>());
        Touch(p, stone);
        Press(true);
        // Grabbing takes the item from actor 2 at once.
        Assert.True(view.IsMine);
        Other(view);
        Touch(p, stone, 0, "OnTriggerExit");
        Engine.Run(0.5f);
        Assert.True(p.leftHandController.attached);
        // The hand still holds it 0.5 s after losing ownership and has let go by 1.1 s.
        Engine.Run(0.6f);
        Assert.False(p.leftHandController.attached);
        Assert.Null(stone.GetComponent<AttachedObject>());
    }

    [Fact]
    public void TheHandCameraFollowsItsTarget()
    {
        var p = Player();
        var cam = Child(null, "HandCamera", typeof(Camera)).AddComponent<HandPhysicsCamera>();
        cam.CameraTarget = p.foreamL.transform;
        Engine.Step();
        var goal = cam.CameraTarget.position + cam.PositionOffset;
        // The camera starts at the origin, so after one step it has moved a fifth of the way,
        // exactly goal times 0.2, and after two seconds it is within 0.01.
        Assert.True(goal * 0.2f == cam.transform.position);
        Engine.Run(2f);
        Assert.True(Vector3.Distance(goal, cam.transform.position) < 0.01f);
    }
}
