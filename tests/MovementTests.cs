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
        Assert.InRange(player.transform.position.z - walked.z, 2.8f, 3.2f);

        player.TeleportTo(new Vector3(0, 3, 0));
        Engine.Tick(120);
        Assert.InRange(player.transform.position.y, 0f, 0.05f);

        player.TeleportTo(scene.ladder.transform.position + Vector3.down * 1.9f);
        Hold("Look", new Vector2(0, 600), 1);
        var before = player.transform.position.y;
        Hold("Move", new Vector2(0, 1), 60);
        Assert.True(player.transform.position.y > before + 0.5f);
    }
}
