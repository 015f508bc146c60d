/*
 * Exercises zombies, animals, the wolf controller, a bee spawner and the gun inside the simulated
 * engine. Builder helpers assemble each creature from bare objects, assigning by hand every
 * component and field its scripts read. Alarm, ArmV and Touch stand in for network events,
 * keyboard input and trigger contacts. Each test advances simulated time with Engine.Step or
 * Engine.Run, delivers contacts with SendMessage and Photon RPCs sent to all receivers so the
 * local handlers run, and checks fields, animator flags and health. Some tests also end by
 * requiring Debug.errors to be empty, so a script that logs an error fails them.
 */
using ExitGames.Client.Photon;
using HandPhysicsExtenstions;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;
using static Scenes;
using Type = AnimalController.TypeTarget;

public class CreatureTests : GameTest
{
    /// <summary>
    /// One clip loaded by name, shared as the damage, attack and growl sounds of every zombie and
    /// animal built below.
    /// </summary>
    static readonly AudioClip[] clips = { Clip("Sound") };

    /// <summary>
    /// Creates an object through Child with no parent and the listed components, then moves it to a
    /// world position.
    /// </summary>
    static GameObject Go(string name, Vector3 at, params System.Type[] types)
    {
        var go = Child(null, name, types);
        go.transform.position = at;
        return go;
    }

    /// <summary>
    /// A point on the ground plane at y = 0; At(0, 30) is 30 units along z from the origin.
    /// </summary>
    static Vector3 At(float x, float z) { return new Vector3(x, 0f, z); }

    /// <summary>
    /// An object carrying only a PhotonView, used as an alarm source, a spawner's bait or exit, or
    /// a den: things the scripts address by view ID.
    /// </summary>
    static GameObject View(string name, float x, float z) { return Go(name, At(x, z), typeof(PhotonView)); }

    // A bone: kinematic body with a box collider on the given layer.
    static BoxCollider Bone(GameObject parent, string name, Vector3 local, int layer)
    {
        // The kinematic body keeps physics from moving the bone, so it stays at its local offset
        // inside its 0.3-unit box. The collider is returned so callers can reach its
        // attachedRigidbody or switch it on and off.
        var bone = Child(parent, name, typeof(PhotonView));
        bone.layer = layer;
        bone.transform.localPosition = local;
        bone.AddComponent<Rigidbody>().isKinematic = true;
        var col = bone.AddComponent<BoxCollider>();
        col.size = Vector3.one * 0.3f;
        return col;
    }

    /// <summary>
    /// ZombieBreak and Zombie share the one PhotonView, Animator and NavMeshAgent; the eye point
    /// sits 1.6 up and 0.3 ahead, and maxDistance is 20. The first test relies on that: a zombie
    /// placed 7 units from the player is within it.
    /// </summary>
    static Zombie NewZombie(Vector3 at)
    {
        var go = Go("Zombie", at, typeof(PhotonView), typeof(Animator), typeof(NavMeshAgent), typeof(ThirdPersonCharacter), typeof(FullBodyBipedIK));
        var zb = go.AddComponent<ZombieBreak>();
        zb.photonView = go.GetComponent<PhotonView>();
        zb.animator = go.GetComponent<Animator>();
        zb.agent = go.GetComponent<NavMeshAgent>();
        zb.agent.stoppingDistance = 1f;
        var z = go.AddComponent<Zombie>();
        z.zombieBreak = zb;
        z.vision = Child(go, "Vision").transform;
        z.vision.localPosition = new Vector3(0f, 1.6f, 0.3f);
        z.maxDistance = 20f;
        // A mask of every layer except 9.
        z.layerMask = ~(1 << 9);
        z.audioSource = go.AddComponent<AudioSource>();
        z.damageClips = z.attackClips = z.growlClips = clips;
        z.punchTarget = Child(go, "Punch").transform;
        z.punchTargetDefault = Child(go, "PunchDefault").transform;
        z.hitReaction = go.AddComponent<HitReaction>();
        z.aimIK = go.AddComponent<AimIK>();
        z.randomTarget = Engine.Prefab("RandomTarget").transform;
        // The only entry in bones is the rigidbody of a spine bone on layer 20.
        z.bones = new[] { Bone(go, "Spine", Vector3.up, 20).attachedRigidbody };
        z.rightHand = Child(go, "HandR").AddComponent<SphereCollider>();
        // The fist starts off; in the first test AttackRHand turns it on and a hit on the player
        // turns it off again, so ZombieHand needs this collider reference.
        z.rightHand.enabled = false;
        z.rightHand.gameObject.AddComponent<ZombieHand>().col = z.rightHand;
        return z;
    }

    // A creature without a NavMesh: Animal, AnimalMove and the bite trigger (AnimalEat).
    static AnimalMove NewAnimal(Vector3 at, bool attacks)
    {
        // Built from the AnimalBear prefab, with its Animal, AnimalMove, view and parts added
        // here; no NavMeshAgent is added.
        var go = Engine.Prefab("AnimalBear");
        go.AddComponent<PhotonView>();
        go.AddComponent<Rigidbody>().isKinematic = true;
        var a = go.AddComponent<Animal>();
        var m = go.AddComponent<AnimalMove>();
        m.canAttack = attacks;
        // Animal and AnimalMove share one Animator and AudioSource, so damage and bites set the
        // same flags the tests read.
        m.animator = a.animator = go.AddComponent<Animator>();
        m.audioSource = a.audioSource = go.AddComponent<AudioSource>();
        m.attackClips = a.damageClips = clips;
        m.layerGround = LayerMask.NameToLayer("Ground");
        m.trigger = go.AddComponent<BoxCollider>();
        m.trigger.isTrigger = true;
        m.trigger.size = Vector3.one * 2f;
        m.rayRoot = Child(go, "RayRoot").transform;
        // One child serves as both the forward and the ground ray origin, half a unit up and half
        // a unit ahead of RayRoot.
        m.rayForward = m.rayGround = Child(m.rayRoot.gameObject, "Ray").transform;
        m.rayGround.localPosition = new Vector3(0f, 0.5f, 0.5f);
        m.centerRadius = Child(go, "Center");
        m.targetRadius = Child(m.centerRadius, "Point");
        m.targetRadius.transform.localPosition = At(0, 10);
        m.triggerEat = Child(go, "Eat");
        // The bite trigger reports through the animal's own PhotonView rather than one of its own.
        m.triggerEat.AddComponent<AnimalEat>().photonView = go.GetComponent<PhotonView>();
        // Callers get the AnimalMove of the object Spawn returns at the given point.
        return Spawn(go, at).GetComponent<AnimalMove>();
    }

    /// <summary>
    /// The gun aims along its own forward axis, set from the given direction, and fires the Bullet
    /// resource; a gun at (20, 1, 20) facing +z has a zombie at (20, 0, 30) 10 units ahead.
    /// </summary>
    static Gun NewGun(Vector3 at, Vector3 forward)
    {
        var gun = Go("Gun", at, typeof(PhotonView)).AddComponent<Gun>();
        gun.photonView = gun.GetComponent<PhotonView>();
        gun.aim = gun.transform;
        gun.transform.rotation = Quaternion.LookRotation(forward);
        gun.prefabBullet = Resources.Load<GameObject>("Bullet");
        return gun;
    }

    // V pressed and released (arms the gun), then held.
    static void ArmV()
    {
        // Each Step between key changes lets Input see a fresh press, a release and a second
        // press; the key is left held, and one test releases it to check firing without V.
        Input.SetKey(KeyCode.V, true);
        Engine.Step();
        Input.SetKey(KeyCode.V, false);
        Engine.Step();
        Input.SetKey(KeyCode.V, true);
    }

    /// <summary>
    /// Fakes an object entering the gun's trigger: a finger collider fires when V is armed, while
    /// another collider, such as the arm in the last test, does not.
    /// </summary>
    static void Touch(Gun gun, Collider c) { gun.SendMessage("OnTriggerEnter", c); }

    static void Alarm(GameObject at)
    {
        // Raises event 3 to every client, the local one included, carrying the view ID of the
        // given object, then steps once so the listeners react.
        PhotonNetwork.RaiseEvent(3, new object[] { at.GetComponent<PhotonView>().ViewID }, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
        Engine.Step();
    }

    /// <summary>
    /// Straight-line distance between two objects, used to check that a chaser got closer.
    /// </summary>
    static float Dist(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }

    [Fact]
    public void ZombieWandersSeesChasesAndHitsThePlayerThenDies()
    {
        var pc = Player();
        var z = NewZombie(At(0, 30));
        var animator = z.GetComponent<Animator>();
        // Left alone for 1.5 s, the zombie must pick its randomTarget and leave its start at z =
        // 30.
        Engine.Run(1.5f);
        Assert.Same(z.randomTarget, z.target);
        Assert.NotEqual(30f, z.transform.position.z);

        // Seven units ahead of the player and turned to face him, well inside maxDistance 20, so
        // one Step must be enough to see him and chase his head.
        z.transform.position = pc.transform.position + pc.transform.forward * 7f;
        z.transform.rotation = Quaternion.LookRotation(-pc.transform.forward);
        Engine.Step();
        Assert.True(z.toPlayer);
        Assert.Same(pc.head.transform, z.target);
        Engine.Run(2.5f);
        Assert.True(animator.GetBool("Attack"));

        float health = pc.health;
        // Calling AttackRHand directly enables the fist; the hit that follows costs the player 10
        // health and disables it, so one swing hurts once.
        z.AttackRHand(0);
        Assert.True(z.rightHand.enabled);
        z.rightHand.SendMessage("OnCollisionEnter", new Collision(pc.colliders[1], Vector3.forward * 3f));
        Assert.Equal(health - 10f, pc.health);
        Assert.False(z.rightHand.enabled);

        // Sent to all receivers so the local handler runs; with these arguments one Step must kill
        // the zombie, switch off its NavMeshAgent and set Dead.
        z.photonView.RPC("DamageCollision", RpcTarget.All, Vector3.back, z.transform.position, 0, 1f, -100f, 0);
        Engine.Step();
        Assert.True(z.dead);
        Assert.False(z.GetComponent<NavMeshAgent>().enabled);
        Assert.True(animator.GetBool("Dead"));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void ZombieHearsNearAlarmsBreaksPartsAndLosesOrEatsPrey()
    {
        var pc = Player();
        // Zombie at z = 40: the Near view at z = 50 is 10 units away and the Far one at z = 65 is
        // 25 away, so only the near alarm may set the target.
        var z = NewZombie(At(0, 40));
        var agent = z.GetComponent<NavMeshAgent>();
        var near = View("Near", 0, 50);
        Alarm(View("Far", 0, 65));
        Assert.Null(z.target);
        Alarm(near);
        Assert.Same(near.transform, z.target);

        // A part tagged BuildResInstalled touching the zombie must stop its agent and play Break;
        // destroying the part must release it within 0.1 s.
        var part = Go("Wall", z.transform.position, typeof(BoxCollider));
        part.tag = "BuildResInstalled";
        z.SendMessage("OnTriggerStay", part.GetComponent<Collider>());
        Engine.Step();
        Assert.True(z.zombieBreak.breaking && agent.isStopped && z.GetComponent<Animator>().GetBool("Break"));
        Object.Destroy(part);
        Engine.Run(0.1f);
        Assert.False(z.zombieBreak.breaking || agent.isStopped);

        // Entering the player's trigger starts a chase that the test expects to end by itself
        // within 3.1 s, clearing the target.
        z.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.True(z.toPlayer);
        Engine.Run(3.1f);
        Assert.False(z.toPlayer);
        Assert.Null(z.target);

        // This time the player dies during the chase, and 3.1 s later the zombie must be eating.
        z.SendMessage("OnTriggerEnter", pc.trigger);
        pc.photonView.RPC("Dead", RpcTarget.All);
        Engine.Run(3.1f);
        Assert.True(z.eating);
    }

    [Fact]
    public void AnimalDiesIntoAPickableRagdollOrIsButcheredForFood()
    {
        Level();
        var a = NewAnimal(At(20, 20), true).GetComponent<Animal>();
        var rag = Child(a.gameObject, "Ragdoll").AddComponent<RagdollActivate>();
        rag.checkBones = new[] { 0, 1 };
        a.ragdoll = rag;
        var hips = Bone(rag.gameObject, "Hips", Vector3.up * 0.5f, 0);
        var head = Bone(rag.gameObject, "Head", Vector3.up * 0.6f, 0);
        // Ragdoll colliders start disabled; death must enable the head's and make it pickable and
        // ownership-requestable.
        hips.enabled = head.enabled = false;
        Engine.Step();
        var view = a.GetComponent<PhotonView>();
        // A -60 hit leaves 40, so the animal starts with 100 health; the second -60 passes zero
        // and kills it.
        view.RPC("Damage", RpcTarget.All, -60f);
        Assert.Equal(40f, a.health);
        Assert.True(a.animator.GetBool("Damage") && a.audioSource.isPlaying);
        view.RPC("Damage", RpcTarget.All, -60f);
        Assert.True(a.dead);
        // On death the ragdoll is detached, and one Step later the animal itself is destroyed
        // while the ragdoll stays.
        Assert.Null(rag.transform.parent);
        Assert.True(head.enabled && head.GetComponent<PickableObject>() != null && head.GetComponent<RequestOwnershipObject>() != null);
        Engine.Step();
        Assert.True(a == null);

        // Moving the head after death is undone on the next Step: it returns to its 0.6 local
        // height and turns kinematic, then within 0.2 s becomes a free body.
        head.transform.localPosition = Vector3.up * 2f;
        Engine.Step();
        Assert.Equal(Vector3.up * 0.6f, head.transform.localPosition);
        Assert.True(head.attachedRigidbody.isKinematic);
        Engine.Run(0.2f);
        Assert.False(head.attachedRigidbody.isKinematic);

        // An animal carrying Food with no prefabs is not removed by the lethal hit; a second hit
        // on the carcass removes it.
        var b = NewAnimal(At(-20, 20), true).GetComponent<Animal>();
        b.food = b.gameObject.AddComponent<Food>();
        b.food.namePrefabs = new string[0];
        b.gameObject.AddComponent<Destroy>();
        Engine.Step();
        view = b.GetComponent<PhotonView>();
        view.RPC("Damage", RpcTarget.All, -100f);
        Engine.Step();
        Assert.True(b.dead && b != null);
        view.RPC("Damage", RpcTarget.All, -100f);
        Engine.Step();
        Assert.True(b == null);
    }

    [Fact]
    public void AnimalMoveWandersChasesBitesOrFleesAndGivesUp()
    {
        var pc = Player();
        // The animal starts at (6, 0, 12) and attacks; half a second is enough to see it moving in
        // its normal state.
        var m = NewAnimal(At(6, 12), true);
        Engine.Run(0.5f);
        Assert.True(m.move && m.normal);
        Assert.NotEqual(At(6, 12), m.transform.position);

        // After the player enters its trigger, 3 s of chase must leave it out of the normal state
        // and nearer the player than at the start.
        m.SendMessage("OnTriggerEnter", pc.trigger);
        float d = Dist(m, pc);
        Engine.Run(3f);
        Assert.False(m.normal);
        Assert.True(Dist(m, pc) < d);

        float health = pc.health;
        // Each bite costs 15: one on entering the bite trigger and another after 1.1 s of staying,
        // while leaving stops further bites.
        m.triggerEat.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.Equal(health - 15f, pc.health);
        Assert.True(m.animator.GetBool("Attack"));
        Engine.Run(1.1f);
        Assert.Equal(health - 30f, pc.health);
        m.triggerEat.SendMessage("OnTriggerExit", pc.trigger);
        Engine.Run(1.1f);
        Assert.Equal(health - 30f, pc.health);
        // A Player-tagged collider with no view of its own still costs one 15-point bite, bringing
        // the loss to 45.
        var arm = Child(pc.gameObject, "Arm", typeof(BoxCollider)).GetComponent<Collider>(); // no view of its own
        arm.tag = "Player";
        m.triggerEat.SendMessage("OnTriggerEnter", arm);
        m.triggerEat.SendMessage("OnTriggerExit", arm);
        Engine.Run(1.1f);
        Assert.Equal(health - 45f, pc.health);

        // Moved 30 units away, the animal gives up on the next Step and is normal again.
        m.transform.position += Vector3.right * 30f;
        Engine.Step();
        Assert.True(m.normal);

        // A non-attacking animal at (-6, 0, 12) marks the player as an obstacle and within 3 s
        // heads for a point that is not the player's position.
        var f = NewAnimal(At(-6, 12), false);
        Engine.Step();
        f.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.True(f.wasObstacle);
        Engine.Run(3f);
        Assert.False(f.normal);
        Assert.NotEqual(pc.transform.position, f.pos);

        // The wolf is made at (2, 0, 14) facing -z and targets the player after one Step; Type is
        // the alias for AnimalController.TypeTarget.
        var w = PhotonNetwork.Instantiate("Wolf", At(2, 14), Quaternion.LookRotation(Vector3.back)).GetComponent<AnimalController>();
        Engine.Step();
        Assert.Equal(Type.Player, w.typeTarget);
        m.triggerEat.SendMessage("OnTriggerEnter", arm);
        // Destroying the chased and bitten player must return the other animal to normal and clear
        // the wolf's target without logging errors.
        Object.Destroy(pc.gameObject); // left the room while chased and bitten
        Engine.Run(1.1f);
        Assert.True(f.normal && w.typeTarget == Type.None);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AnAnimalWithACharacterControllerWandersAtItsSetSpeed()
    {
        Level();
        var m = NewAnimal(At(20, 20), false);
        m.speedWalk = 2f;
        // With a CharacterController the animal moves at speedWalk: 2 units per second for 0.5 s
        // is 1 unit, and precision 1 compares both values rounded to one decimal.
        m.gameObject.AddComponent<CharacterController>().center = Vector3.up;
        Engine.Step();
        Vector3 start = m.transform.position;
        Engine.Run(0.5f);
        Assert.True(m.move);
        Assert.Equal(1f, Vector3.Distance(start, m.transform.position), 1);
    }

    [Fact]
    public void AlarmNearSpawnAnimalSendsAnAnimalThereThenAway()
    {
        Level();
        // The spawner stands at (0, 0, 30): the bait is 2 units away, the exit 10 and the far
        // alarm 20.
        var s = Go("Spawner", At(0, 30)).AddComponent<SpawnAnimal>();
        s.enemyPrefab = Resources.Load<GameObject>("Wolf");
        s.spawn = s.transform;
        var bait = View("Bait", 2, 30);
        var exit = View("Exit", 10, 30);
        s.targetDestroy = exit.GetComponent<PhotonView>();
        // An alarm that far from the spawner must release nothing.
        Alarm(View("Far", 20, 30));
        Assert.Null(Find<AnimalController>());

        // The bait alarm releases a wolf that goes to the bait as a world object, screams there,
        // after 5 s heads to targetDestroy and is gone 3 s later.
        Alarm(bait);
        var w = Find<AnimalController>();
        Assert.Same(bait.transform, w.target);
        Assert.Equal(Type.ObjectWorld, w.typeTarget);
        Engine.Run(1.5f);
        Assert.Equal(Type.None, w.typeTarget);
        Assert.True(w.animator.GetBool("Scream"));
        Engine.Run(5f);
        Assert.Equal(Type.Destroy, w.typeTarget);
        Assert.Same(exit.transform, w.target);
        Engine.Run(3f);
        Assert.True(w == null);
    }

    [Fact]
    public void AnimalControllerBitesPlayerEatsFoodAndSitsAtHome()
    {
        var pc = Player();
        // The same wolf as in the chase test, given a den and a 0.5 s meal.
        var w = PhotonNetwork.Instantiate("Wolf", At(2, 14), Quaternion.LookRotation(Vector3.back)).GetComponent<AnimalController>();
        w.viewTargetHome = View("Den", 0, 25).GetComponent<PhotonView>();
        w.eatsTime = 0.5f;
        Engine.Step();
        Assert.Equal(Type.Player, w.typeTarget);
        Engine.Run(3f);
        // Touching the player makes the wolf attack and stop its agent; ApplyDamage then costs the
        // player 10 health.
        w.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.True(w.animator.GetBool("Attack") && w.GetComponent<NavMeshAgent>().isStopped);
        float health = pc.health;
        w.ApplyDamage();
        Assert.Equal(health - 10f, pc.health);

        // Two units to the side, ApplyDamage drops the target and clears Attack.
        w.transform.position += Vector3.right * 2f;
        w.ApplyDamage();
        Assert.Equal(Type.None, w.typeTarget);
        Assert.False(w.animator.GetBool("Attack"));
        Engine.Run(1f);

        // Meat tagged Food at the wolf's aim point starts eating; after 0.6 s, past eatsTime 0.5,
        // the meat is gone.
        var food = Go("Meat", w.aim.position, typeof(PhotonView), typeof(Destroy), typeof(BoxCollider));
        food.tag = "Food";
        w.SendMessage("OnTriggerEnter", food.GetComponent<Collider>());
        Engine.Step();
        Assert.True(w.eats && w.animator.GetBool("Eats"));
        Engine.Run(0.6f);
        Assert.True(food == null);

        // Unlike the spawner's wolf, this one with a den sits after its Destroy phase and is not
        // removed.
        Engine.Run(5f);
        Assert.Equal(Type.Destroy, w.typeTarget);
        Engine.Run(6f);
        Assert.True(w.animator.GetBool("Sit"));
        Assert.True(w != null);
    }

    [Fact]
    public void SpawnerTriggerReleasesBeesThatRiseAndVanish()
    {
        var pc = Player();
        // The hive at (10, 0, 10) spawns its Bees at its own position on the first touch and, with
        // triggerOff, turns its trigger off so a second touch spawns nothing new.
        var go = Go("Hive", At(10, 10), typeof(PhotonView), typeof(BoxCollider));
        var sp = go.AddComponent<AnimalTriggerSpawner>();
        sp.photonView = go.GetComponent<PhotonView>();
        sp.trigger = go.GetComponent<Collider>();
        sp.prefabName = "Bees";
        sp.forceUp = sp.triggerOff = true;
        sp.lifeTime = 1f;
        go.SendMessage("OnTriggerEnter", pc.trigger);
        var bees = sp.instanceBees;
        Assert.Equal(go.transform.position, bees.transform.position);
        Assert.False(sp.trigger.enabled);
        go.SendMessage("OnTriggerEnter", pc.trigger);
        Assert.Same(bees, sp.instanceBees);
        // forceUp makes the bees rise; 6.5 s in all after the touch they are gone and the hive is
        // ready again, trigger on and wasSpawn cleared.
        Engine.Run(1.5f);
        Assert.True(bees.GetComponent<Rigidbody>().velocity.y > 0f);
        Engine.Run(5f);
        Assert.True(bees == null);
        Assert.True(sp.trigger.enabled && !sp.wasSpawn);
    }

    [Fact]
    public void GunFiresOnFingerWithVAndBulletHitsZombieAndAlarms()
    {
        var pc = Player();
        var z = NewZombie(At(20, 30));
        var gun = NewGun(new Vector3(20f, 1f, 20f), Vector3.forward);
        // With V armed, a finger touch fires one of the 8 rounds, and the bullet carries the gun's
        // view ID.
        ArmV();
        Touch(gun, pc.fingerTriggers[0].GetComponent<Collider>());
        Assert.Equal(7, gun.ammoCount);
        var bullet = Find<Bullet>();
        Assert.Equal(gun.photonView.ViewID, bullet.photonViewID);
        Engine.Step();
        // One Step later the zombie 10 units ahead is at 95 health and targets the gun: the shot
        // also draws it.
        Assert.Equal(95f, z.health);
        Assert.Same(gun.transform, z.target);
        Engine.Run(0.6f);
        Assert.True(bullet == null);
    }

    [Fact]
    public void GunNeedsVFingerCooldownAmmoAndBulletHitsAPlayer()
    {
        var finger = Player().fingerTriggers[0].GetComponent<Collider>();
        // A second player joins as actor 2, and every view of the player object at (5, 0, 5) is
        // handed to that actor, so this client does not own it.
        PhotonNetwork.Server.PlayerEnters(new Player("Bob", 2));
        var bob = Object.Instantiate(Resources.Load<GameObject>("Player"), At(5, 5), Quaternion.identity).GetComponent<PlayerController>();
        foreach (var v in bob.GetComponentsInChildren<PhotonView>()) v.TransferOwnership(2);
        var bone = bob.colliders[9]; // his right upper arm, shot from his side
        // The gun at (7, 1.3, 5) faces -x toward that player 2 units away; with singleShoot each
        // arming allows one shot.
        var gun = NewGun(new Vector3(7f, 1.3f, 5f), Vector3.left);
        gun.singleShoot = true;
        ArmV();
        // With V released the finger touch must not fire, and with V held a body collider must not
        // fire either; 8 rounds remain.
        Input.SetKey(KeyCode.V, false);
        Touch(gun, finger);
        Engine.Step();
        Input.SetKey(KeyCode.V, true);
        Touch(gun, bone);
        Assert.Equal(8, gun.ammoCount);

        // Now the shot fires, leaving 7 rounds, and the hit registers on the arm collider the gun
        // faces.
        Touch(gun, finger);
        Engine.Step();
        Assert.Equal(7, gun.ammoCount);
        Assert.Same(bone, bob.hitReaction.lastCollider);
        Assert.Equal(100f, bob.health); // the damage applies on Bob's own client
        // log.damage shows the damage taken: bullets spawned 1.1 units out along +z and flying -z
        // hit the chest at height 1.35 for -30 and the head at 1.83 for -100.
        var log = bob.gameObject.AddComponent<DamageLog>();
        PhotonNetwork.Instantiate("Bullet", new Vector3(5f, 1.35f, 6.1f), Quaternion.LookRotation(Vector3.back));
        Engine.Step();
        Assert.Equal("Chest", bob.hitReaction.lastCollider.name);
        Assert.Equal(-30f, log.damage);
        PhotonNetwork.Instantiate("Bullet", new Vector3(5f, 1.83f, 6.1f), Quaternion.LookRotation(Vector3.back));
        Engine.Step();
        Assert.Equal("CC_Base_Head", bob.hitReaction.lastCollider.name);
        Assert.Equal(-100f, log.damage);

        // After the cooldown a finger touch without re-arming does nothing; after ArmV, two
        // touches fire only once.
        Engine.Run(1.1f);
        Touch(gun, finger);
        Assert.Equal(7, gun.ammoCount);
        ArmV();
        Touch(gun, finger);
        Touch(gun, finger);
        Assert.Equal(6, gun.ammoCount);
        // With one round left and V armed, the test expects the touch not to fire.
        gun.ammoCount = 1;
        Engine.Run(1.1f);
        ArmV();
        Touch(gun, finger);
        Assert.Equal(1, gun.ammoCount);
    }
}
