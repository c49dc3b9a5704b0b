/*
 * Plays the local player through movement in the built test scene by driving input actions and
 * engine ticks, then reading back transforms and synced state. Tests teleport the player where a
 * case needs a fresh spot and check positions within ranges, so speeds and angles are pinned only
 * as tightly as those ranges allow. The look test fixes the input rate the other look-based steps
 * depend on. The last test also spawns a parent NetworkObject with two sub children to check the
 * ids the server assigns.
 */
using System.Linq;
using FishNet;
using FishNet.Object;
using UnityEngine;
using Xunit;

public class MovementTests : GameTest
{
    [Fact]
    public void WalksRunsFallsAndClimbs()
    {
        var start = player.transform.position;
        Assert.InRange(start.y, 0f, 0.05f);
        Hold("Move", new Vector2(0, 1), 60);
        var walked = player.transform.position;
        Assert.InRange(walked.z - start.z, 0.9f, 1.1f);
        Action("Sprint").Press();
        Hold("Move", new Vector2(0, 1), 60);
        Action("Sprint").Release();
        // The same 60-tick hold with Sprint pressed must cover about 3 m, roughly three times the
        // 1 m walked above.
        Assert.InRange(player.transform.position.z - walked.z, 2.8f, 3.2f);

        player.TeleportTo(new Vector3(0, 3, 0));
        Engine.Tick(120);
        // 120 ticks from 3 m up must be enough to fall and land back at ground height.
        Assert.InRange(player.transform.position.y, 0f, 0.05f);

        player.TeleportTo(scene.ladder.transform.position + Vector3.down * 1.9f);
        // At the look test's rate of 0.1 degree per unit, 600 units pitch the view up 60 degrees
        // before walking at the ladder from 1.9 m below its origin.
        Hold("Look", new Vector2(0, 600), 1);
        var before = player.transform.position.y;
        Hold("Move", new Vector2(0, 1), 60);
        Assert.True(player.transform.position.y > before + 0.5f);
    }

    [Fact]
    public void SwimsOutsideAir()
    {
        player.TeleportTo(new Vector3(30, 0.05f, 0));
        Engine.Tick(60);
        Assert.True(player.waterPhysics.inWater);
        Assert.True(player.animator.GetBool("Swimming"));
        Assert.Equal(0.05f, player.transform.position.y, 0.01f);
        Hold("Move", new Vector2(0, 1), 90);
        // Forward input in the water moves only 0.2 to 0.6 m in 90 ticks, against 1 m in 60 ticks
        // of walking, and the height held above stays at 0.05 m.
        Assert.InRange(player.transform.position.z, 0.2f, 0.6f);
    }

    [Fact]
    public void LooksAroundWithTheHeadTiltSynced()
    {
        Hold("Look", new Vector2(300, 0), 1);
        // 300 units of yaw give 30 degrees, so one look unit is 0.1 degree.
        Assert.Equal(30, player.transform.eulerAngles.y, 0.01f);
        Hold("Look", new Vector2(0, 200), 1);
        // 200 units up give 340, that is -20 degrees of camera pitch; the synced head below takes
        // half of it, 350 or -10.
        Assert.Equal(340, player.headCameraPoint.transform.eulerAngles.x, 0.01f);
        var head = player.GetComponent<PController_PlayerHeadTiltSync>();
        Assert.Equal(350, head.headTransform.localEulerAngles.x, 0.01f);
        // The networked head proxy must match the head's world rotation exactly.
        Assert.Equal(head.headTransform.rotation, head.headProxy.Value.transform.rotation);
        Hold("Look", new Vector2(0, 2000), 1);
        // 2000 more units would reach -220 degrees, but the pitch stops at 271, that is -89.
        Assert.Equal(271, player.headCameraPoint.transform.eulerAngles.x, 0.01f);
    }

    [Fact]
    public void RidesAMovingSub()
    {
        var start = player.transform.position;
        var offset = start - scene.sub.transform.position;
        for (int i = 0; i < 60; i++)
        {
            // 60 steps of (0.05, 0, 0.02) move the sub (3, 0, 1.2) in all, the shift the synced
            // world position is checked against below.
            scene.sub.transform.position += new Vector3(0.05f, 0, 0.02f);
            Engine.Tick();
        }
        // Riding the sub sets the position sync's parent to the sub's network id.
        Assert.Equal(scene.sub.id.Value, player.posSync.ParentSubId);
        Assert.True(Vector3.Distance(offset, player.transform.position - scene.sub.transform.position) < 0.02f);
        Assert.True(Vector3.Distance(start + new Vector3(3, 0, 1.2f), player.posSync.proxy.Value.WorldPos) < 0.02f);

        // Subs spawned together get the server's next ids.
        var pair = new GameObject("Subs");
        pair.AddComponent<NetworkObject>();
        var subs = new[] { "SubA", "SubB" }.Select(n =>
        {
            var go = new GameObject(n);
            go.transform.SetParent(pair.transform);
            go.AddComponent<NetworkObject>();
            return go.AddComponent<SubBehaviour>();
        }).ToArray();
        InstanceFinder.ServerManager.Spawn(pair);
        // SubA, created first, must get the scene sub's id plus one and SubB plus two, so the ids
        // follow child order.
        Assert.Equal(new[] { scene.sub.id.Value + 1, scene.sub.id.Value + 2 }, subs.Select(s => s.id.Value));
    }
}
