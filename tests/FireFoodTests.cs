/*
 * Tests the fire, food, building and breaking scripts: torches, sparks and firewood, frying and
 * eaten food, the wood stick, wood poles, breakable wood and falling trees, and the Destroy
 * family. Helpers network-instantiate prefabs at z = 20, count clones by their "(Clone)" name,
 * fake contacts with bare tagged colliders, and hand views to a second actor to test owner-only
 * effects. Stone and Hit stand in for a player striking with a held stone. Each test advances
 * simulated time with Engine.Step or Engine.Run and ends by requiring Debug.errors to be empty.
 */
using System.Linq;
using HandPhysicsExtenstions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

public class FireFoodTests : GameTest
{
    /// <summary>
    /// Network-instantiates a prefab at (x, 0, 20); Spawn("Firewood", i * 0.1f) for i from 0 to 4
    /// lays five logs from x = 0 to 0.4.
    /// </summary>
    static GameObject Spawn(string name, float x = 0f) { return PhotonNetwork.Instantiate(name, new Vector3(x, 0f, 20f), Quaternion.identity); }
    /// <summary>
    /// Counts objects found with a PhotonView named name + "(Clone)", so objects made with new
    /// GameObject never count; after a spark uses one of five firewood, Count("Firewood") is 4.
    /// </summary>
    static int Count(string name) { return Object.FindObjectsOfType<PhotonView>().Count(v => v.name == name + "(Clone)"); }

    // A collider standing for what touches the script: a fire, water (layer 4), an animal, a zone...
    static Collider Contact(string tag, int layer = 0)
    {
        // The object is named after its tag and given the layer, so scripts that look at tag or
        // layer see what the test means.
        var go = new GameObject(tag, typeof(BoxCollider)) { tag = tag, layer = layer };
        return go.GetComponent<Collider>();
    }

    static void Owner2(PhotonView view)
    {
        // Adds actor 2 only once, so a test may call this for several views; the transfer leaves
        // the local client as a non-owner.
        if (PhotonNetwork.CurrentRoom.GetPlayer(2) == null) PhotonNetwork.Server.PlayerEnters(new Player("Other", 2));
        view.TransferOwnership(2);
    }

    /// <summary>
    /// Meat that fries in 1 s and turns black, with one material so the color can be read back;
    /// with no arguments it has no prefabs and fries in place, otherwise it is replaced by the
    /// listed fried pieces.
    /// </summary>
    static Food Meat(params string[] fried)
    {
        var go = new GameObject("Meat", typeof(PhotonView), typeof(Destroy), typeof(Rigidbody), typeof(PickableObject));
        var food = go.AddComponent<Food>();
        food.fryingTime = 1f;
        food.colorFried = Color.black;
        food.meshs = new[] { go.AddComponent<MeshRenderer>() };
        food.meshs[0].sharedMaterials = new[] { new Material() };
        food.namePrefabs = fried.Length == 0 ? new string[0] : new[] { "Meat" };
        food.nameFriedPrefabs = fried;
        return food;
    }

    // A stone held in the local player's active hand, as the grab leaves it.
    static GameObject Stone(PlayerController player)
    {
        // A Rigidbody with a FixedJoint and the left hand's input stand for a grabbed stone 1.6 up
        // at z = 20; the Step lets its AttachedObject start before any hit.
        var stone = new GameObject("Stone", typeof(Rigidbody), typeof(FixedJoint)) { tag = "Stone" };
        var held = stone.AddComponent<AttachedObject>();
        held.handInput = player.leftInput;
        held.playerController = player;
        stone.transform.position = new Vector3(0f, 1.6f, 20f);
        Engine.Step();
        return stone;
    }

    static void Hit(GameObject stone, Component target)
    {
        // The Step settles the stone first; the collision carries Vector3.down * 3, and 0.32 s
        // then passes before the test checks the result.
        Engine.Step();
        stone.SendMessage("OnCollisionEnter", new Collision(target.GetComponent<Collider>(), Vector3.down * 3f));
        Engine.Run(0.32f);
    }

    [Fact]
    public void TorchLightsAtFireGoesOutInWaterAndBurnsOut()
    {
        Level();
        new GameObject("Lamp").AddComponent<OilLamp>();
        // Burning time is fixed at 3 s so the later timings are exact.
        var torch = Spawn("Torch").GetComponent<Torch>();
        torch.burningTimeMin = torch.burningTimeMax = 3f;
        Engine.Step();
        // A Fire contact lights the torch: effect on, particles playing, and the torch itself
        // tagged Fire.
        torch.SendMessage("OnTriggerEnter", Contact("Fire"));
        Assert.True(torch.effect.activeSelf && torch.particleSystem.isPlaying);
        Assert.Equal("Fire", torch.tag);
        Engine.Run(1f);
        // Water on layer 4 puts it out once the particles have died, leaving an unlit, Untagged
        // torch.
        torch.SendMessage("OnTriggerEnter", Contact("Water", 4));
        Engine.Run(torch.particleSystem.lifetime + 0.1f);
        Assert.False(torch.effect.activeSelf);
        Assert.True(torch != null);
        Assert.Equal("Untagged", torch.tag);

        // Relit, it stops emitting between 1.9 and 2.1 s, which matches the 3 s burning time less
        // the 1 s burned before the dousing; once the last particles die the torch is destroyed.
        torch.SendMessage("OnTriggerEnter", Contact("Fire"));
        Engine.Run(1.9f);
        Assert.True(torch.particleSystem.isEmitting);
        Engine.Run(0.2f);
        Assert.False(torch.particleSystem.isEmitting);
        Engine.Run(torch.particleSystem.lifetime + 0.1f);
        Assert.True(torch == null);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void SparkLightsAFirewoodPileThatBurnsDownToCoals()
    {
        Level();
        var pile = Enumerable.Range(0, 5).Select(i => Spawn("Firewood", i * 0.1f)).ToArray();
        var spark = Spawn("Spark", 0.2f);
        Engine.Step();
        // The FirewoodBurning appears at (0, 0, 20), where pile[0] stood, and the next Step
        // removes the spark and that log, leaving 4 firewood.
        spark.SendMessage("OnTriggerEnter", Contact("FirewoodTrigger"));
        var burning = Find<FirewoodBurning>();
        burning.burningTimeMin = burning.burningTimeMax = 3f;
        Assert.Equal(new Vector3(0f, 0f, 20f), burning.transform.position);
        Engine.Step();
        Assert.True(spark == null && pile[0] == null);
        Assert.Equal(4, Count("Firewood"));

        // At 2.1 s into the 3 s burn the fire has lost its Rigidbody and still emits; 1 s plus the
        // particle lifetime later it is gone and one Coals is left.
        Engine.Run(2.1f);
        Assert.Null(burning.GetComponent<Rigidbody>());
        Assert.True(burning.particleSystem.isEmitting);
        Engine.Run(1f + burning.particleSystem.lifetime);
        Assert.True(burning == null);
        Assert.Equal(1, Count("Coals"));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void SparksDieAfterHalfASecondAndWetOrTooFewFirewoodDoNotLight()
    {
        Level();
        var miss = Spawn("Spark");
        // A spark that touches nothing lives about half a second: present at 0.46 s, gone at 0.52
        // s.
        Engine.Run(0.46f);
        Assert.True(miss != null);
        Engine.Run(0.06f);
        Assert.True(miss == null);

        var pile = Enumerable.Range(0, 5).Select(i => Spawn("Firewood", i * 0.1f)).ToArray();
        var water = Contact("Water", 4);
        // Water untags the log it touches, and with one of the five wet the spark lights nothing;
        // leaving the water gives the tag back.
        pile[4].SendMessage("OnTriggerEnter", water);
        Assert.Equal("Untagged", pile[4].tag);
        var spark = Spawn("Spark");
        spark.SendMessage("OnTriggerEnter", Contact("FirewoodTrigger"));
        Engine.Run(1f);
        Assert.True(spark == null);
        Assert.Equal(0, Count("FirewoodBurning"));
        pile[4].SendMessage("OnTriggerExit", water);
        Assert.Equal("Firewood", pile[4].tag);

        // A fire contact lights one firewood once, however many contacts come before it goes.
        pile[1].SendMessage("OnTriggerEnter", Contact("Fire"));
        pile[1].SendMessage("OnTriggerEnter", Contact("Fire"));
        Engine.Step();
        // pile[1] became the one FirewoodBurning, while pile[4], dry again, still counts among the
        // 4 firewood.
        Assert.Equal(1, Count("FirewoodBurning"));
        Assert.Equal(4, Count("Firewood"));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void FoodFriesAtFireInPlaceAndAnimalsEatIt()
    {
        var food = Meat();
        var fire = Contact("Fire");
        // Frying time adds up: 0.6 s at the fire is short of fryingTime 1, the second 0.5 s brings
        // it to 1.1 and fries it, and the 1 s away in between undoes nothing.
        food.SendMessage("OnTriggerEnter", fire);
        Engine.Run(0.6f);
        food.SendMessage("OnTriggerExit", fire);
        Engine.Run(1f);
        Assert.False(food.fried);
        food.SendMessage("OnTriggerEnter", fire);
        Engine.Run(0.5f);
        Assert.True(food.fried);
        Assert.Equal(Color.black, food.meshs[0].materials[0].color);
        // Fried food turns black and stays in place tagged Food, since this meat has no prefabs.
        Assert.Equal("Food", food.tag);
        Engine.Run(1f);
        Assert.True(food != null);

        var animal = Contact("Animal");
        // Eating also adds up over contacts: 3 s with an animal, a 3 s break, then 2.1 s more, and
        // only then is the food gone.
        food.SendMessage("OnTriggerEnter", animal);
        Engine.Run(3f);
        food.SendMessage("OnTriggerExit", animal);
        Engine.Run(3f);
        Assert.True(food != null);
        food.SendMessage("OnTriggerEnter", animal);
        Engine.Run(2.1f);
        Assert.True(food == null);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void FoodWithPrefabsIsReplacedByFriedPiecesAndSpawnsWhatIsLeftWhenEaten()
    {
        Level();
        var food = Meat("MeatFried", "MeatFried");
        food.offsetPrefabs = new Vector3(0f, 0.1f, 0f);
        food.eatenPrefab = "MeatBone";
        food.transform.position = new Vector3(1f, 0f, 20f);
        // SpawnEatenPrefab places MeatBone exactly where the food is, (1, 0, 20).
        food.SpawnEatenPrefab();
        Assert.Equal(food.transform.position, GameObject.Find("MeatBone(Clone)").transform.position);

        food.SendMessage("OnTriggerEnter", Contact("Fire"));
        // After 1.1 s at the fire the meat is replaced by one piece per fried name, each one
        // offset step higher: y 0.1 and 0.2 from a food at y 0, compared after rounding to one
        // decimal.
        Engine.Run(1.1f);
        Assert.True(food == null);
        var ys = Object.FindObjectsOfType<PhotonView>().Where(v => v.name == "MeatFried(Clone)").Select(v => v.transform.position.y).OrderBy(y => y);
        Assert.Equal(new[] { 0.1f, 0.2f }, ys.Select(y => Mathf.Round(y * 10f) / 10f));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void WoodStickSkewersFoodDropsItCookingAtFireAndStandsInGround()
    {
        Level();
        var stick = new GameObject("Stick", typeof(PhotonView), typeof(Rigidbody), typeof(PickableObject), typeof(WoodStick)) { tag = "WoodStick" };
        new GameObject("Mesh").transform.SetParent(stick.transform);
        new GameObject("Tip").transform.SetParent(stick.transform);
        var view = stick.GetComponent<PhotonView>();
        var body = stick.GetComponent<Rigidbody>();
        var food = Meat();
        food.GetComponent<Rigidbody>().mass = 0.5f;
        Engine.Step();

        // Skewering parents the food to the stick, removes its Rigidbody, makes it unpickable and
        // adds its 0.5 mass to the stick's 1, giving 1.5.
        view.RPC("AttachHitObject", RpcTarget.All, food.GetComponent<PhotonView>().ViewID);
        Engine.Step();
        Assert.Equal(stick.transform, food.transform.parent);
        Assert.Null(food.GetComponent<Rigidbody>());
        Assert.False(food.GetComponent<PickableObject>().Pickable);
        Assert.Equal(1.5f, body.mass);
        var fire = Contact("Fire");
        // A fire contact right after skewering leaves the food on the stick.
        stick.SendMessage("OnTriggerEnter", fire);
        Assert.Equal(stick.transform, food.transform.parent);

        Engine.Run(1f);
        // After 1 s at the fire the stick is retagged WoodStickAnimal.
        Assert.Equal("WoodStickAnimal", stick.tag);
        Owner2(view); // another client's stick: its owner detaches
        stick.SendMessage("OnTriggerEnter", fire);
        Assert.Equal(stick.transform, food.transform.parent);
        // Back under local ownership the fire contact drops the food: a fresh 0.5 Rigidbody
        // becomes the PickableObject's rb, the stick returns to mass 1 and tag WoodStick, and the
        // food finishes frying off the stick.
        view.TransferOwnership(PhotonNetwork.LocalPlayer);
        stick.SendMessage("OnTriggerEnter", fire);
        var pickable = food.GetComponent<PickableObject>();
        Assert.Null(food.transform.parent);
        Assert.Equal("WoodStick", stick.tag);
        Assert.Same(food.GetComponent<Rigidbody>(), pickable.rb);
        Assert.Equal(0.5f, pickable.rb.mass);
        Assert.Equal(1f, body.mass);
        Assert.True(pickable.Pickable && pickable.hasRigidbody);
        Engine.Run(1.1f);
        Assert.True(food.fried);

        // Standing in the ground moves the stick to layer 11 and removes its Rigidbody; pulled
        // out, it returns to layer 0.
        view.RPC("AttachedInGround", RpcTarget.All, true);
        Engine.Step();
        Assert.Equal(11, stick.layer);
        Assert.Null(stick.GetComponent<Rigidbody>());
        Assert.False(stick.GetComponent<PickableObject>().hasRigidbody);
        view.RPC("AttachedInGround", RpcTarget.All, false);
        Assert.Equal(0, stick.layer);
        Assert.Empty(Debug.errors);
    }

    /// <summary>
    /// A BuildRes pole at (0, 1, 20), 1 unit above the platform, that installs as WoodPoleInstalled
    /// on the platform's layer only, within maxDistance 2.
    /// </summary>
    static BuildingResource Pole(GameObject platform)
    {
        var pole = new GameObject("WoodPole", typeof(BoxCollider), typeof(PhotonView), typeof(Destroy)) { tag = "BuildRes" };
        pole.transform.position = new Vector3(0f, 1f, 20f);
        var res = pole.AddComponent<BuildingResource>();
        res.photonView = pole.GetComponent<PhotonView>();
        res.nameCreateObject = "WoodPoleInstalled";
        res.layerMask = 1 << platform.layer;
        res.maxDistance = 2f;
        return res;
    }

    [Fact]
    public void StoneHitInstallsAWoodPoleThatBreaksUnderDamage()
    {
        var stone = Stone(Player());
        var platform = new GameObject("Platform", typeof(BoxCollider), typeof(PhotonView)) { layer = LayerMask.NameToLayer("Ground") };
        platform.transform.position = new Vector3(0f, 0f, 20f);
        var res = Pole(platform);
        // A stone hit replaces the resource with an installed pole parented to the platform at the
        // same spot.
        Hit(stone, res);
        Assert.True(res == null);
        var installed = Find<BuildingResourceInstalled>();
        Assert.Equal(platform.transform, installed.transform.parent);
        Assert.Equal(new Vector3(0f, 1f, 20f), installed.transform.position);

        // From 90 after the stone hit, nine Damage contacts of 10 each break the pole, leaving one
        // WoodPoleBroken and nine hit sounds.
        Hit(stone, installed);
        Assert.Equal(90f, installed.health);
        for (int i = 0; i < 9; i++) installed.SendMessage("OnTriggerEnter", Contact("Damage"));
        Engine.Step();
        Assert.True(installed == null);
        Assert.Equal(1, Count("WoodPoleBroken"));
        Assert.Equal(9, Count("SoundHitWood"));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void OthersBuildOnlyWhereAllowedAndDealAQuarterDamage()
    {
        var stone = Stone(Player());
        var platform = new GameObject("Platform", typeof(BoxCollider), typeof(PhotonView)) { layer = LayerMask.NameToLayer("Ground") };
        platform.transform.position = new Vector3(0f, 0f, 20f);
        Owner2(platform.GetComponent<PhotonView>());
        var res = Pole(platform);
        // With installOnMine and the platform owned by actor 2, the hit installs nothing and the
        // resource keeps 100 health.
        res.installOnMine = true;
        Hit(stone, res);
        Assert.Equal(100f, res.health);

        // On actor 2's installed pole, 87.5 after two hits fits a 100-point pole taking one full
        // 10-point hit and one quarter hit of 2.5 once canDamageAny is cleared; a Damage contact
        // then does nothing.
        var installed = Spawn("WoodPoleInstalled").GetComponent<BuildingResourceInstalled>();
        Owner2(installed.photonView);
        Hit(stone, installed);
        installed.canDamageAny = false;
        Hit(stone, installed);
        Assert.Equal(87.5f, installed.health);
        installed.SendMessage("OnTriggerEnter", Contact("Damage"));
        Assert.Equal(87.5f, installed.health);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void WoodBreaksIntoPiecesAndTreesFallIntoLogs()
    {
        var stone = Stone(Player());
        // A crate of 30 health that breaks into prefixed Plank pieces, one per spawn point, and
        // also breaks the lid listed in damageObjects; the null entry there must cause no error.
        var crate = new GameObject("Crate", typeof(BoxCollider), typeof(PhotonView), typeof(Destroy)) { tag = "Wood" };
        var wood = crate.AddComponent<Damage>();
        wood.photonView = crate.GetComponent<PhotonView>();
        wood.health = 30f;
        wood.prefix = true;
        wood.nameCreateObject = "Plank";
        wood.spawns = new[] { new GameObject("A"), new GameObject("B") };
        wood.spawns[1].transform.position = Vector3.up;
        var lid = new GameObject("Lid", typeof(PhotonView), typeof(Destroy)).AddComponent<Damage>();
        lid.photonView = lid.GetComponent<PhotonView>();
        lid.nameCreateObject = "Firewood";
        lid.spawns = new[] { lid.gameObject };
        lid.damageObjects = new GameObject[0];
        wood.damageObjects = new[] { lid.gameObject, null };
        Hit(stone, wood);
        // Each stone hit takes 15 here, so the second one breaks the crate and its lid.
        Assert.Equal(15f, wood.health);
        Hit(stone, wood);
        Assert.True(wood == null && lid == null);
        // Prefixed names number spawn points from 01: spawn index 1, at Vector3.up, gives
        // Plank_02.
        Assert.Equal(Vector3.up, GameObject.Find("Plank_02(Clone)").transform.position);
        Assert.Equal(new[] { 1, 1 }, new[] { Count("Plank_01"), Count("Firewood") });
        Assert.Equal(2, Count("SoundHitWood"));

        TreeFalling Tree(float x)
        {
            var tree = Engine.Prefab("Tree").AddComponent<TreeFalling>();
            tree.photonView = tree.gameObject.AddComponent<PhotonView>();
            tree.nameCreateObject = "Log";
            tree.spawns = new[] { new GameObject("L1"), new GameObject("L2") };
            return Spawn(tree.gameObject, new Vector3(x, 0f, 0f)).GetComponent<TreeFalling>();
        }
        var standing = Tree(0f);
        var hit = Tree(5f);
        Engine.Step();
        var ground = GameObject.Find("Ground").GetComponent<Collider>();
        // The collision with Vector3.down * 2 does not fell the tree, the one with Vector3.down *
        // 4 does and leaves a Log_02, and the untouched tree goes by itself within 1 s, bringing
        // Log_01 to 2.
        hit.SendMessage("OnCollisionEnter", new Collision(ground, Vector3.down * 2f));
        Assert.True(hit != null);
        hit.SendMessage("OnCollisionEnter", new Collision(ground, Vector3.down * 4f));
        Engine.Step();
        Assert.True(hit == null && standing != null);
        Assert.Equal(1, Count("Log_02"));
        Engine.Run(1f);
        Assert.True(standing == null);
        Assert.Equal(2, Count("Log_01"));
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void DestroyDestroyTimeAndZoneDestroyRemoveObjects()
    {
        var level = Level();
        // Reuses a Destroy already on the object or adds one; the name is used only when a new
        // object is made.
        Destroy Part(string name, GameObject go = null)
        {
            go = go ?? new GameObject(name, typeof(PhotonView));
            return go.GetComponent<Destroy>() ?? go.AddComponent<Destroy>();
        }
        var saved = Part("Barrel");
        saved.save = true;
        saved.saveManager = level.saveManager;
        var hidden = Part("Gate");
        hidden.disable = true;
        var mine = Spawn("Coals");
        var theirs = Spawn("Coals");
        Owner2(theirs.GetComponent<PhotonView>());
        Engine.Step();
        // DestroyObject sent to all: the saved Barrel and the local Coals go, the Coals owned by
        // actor 2 stay, the disable Gate is only deactivated, and the save file holds BarrelEnable
        // as false.
        foreach (var d in new[] { saved, hidden, Part(null, mine), Part(null, theirs) })
            d.GetComponent<PhotonView>().RPC("DestroyObject", RpcTarget.All);
        Engine.Step();
        Assert.True(saved == null && mine == null && theirs != null && hidden != null);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.False(ES3.Load<bool>("BarrelEnable", "DestroyPointSave.es3"));

        // DestroyTime unparents the piece at start and removes it between 1.9 and 5 s.
        var piece = Spawn("Coals");
        piece.transform.SetParent(new GameObject("Holder").transform);
        piece.AddComponent<DestroyTime>().photonView = piece.GetComponent<PhotonView>();
        Engine.Step();
        Assert.Null(piece.transform.parent);
        Engine.Run(1.9f);
        Assert.True(piece != null);
        Engine.Run(3.1f);
        Assert.True(piece == null);

        // The zone removes a network firewood and a part of a scene object but spares the water on
        // layer 4 and the scene box itself.
        var zone = new GameObject("Zone").AddComponent<ZoneDestroy>();
        var water = Contact("Water", 4);
        water.gameObject.AddComponent<PhotonView>();
        var sceneBox = new GameObject("Box", typeof(PhotonView));
        var boxPart = Contact("Part");
        boxPart.transform.SetParent(sceneBox.transform);
        var net = Spawn("Firewood");
        foreach (var c in new[] { water, boxPart, net.GetComponent<Collider>() }) zone.SendMessage("OnTriggerEnter", c);
        Engine.Step();
        Assert.True(water != null && sceneBox != null && boxPart == null && net == null);
        Assert.Empty(Debug.errors);
    }
}
