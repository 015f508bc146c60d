/*
 * Exercises PlayerController through a local player from Player() and, through Remote, a second
 * Player prefab whose views belong to another room member. Tests feed input with Input.SetAxis,
 * SetKey and SetButton, deliver trigger contacts by sending OnTriggerEnter or OnTriggerExit
 * messages with colliders from Trigger, and call RPCs through the player's PhotonView. They then
 * advance Engine and read movement, energy, health, audio and component state. Gone checks
 * destroyed components. The last tests drive WorldLimit and CharacterMaintainHeight directly on
 * hand-built objects.
 */
using System.Linq;
using HandPhysicsExtenstions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class PlayerTests : GameTest
{
    // A player spawned for another client who entered the room: a view owned by them.
    static PlayerController Remote(out Player bob)
    {
        // The returned player is the one that now owns the spawned views.
        bob = PhotonNetwork.Server.PlayerEnters(new Player("Bob"));
        // The spawn point (3, 0, 5) is checked again in the WorldLimit test to show the remote
        // never moved.
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Player"), new Vector3(3f, 0f, 5f), Quaternion.identity);
        // Every view in the hierarchy, including the bone views, changes owner, so the controller
        // is not mine.
        foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>()) v.TransferOwnership(bob);
        // One step runs before returning, so tests can inspect the remote right away.
        Engine.Step();
        return go.GetComponent<PlayerController>();
    }

    static Collider Trigger(string tag = "Untagged", int layer = 0)
    {
        // The object is named after its tag, e.g. a "Fire" collider comes from a "Fire" object.
        var go = new GameObject(tag) { tag = tag, layer = layer };
        var c = go.AddComponent<BoxCollider>();
        c.isTrigger = true;
        return c;
    }

    /// <summary>
    /// Unity's == treats destroyed objects as null, so this also passes for components that were
    /// destroyed.
    /// </summary>
    static void Gone(params UnityEngine.Object[] objects) { Assert.All(objects, o => Assert.True(o == null)); }

    [Fact]
    public void MinePlayerHidesHeadAndSendsClothes_RemotePlayerIsStrippedAndShowsItsNickname()
    {
        var pc = Player();
        Assert.True(pc.isMine);
        Assert.False(pc.hideObjects[0].activeSelf);
        Assert.True(pc.colliders[4].enabled && pc.colliders[4].gameObject.activeInHierarchy);
        // The local head uses the fade material in slot 0.
        Assert.Same(pc.headFadeMaterial, pc.skinnedMesh.materials[0]);
        // Bone views are not synchronized for the local player.
        Assert.All(pc.photonViewBones, v => Assert.Equal(ViewSynchronization.Off, v.Synchronization));
        Assert.NotNull(pc.transform.Find("Jacket(Clone)"));
        Assert.False(pc.nicknameCanvas.activeSelf);
        // The local player publishes dead = false in its custom properties.
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["dead"]);

        // The camera is rotated before the remote spawns so that its nickname canvas can be
        // checked to face the camera.
        Camera.main.transform.eulerAngles = new Vector3(10f, 90f, 0f);
        var other = Remote(out _);
        Assert.False(other.isMine);
        // The remote loses its camera, hand input and control, eating and voice components.
        Gone(other.cam, other.leftInput, other.rightHandController, other.handLJoint, other.playerEat, other.voiceBroadcastTrigger);
        Gone(other.fingerTriggers);
        Assert.Empty(other.GetComponentsInChildren<HandPart>());
        Assert.Same(other.otherAnimatorController, other.animator.runtimeAnimatorController);
        Assert.True(other.grounderFBBIK.activeSelf);
        Assert.True(other.hideObjects[0].activeSelf);
        Assert.Equal("Bob", other.nicknameText.text);
        Assert.True(other.nicknameCanvas.activeSelf);
        // The main camera stays the local player's camera.
        Assert.Same(pc.cam.GetComponent<Camera>(), Camera.main);
        Assert.True(Quaternion.Angle(Camera.main.transform.rotation, other.nicknameCanvas.transform.rotation) < 0.1f);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AxesWalkShiftRunsAndDrainsEnergyOutOfWaterEnergyRecoversJumpAndCrouch()
    {
        var pc = Player();
        Vector3 start = pc.transform.position;
        Input.SetAxis("Vertical", 1f);
        Engine.Run(1f);
        float walked = pc.transform.position.z - start.z;
        // One second of walking covers more than 2 units.
        Assert.True(walked > 2f, "walked " + walked);
        // Walking alone does not drain energy.
        Assert.Equal(100f, pc.energy);

        Input.SetKey(KeyCode.LeftShift, true);
        start = pc.transform.position;
        Engine.Run(1f);
        Assert.True(pc.transform.position.z - start.z > walked * 1.2f);
        // One second of running drains roughly 2.4 to 3 energy.
        Assert.InRange(pc.energy, 97f, 97.6f);

        // Water needs tag "Water" and layer 4.
        pc.gameObject.SendMessage("OnTriggerEnter", Trigger("Water", 4));
        Engine.Run(1f);
        Assert.True(pc.playerSnapshots.inWater);
        // In water, energy recovers even with shift held.
        Assert.InRange(pc.energy, 97.9f, 98.6f);

        Input.SetButton("Jump", true);
        Engine.Run(0.2f);
        Assert.True(pc.transform.position.y > 0.3f);
        Input.SetButton("Jump", false);
        float top = 0f;
        for (int i = 0; i < 40; i++)
        {
            // A second press at step 10, while still in the air, must not lift the peak above
            // 0.65.
            Input.SetButton("Jump", i == 10);
            Engine.Step();
            top = Mathf.Max(top, pc.transform.position.y);
        }
        Assert.InRange(top, 0.3f, 0.65f);
        Input.SetAxis("Vertical", 0f);
        Engine.Run(1f);
        Assert.True(pc.transform.position.y < 0.05f);
        // Standing still refills energy to almost 100.
        Assert.InRange(pc.energy, 99.9f, 100f);

        Input.SetKey(KeyCode.LeftControl, true);
        Engine.Run(1f);
        // Holding LeftControl to crouch lowers the aim target to a local y of 0.3 to 0.5.
        Assert.InRange(pc.aimTarget.transform.localPosition.y, 0.3f, 0.5f);
    }

    [Fact]
    public void RunningStopsBelowOneEnergyUntilAboveThirty_InWaterOnlyInsideALayer4Trigger()
    {
        var pc = Player();
        // Energy below 1 turns running off.
        pc.energy = 0.5f;
        Engine.Step();
        Assert.False(pc.canRun);
        Input.SetAxis("Vertical", 1f);
        Input.SetKey(KeyCode.LeftShift, true);
        pc.energy = 29.5f;
        Engine.Run(0.3f);
        Assert.False(pc.canRun);
        // At 29.5 running stays off, and energy rises even with shift held.
        Assert.True(pc.energy > 29.5f);
        pc.energy = 30.5f;
        Engine.Run(0.5f);
        // Above 30 running comes back, and energy drains again.
        Assert.True(pc.canRun);
        Assert.True(pc.energy < 30.5f);

        var water = Trigger("Water", 4);
        // A collider tagged Pond on layer 0 does not count as water.
        pc.gameObject.SendMessage("OnTriggerEnter", Trigger("Pond"));
        Assert.False(pc.playerSnapshots.inWater);
        pc.gameObject.SendMessage("OnTriggerEnter", water);
        Assert.True(pc.playerSnapshots.inWater);
        pc.gameObject.SendMessage("OnTriggerExit", water);
        Assert.False(pc.playerSnapshots.inWater);
    }

    [Fact]
    public void SwitchingHandsAndHeadAimWithCameraFollowingTheHead()
    {
        var pc = Player();
        pc.looksAtHands = true; // the aim drifts toward the active (left) hand from the start
        var aim = pc.aimTarget.transform;
        float d = Vector3.Distance(aim.position, pc.foreamL.transform.position);
        Engine.Run(0.5f);
        // The aim target has moved closer to the left forearm.
        Assert.True(Vector3.Distance(aim.position, pc.foreamL.transform.position) < d);
        Assert.Empty(Debug.errors);
        pc.looksAtHands = false;
        Input.SetButton("Switching Hands", true);
        // One step of Switching Hands makes the right hand active and turns the left input off.
        Engine.Step();
        Assert.False(pc.left);
        Assert.True(pc.rightInput.ControlsEnabled);
        Assert.False(pc.leftInput.ControlsEnabled);

        Input.SetKey(KeyCode.Mouse2, true);
        Input.SetAxis("Mouse X", 1f);
        Engine.Run(0.5f);
        // Holding the middle mouse button with Mouse X moves the aim target right, to x 0.2 to 0.3
        // in half a second.
        Assert.InRange(pc.aimTarget.transform.localPosition.x, 0.2f, 0.3f);
        Transform head = pc.head.transform;
        // The camera sits camDistance behind and camHeight above the head, with the head's
        // rotation.
        Assert.True(Vector3.Distance(pc.cam.transform.position, head.position - head.forward * pc.camDistance + head.up * pc.camHeight) < 0.01f);
        Assert.True(pc.cam.transform.rotation == head.rotation);
    }

    [Fact]
    public void FireBurnsHealthEachSecondUntilLeft_ExplosionKills()
    {
        var pc = Player();
        var fire = Trigger("Fire");
        pc.gameObject.SendMessage("OnTriggerEnter", fire);
        Engine.Step();
        // Entering fire costs 10 health at once and plays damageClips[0].
        Assert.Equal(90f, pc.health);
        Assert.Same(pc.damageClips[0], pc.audioSource.lastOneShot);
        Engine.Run(1.1f);
        // Another 10 is lost after about a second.
        Assert.Equal(80f, pc.health);
        // The status slider shows 80 of 100 as 0.8.
        Assert.Equal(0.8f, Find<Status>().healthSlider.value, 3);
        pc.gameObject.SendMessage("OnTriggerExit", fire);
        Engine.Run(2f);
        // After leaving the fire, no more damage is taken.
        Assert.Equal(80f, pc.health);

        pc.gameObject.SendMessage("OnTriggerEnter", Trigger("Explosion"));
        // An explosion drops health to 0 at once and kills.
        Assert.Equal(0f, pc.health);
        Assert.True(pc.dead);
    }

    [Fact]
    public void BoneHitReactsAndDamages_ZeroHealthDiesAsAPickableRagdoll()
    {
        var pc = Player();
        pc.photonView.RPC("DamageCollision", RpcTarget.All, Vector3.forward, Vector3.up, 99, 10f, -30f);
        // Bone index 99 changes nothing: no damage and no hit reaction.
        Assert.Equal(100f, pc.health);
        Assert.Equal(0, pc.hitReaction.hitCount);
        pc.photonView.RPC("DamageCollision", RpcTarget.All, Vector3.forward, Vector3.up, 4, 10f, -30f);
        // Bone 4 maps to colliders[4]; -30 takes health from 100 to 70, and the force is the
        // direction times 10, (0, 0, 10).
        Assert.Equal(70f, pc.health);
        Assert.Same(pc.colliders[4], pc.hitReaction.lastCollider);
        Assert.Equal(new Vector3(0f, 0f, 10f), pc.hitReaction.lastForce);
        Assert.False(pc.dead);

        // -80 takes the remaining 70 below zero, so the player dies.
        pc.photonView.RPC("DamageCollision", RpcTarget.All, Vector3.forward, Vector3.up, 4, 10f, -80f);
        Engine.Step();
        Assert.True(pc.dead);
        // On death every bone is non-kinematic and pickable, forming a ragdoll.
        Assert.All(pc.bones, b => Assert.False(b.isKinematic));
        Assert.All(pc.bones, b => Assert.NotNull(b.GetComponent<PickableObject>()));
        Assert.All(pc.colliders, c => Assert.True(c.enabled));
        Assert.True(pc.voiceBroadcastTrigger.IsMuted);
        // The local player publishes dead = true.
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["dead"]);
        Assert.False(pc.hands.activeSelf);
        Assert.False(pc.characterController.enabled);
        Assert.Equal("Untagged", pc.tag);
        Gone(pc.characterFootstep, pc.playerEat, pc.lookAtIK, pc.trigger);
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void SetClothesStitchesTheKitOntoTheSkeletonByBoneNames()
    {
        Player();
        var other = Remote(out _);
        // Unlike the local player, the remote spawns without the jacket.
        Assert.Null(other.transform.Find("Jacket(Clone)"));
        other.characterCloth.Wear(other.clothKits[0].clothes[0]);
        Assert.NotNull(other.transform.Find("Jacket(Clone)"));
        other.photonView.RPC("SetСlothes", RpcTarget.All, 0);
        var jacket = other.transform.Find("Jacket(Clone)").GetComponent<SkinnedMeshRenderer>();
        // Kit 0 binds the jacket to bones 2, 5 and 9 by name.
        Assert.True(jacket.bones.SequenceEqual(new[] { other.bones[2].transform, other.bones[5].transform, other.bones[9].transform }));
        int worn = other.GetComponentsInChildren<SkinnedMeshRenderer>().Length;
        other.photonView.RPC("SetСlothes", RpcTarget.All, 1);
        other.photonView.RPC("SetСlothes", RpcTarget.All, -1);
        // Kits 1 and -1 leave the number of worn renderers unchanged.
        Assert.Equal(worn, other.GetComponentsInChildren<SkinnedMeshRenderer>().Length);
    }

    [Fact]
    public void WalkingPlaysSurfaceStepsByDistanceAndLandingPlaysALandSound()
    {
        var pc = Player();
        AudioSource audio = pc.audioSource;
        // Spawning already plays StepGround at full volume.
        Assert.Equal("StepGround", audio.lastOneShot.name);
        Assert.Equal(1f, audio.lastOneShotVolume);
        int count = audio.oneShotCount;
        Input.SetAxis("Vertical", 1f);
        Engine.Run(2f);
        // Two seconds of walking produce exactly three step sounds.
        Assert.Equal(count + 3, audio.oneShotCount);
        // Walking steps play at about 0.1 volume.
        Assert.InRange(audio.lastOneShotVolume, 0.05f, 0.15f);

        Input.SetAxis("Vertical", 0f);
        Engine.Run(1f);
        count = audio.oneShotCount;
        pc.transform.position += Vector3.up * 2f;
        Engine.Run(1f);
        // A 2-unit drop ends with one StepGround landing sound at full volume.
        Assert.Equal(count + 1, audio.oneShotCount);
        Assert.Equal("StepGround", audio.lastOneShot.name);
        Assert.Equal(1f, audio.lastOneShotVolume);
    }

    [Fact]
    public void WorldLimitFadesAndTeleportsTheLocalPlayerOnly()
    {
        var pc = Player();
        var other = Remote(out _);
        var go = new GameObject("WorldLimit");
        go.AddComponent<PhotonView>();
        var limit = go.AddComponent<WorldLimit>();
        limit.levelManager = pc.levelManager;
        limit.teleportPoint = new GameObject("Point");
        limit.teleportPoint.transform.position = new Vector3(50f, 0f, 50f);
        limit.fade = go.AddComponent<PlayableDirector>();
        // After Stop the director reads Paused, so a later Playing state proves the trigger
        // started it.
        limit.fade.Stop();
        Engine.Step();

        go.SendMessage("OnTriggerEnter", other.characterController);
        go.SendMessage("OnTriggerEnter", Trigger("Rock"));
        // Neither the remote player's controller nor an untagged rock starts the fade.
        Assert.Equal(PlayState.Paused, limit.fade.state);
        go.SendMessage("OnTriggerEnter", pc.characterController);
        Assert.Equal(PlayState.Playing, limit.fade.state);
        Engine.Run(1.4f);
        // At 1.4 s the player has not been teleported yet.
        Assert.True(pc.transform.position.x < 10f);
        Engine.Run(0.2f);
        // By 1.6 s it is at the point, and its controller is enabled again.
        Assert.True(Vector3.Distance(pc.transform.position, limit.teleportPoint.transform.position) < 0.3f);
        Assert.True(pc.characterController.enabled);
        // The remote player stays at its spawn point.
        Assert.True(Vector3.Distance(other.transform.position, new Vector3(3f, 0f, 5f)) < 0.3f);
    }

    [Fact]
    public void MaintainHeightPushesTheBodyTowardItsHoverHeight()
    {
        var body = new GameObject("Body");
        body.AddComponent<Rigidbody>().useGravity = false;
        var height = body.AddComponent<CharacterMaintainHeight>();
        body.transform.position = new Vector3(0f, 0.5f, 0f);
        Engine.Run(2f);
        // The body settles at 1.38 from below and from above.
        Assert.Equal(1.38f, body.transform.position.y, 2);
        body.transform.position = new Vector3(0f, 3f, 0f);
        Engine.Run(2f);
        Assert.Equal(1.38f, body.transform.position.y, 2);
        height.inRelationTo = new GameObject("Raft").transform;
        height.inRelationTo.position = new Vector3(0f, 2f, 0f);
        Engine.Run(2f);
        // Relative to the Raft at y 2, the target becomes 3.38.
        Assert.Equal(3.38f, body.transform.position.y, 2);

        // Over ground, a hand that holds something keeps the height it had when it took hold.
        height.inRelationTo = null;
        new GameObject("Ground", typeof(BoxCollider)).layer = 8;
        // Only colliders on layer 8 count as ground for this mask.
        height.layerGround = 1 << 8;
        height.handPhysicsController = new GameObject("Hand").AddComponent<HandPhysicsController>();
        height.handPhysicsController.enabled = false;
        height.handPhysicsController.attached = true;
        body.transform.position = new Vector3(0f, 1f, 0f);
        Engine.Run(2f);
        // While attached is true, the body keeps y 1 instead of rising to 1.38.
        Assert.Equal(1f, body.transform.position.y, 1);
        height.handPhysicsController.attached = false;
        Engine.Run(2f);
        // After release, the body returns to 1.38.
        Assert.Equal(1.38f, body.transform.position.y, 2);
    }

    [Fact]
    public void RemotePlayerDiesWhenItsOwnerLeavesTheRoom()
    {
        var pc = Player();
        var other = Remote(out Player bob);
        // The owner's departure alone kills the remote, which goes limp, while the local player
        // stays alive.
        PhotonNetwork.Server.PlayerLeaves(bob);
        Engine.Step();
        Assert.True(other.dead);
        Assert.All(other.bones, b => Assert.False(b.isKinematic));
        Assert.False(pc.dead);
    }
}
