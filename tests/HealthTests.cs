/*
 * Stands the player in the spikes to check three things: a hitbox hurts once per invulnerability
 * window, each hitbox keeps its own window, and the health bar's colour follows hp.
 */
using UnityEngine;
using Xunit;

public class HealthTests : GameTest
{
    Health Health => player.GetComponent<Health>();

    [Fact]
    public void HitboxesHurtOncePerInvulnerabilityWindowUntilDeath()
    {
        var full = scene.healthUI.img.color;
        Assert.Equal(Color.green.RGB(), full.RGB());
        player.TeleportTo(scene.spikes.transform.position);
        Engine.Tick(10);
        Assert.Equal(9, Health.hp.Value);
        // The first hit lands within 10 frames; there is none more by frame 50, and one by frame
        // 80.
        Engine.Tick(40);
        Assert.Equal(9, Health.hp.Value);
        Engine.Tick(30);
        Assert.Equal(8, Health.hp.Value);
        // 8 of 10 hp sets the colour 0.8 of the way from red to green.
        Assert.Equal(Color.Lerp(Color.red, Color.green, 0.8f).RGB(), scene.healthUI.img.color.RGB());

        // A second hitbox has its own window.
        var blade = Object.Instantiate(scene.spikes.gameObject, scene.spikes.transform.position, Quaternion.identity);
        Engine.Tick(10);
        Assert.Equal(7, Health.hp.Value);
        Object.Destroy(blade);

        player.TeleportTo(Vector3.zero);
        // TakeHit shows on the next frame and stops at 0.
        Health.TakeHit(100);
        Assert.Equal(7, Health.hp.Value);
        Engine.Tick(1);
        Assert.Equal(0, Health.hp.Value);
        Assert.Equal(Color.red.RGB(), scene.healthUI.img.color.RGB());
    }
}
