/*
 * Drives the room's interactive pieces through the local player's input: standing before a piece,
 * checking the offered prompt and tapping Select, then ticking the engine and reading item slots,
 * networked values, transforms, audio and particles. Use ties the prompt check to the tap, so a
 * step fails where the offered action is wrong. DroppedAt finds items by a downward raycast at a
 * spot, which is how the microwave's outputs are seen. Two tests call Scene.Build again, one to
 * check smoke in a fresh scene and one to set up two players with the other body spawned first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The pieces of the room: the printer, the gunner seat, the drone bay, the cabinet, the rock and the prototypes.</summary>
public class WorldTests : GameTest
{
    /// <summary>
    /// Pointer position used wherever a piece is grabbed or aimed at with the cursor freed.
    /// </summary>
    static readonly Vector2 ScreenCentre = new Vector2(960, 540);

    /// <summary>Stands before the piece, checks the offered action and takes it.</summary>
    void Use(Component piece, string prompt)
    {
        StandBefore(piece);
        // A mismatched prompt fails here, before the tap can trigger some other action.
        Assert.Equal(prompt, Prompt);
        Tap("Select");
    }

    /// <summary>The dropped items lying at a spot.</summary>
    static List<DroppedItemBehavior> DroppedAt(Transform spot)
    {
        var hits = new RaycastHit[100];
        // The ray starts 3 m above the spot and runs 5 m down, reaching 2 m below it; trigger
        // colliders count, and at most 100 hits are read.
        int n = Physics.RaycastNonAlloc(new Ray(spot.position + Vector3.up * 3, Vector3.down), hits, 5, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
        // Hits whose collider has no DroppedItemBehavior are left out.
        return hits.Take(n).Select(h => h.collider.GetComponent<DroppedItemBehavior>()).Where(d => d != null).ToList();
    }

    [Fact]
    public void MicrowavePrintsTheCardsItemFromGroundScrap()
    {
        var microwave = scene.microwave;
        var ingredients = microwave.GetComponentInChildren<MicrowaveIngredientsBehavior>();
        var grinder = microwave.GetComponentInChildren<MicrowaveDepositInteractor>();
        GiveItem(32, 3);
        Tap("Hotbar2");
        Use(microwave.blueprintSlot, "Insert Blueprint: Oxygen Tank");
        Assert.Equal(32, microwave.blueprintSlot[0]?.id);
        Use(scene.itemBox, "Pickup 20x Scrap");
        Use(grinder, "Grind 2x Scrap");
        // Grinding moves 2 of the 20 picked-up scrap into the ingredients slot, leaving 18 in the
        // first hotbar slot.
        Assert.Equal(2, ingredients.ingredients[0]?.count);
        Assert.Equal(18, HotbarItem(0)?.count);

        // Without the card nothing is asked for: the ground scrap is excess and drops out.
        Use(microwave.blueprintSlot, "Take Blueprint: Oxygen Tank");
        Engine.Tick(3);
        Assert.Null(ingredients.ingredients[0]);
        var excess = Assert.Single(DroppedAt(ingredients.dropLocation));
        // The ejected stack is item 1 with the ground count of 2.
        Assert.Equal((1, 2), (excess.item.Value.id, excess.item.Value.count));

        Tap("Hotbar3");
        Use(microwave.blueprintSlot, "Insert Blueprint: Oxygen Tank");
        Tap("Hotbar2");
        Use(grinder, "Grind 2x Scrap");
        Use(microwave.microwaveButton, "Start Cookin");
        Assert.True(microwave.isPrinting.Value);
        Engine.Tick(60 * 20);
        // Nothing comes out after 1200 ticks and one item after 180 more, so printing ends between
        // 20 and 23 seconds at 60 ticks a second.
        Assert.Empty(DroppedAt(microwave.printOutputSpot));
        Engine.Tick(60 * 3);
        var printed = Assert.Single(DroppedAt(microwave.printOutputSpot));
        Assert.Equal(3, printed.item.Value.id);
        // Printing uses up both the blueprint and the ingredients.
        Assert.Null(microwave.blueprintSlot[0]);
        Assert.Null(ingredients.ingredients[0]);

        Engine.Tick(60 * 5);
        // Five seconds after printing the door stands open at 120 degrees; Close Door returns it
        // to 0 and clears isPrinting.
        Assert.Equal(120, microwave.door.localEulerAngles.y, 0.01f);
        Use(microwave.resetButton, "Close Door");
        Assert.False(microwave.isPrinting.Value);
        Assert.Equal(0, microwave.door.localEulerAngles.y, 0.01f);
    }

    [Fact]
    public void GunnerSeatAimsAndShootsItsAmmo()
    {
        var seat = scene.gunnerSeat;
        var gun = scene.gun;
        var barrel = gun.transform.Find("Barrel");
        Use(seat, "Sit");
        Assert.Same(seat, Seat.MySeat());
        // Sitting puts the scene camera at the gun's control point.
        Assert.Equal(gun.camControlPoint.transform.position, scene.camera.transform.position);

        // No ammo: the trigger only clicks.
        Tap("Select", 30);
        // Without ammo, the seat's trigger source plays while the gun's own AudioSource stays
        // silent and the manager holds no smoke puff.
        Assert.True(seat.triggerAudio.isPlaying);
        Assert.False(gun.GetComponent<AudioSource>().isPlaying);
        Assert.Empty(SmokeParticleManager.instance.GetComponentsInChildren<SmokeParticle>());
        Tap("Leave");
        Assert.Null(Seat.MySeat());

        GiveItem(7);
        Tap("Hotbar2");
        Use(seat.ammoContainer, "Insert Ammo Box");
        Use(seat, "Sit");
        Tap("Select", 30);
        // With the ammo box (item 7) loaded, the same 30 ticks leave its durability at 0.95, turn
        // the target and put one puff within 1.5 m of it.
        Assert.Equal(0.95f, seat.ammoContainer[0].durability, 0.001f);
        Assert.NotEqual(0, scene.shootableTarget.transform.localEulerAngles.y, 0.1f);
        var smoke = Assert.Single(SmokeParticleManager.instance.GetComponentsInChildren<SmokeParticle>());
        Assert.InRange(Vector3.Distance(smoke.transform.position, scene.shootableTarget.transform.position), 0, 1.5f);

        Hold("Look", new Vector2(100, 100), 2);
        Assert.NotEqual(0, gun.transform.localEulerAngles.y, 1f);
        // Two ticks of (100, 100) at 0.1 degree per unit pitch the barrel up 20 degrees, so its
        // forward y is sin 20°, and turn the gun off 0 yaw.
        Assert.Equal(Mathf.Sin(20 * Mathf.Deg2Rad), barrel.forward.y, 0.01f);

        // Left and sat at again, the barrel keeps its elevation.
        Tap("Leave");
        Use(seat, "Sit");
        Assert.Equal(Mathf.Sin(20 * Mathf.Deg2Rad), barrel.forward.y, 0.01f);

        // The faded puff went back to the pool; in a scene loaded afresh, smoke still comes.
        Engine.Tick(60 * 3);
        Scene.Build();
        Assert.True(SmokeParticleManager.Create(Vector3.zero, Vector3.up));
    }

    [Fact]
    public void DroneBayHandsOutADroneThatFlies()
    {
        Use(scene.droneBaySeat, "Sit");
        // Sitting moves the camera to the bay's position and offers Control Drone.
        Assert.Equal(scene.droneBay.transform.position, scene.camera.transform.position);
        Assert.Equal("Control Drone", Prompt);
        // Asked for as the player stands up, the drone still comes once the view has left the bay.
        Tap("Leave", 0);
        Tap("Select", 28);
        // The drone is found as the only registered body with drone movement; it starts with no
        // owner while the dome opens to 60 to 80 degrees, and passes to the player within 40 more
        // ticks.
        var drone = Assert.Single(PControllerManager.ALL_PLAYER_BODIES, b => b.GetComponent<PC_Drone_Movement>() != null);
        Assert.False(drone.Owner.IsValid);
        Assert.InRange(scene.droneBay.dome1.localEulerAngles.x, 60, 80);
        Engine.Tick(40);
        Assert.Equal(player.Owner, drone.Owner);

        var before = drone.transform.position;
        Hold("Move", new Vector2(0, 1), 60);
        // 60 ticks of forward move the drone about 2 m, twice the player's walking distance over
        // the same hold.
        Assert.InRange(drone.transform.position.z - before.z, 1.8f, 2.2f);

        // Looking 90 degrees right turns the drone, so forward is now along x.
        Hold("Look", new Vector2(900, 0), 1);
        before = drone.transform.position;
        Hold("Move", new Vector2(0, 1), 60);
        Assert.InRange(drone.transform.position.x - before.x, 1.8f, 2.2f);
        Assert.InRange(drone.transform.position.z - before.z, -0.2f, 0.2f);
    }

    [Fact]
    public void PlugGoesIntoAFreeSocket()
    {
        var cabinet = scene.cabinet;
        StandBefore(cabinet.plugB);
        // AltCursor frees the cursor so Point can place it at the screen centre over the plug.
        Action("AltCursor").Press();
        Action("Point").Set(ScreenCentre);
        Engine.Tick(2);
        Assert.Equal("Grab", Prompt);
        Action("Select").Press();
        Engine.Tick(2);
        Assert.Same(cabinet.plugB.GetComponent<DragInteractable>(), Inv.HeldDraggable);

        // The resting hand is 0.3 m right, 1.2 m up and 0.45 m ahead of the feet.
        player.TeleportTo(cabinet.socketA.transform.position - new Vector3(0.3f, 1.15f, 0.45f));
        Engine.Tick(3);
        Action("Select").Release();
        Action("AltCursor").Release();
        Engine.Tick(30);
        Assert.Null(Inv.HeldDraggable);
        // Within 30 ticks of release the plug sits in socket 1, less than 1 mm from socket A's
        // position.
        Assert.Equal(1, cabinet.plugB.socket.Value);
        Assert.True(Vector3.Distance(cabinet.socketA.transform.position, cabinet.plugB.transform.position) < 0.001f);
    }

    [Fact]
    public void AnotherPlayersLaserDotInTheEyesDazzles()
    {
        // Another body first, so the local body's LatePerform runs last in a frame.
        var world = Scene.Build();
        world.StartHost();
        var other = world.SpawnPlayer(null);
        var me = world.SpawnPlayer();
        Engine.Tick(120);
        other.TeleportTo(new Vector3(0, 0.05f, 0));
        // Turned 180 degrees, the other body faces back along z toward the local body placed 3 m
        // away.
        other.transform.rotation = Quaternion.Euler(0, 180, 0);
        me.TeleportTo(new Vector3(0, 0.05f, -3));
        Engine.Tick(3);

        // My dot on the other player's face lands in their eye area.
        var myPing = me.GetComponent<PController_Ping>();
        Action("Ping").Press();
        Engine.Tick(3);
        Assert.True(myPing.laserDot.GetComponent<MeshRenderer>().enabled);
        // The dot's world position is taken into the other eye area's local space; all three
        // coordinates under 1 put it inside the box the eye area spans from -1 to 1.
        var inOtherEyes = other.GetComponent<PController_Ping>().eyeArea.worldToLocalMatrix.MultiplyPoint(myPing.laserDot.transform.position);
        Assert.True(Mathf.Max(Mathf.Abs(inOtherEyes.x), Mathf.Abs(inOtherEyes.y), Mathf.Abs(inOtherEyes.z)) < 1, $"the dot is at {inOtherEyes} in the eye area");
        Action("Ping").Release();

        var blinder = world.laserBlinder.GetComponent<UnityEngine.UI.RawImage>();
        var otherPing = other.GetComponent<PController_Ping>();
        otherPing.isPinging.Value = true;
        // With pinging forced on the other body, its proxy dot 3 m above the local player must
        // leave the blinder off, and on the local eye area must turn it on.
        otherPing.proxy.Value.transform.position = me.transform.position + Vector3.up * 3;
        Engine.Tick(3);
        Assert.False(blinder.enabled);
        otherPing.proxy.Value.transform.position = myPing.eyeArea.position;
        Engine.Tick(3);
        Assert.True(blinder.enabled);
        Assert.Equal((1f, 0f, 0f), (blinder.color.r, blinder.color.g, blinder.color.b));
        // The blinder is pure red with a partial alpha between 0.05 and 0.5.
        Assert.InRange(blinder.color.a, 0.05f, 0.5f);
    }

    [Fact]
    public void OpenMouthButtonOpensTheMouth()
    {
        var mouth = player.GetComponent<PController_MouthAnimator>().mouthProxy.Value.transform;
        Assert.Equal(0, mouth.localEulerAngles.x, 0.01f);
        Action("OpenMouth").Press();
        Engine.Tick(60);
        // Holding OpenMouth for 60 ticks turns the mouth proxy from 0 to 60 degrees about x.
        Assert.Equal(60, mouth.localEulerAngles.x, 0.01f);
    }

    [Fact]
    public void ChargedDrillReleasedAtTheRockHitsIt()
    {
        var log = new List<string>();
        // Messages are collected only around the charge and release; removing the handler in
        // finally keeps a failing step from leaving it attached.
        Application.LogCallback record = (message, _, _) => log.Add(message);
        GiveItem(6);
        Tap("Hotbar2");
        StandBefore(scene.rock);
        Action("ADS").Press();
        Action("Point").Set(ScreenCentre);
        Engine.Tick(2);
        // ADS frees the cursor so Point can aim at the rock at the screen centre.
        Assert.NotEqual(CursorLockMode.Locked, Cursor.lockState);
        Application.logMessageReceived += record;
        try
        {
            Action("Select").Press();
            Engine.Tick(40);
            Action("Select").Release();
            Engine.Tick(2);
        }
        finally
        {
            Application.logMessageReceived -= record;
        }
        Assert.Contains("YOU HIT A ROCK!!! OMG!!!!!!", log);

        // At the screen's right edge the drill turns the player about 400 degrees a second.
        Action("Point").Set(new Vector2(Screen.width - 1, Screen.height / 2f));
        // One tick lets the turn begin before the yaw is sampled; the next 3 ticks must turn 95 to
        // 100 percent of 400 degrees times 3 frames, and adding 360 before % 360 keeps a wrap past
        // 0 positive.
        Engine.Tick();
        var yaw = player.transform.eulerAngles.y;
        Engine.Tick(3);
        Assert.InRange((player.transform.eulerAngles.y - yaw + 360) % 360, 400 * 3 * Time.deltaTime * 0.95f, 400 * 3 * Time.deltaTime);

        // Put away, the drill stops whirring.
        var whirring = player.handSync.rightArmTransforms[2].GetComponents<AudioSource>().Single(a => a.loop);
        Assert.True(whirring.isPlaying);
        Tap("Hotbar1");
        Assert.False(whirring.isPlaying);
    }

    [Fact]
    public void MineableRingSpawnsEightSpacedTargetsOnItsRim()
    {
        var ring = scene.mineableRing.transform;
        var targets = ring.GetComponentsInChildren<MeshRenderer>().Select(r => r.transform.position).ToList();
        Assert.Equal(8, targets.Count);
        // Eight renderers, each 1.5 m from the ring's centre within 1 mm.
        Assert.All(targets, t => Assert.Equal(1.5f, Vector3.Distance(t, ring.position), 0.001f));
        // The rule: no two targets closer than minDist (0.1 m).
        for (int i = 0; i < targets.Count; i++)
            for (int j = i + 1; j < targets.Count; j++)
                Assert.True(Vector3.Distance(targets[i], targets[j]) >= 0.1f, $"targets {i} and {j} are closer than 0.1 m");
    }

    [Fact]
    public void ShipWeaponTurnsAndElevatesWithinItsLimits()
    {
        var weapon = scene.shipWeapon.transform;
        var gun = weapon.Find("Gun1");
        // Holding (2, 1) for 30 ticks turns the mount to 45 degrees and pitches Gun1 to 157.5,
        // midway between the 90 and 225 that 60 ticks of up and down look reach below.
        Hold("Look", new Vector2(2, 1), 30);
        Assert.Equal(45, weapon.localEulerAngles.y, 0.1f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(157.5f, 45, 0), gun.rotation) < 0.1f);
        Hold("Look", new Vector2(0, 10), 60);
        Assert.True(Quaternion.Angle(Quaternion.Euler(90, 45, 0), gun.rotation) < 0.1f);
        Hold("Look", new Vector2(0, -10), 60);
        Assert.True(Quaternion.Angle(Quaternion.Euler(225, 45, 0), gun.rotation) < 0.1f);
    }
}
