/*
 * Plays the teleporter and the debug menu through input taps and clicks on GUI labels. It checks
 * what each click changes: position, health, hotbar, settings, head rendering, the page shown and
 * the cursor lock.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugMenuTests : GameTest
{
    [Fact]
    public void TeleportsByInteractorAndByDebugMenu()
    {
        // The teleporter moves the player to the TeleportSpot; the five frames after the tap let
        // the move finish.
        StandBefore(scene.teleporter);
        Assert.Equal("Teleport", Prompt);
        Tap("Select", 5);
        Assert.True(Vector3.Distance(scene.teleportSpot.transform.position, player.transform.position) < 0.1f);

        StandBefore(scene.crate);
        Tap("DebugMenu");
        // With the menu open, a Spot or Sub button moves the player onto that object.
        GUI.Click("Spot: TeleportSpot");
        Engine.Tick(5);
        Assert.True(Vector3.Distance(scene.teleportSpot.transform.position, player.transform.position) < 0.1f);
        GUI.Click($"Sub: {scene.sub.id.Value} Sub");
        Engine.Tick(5);
        Assert.True(Vector3.Distance(scene.sub.transform.position, player.transform.position) < 0.1f);
    }

    [Fact]
    public void DebugMenuShowsAndChangesTheGame()
    {
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Tap("DebugMenu");
        Assert.True(DebugMenu.ShowDebugMenu);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Contains("HP: 10", GUI.Shown);
        Assert.Contains($"Time.frameCount={Time.frameCount}", GUI.Shown);
        Assert.Contains("LTM.activeLevelId: 0", GUI.Shown);

        var health = player.GetComponent<Health>();
        GUI.Click("Damage");
        Engine.Tick(3);
        Assert.Equal(9, health.hp.Value);
        // The Set button shows only once a value is typed into the hp field.
        Assert.DoesNotContain("Set", GUI.Shown);
        GUI.Type("Set hp:", "4");
        Engine.Tick();
        GUI.Click("Set");
        Engine.Tick(3);
        Assert.Equal(4, health.hp.Value);
        GUI.Click("Heal");
        Engine.Tick(3);
        // Heal restores the full 10, not just the last hit.
        Assert.Equal(10, health.hp.Value);

        GUI.Type("Id:", "5");
        Engine.Tick();
        GUI.Click("Suit");
        Engine.Tick(3);
        // The Suit button spawns the typed id, 5, into hotbar slot 0.
        Assert.Equal(5, Inv.hotbar[0]?.id);

        var head = player.GetComponent<PController_HideMyHead>().headRenderers[0];
        Assert.False(head.enabled);
        GUI.Click("Never Hide Head");
        Engine.Tick(2);
        // The setting is stored as the string true and turns the hidden head renderers back on.
        Assert.Equal("true", SettingsManager.Get<string>("debug_neverhidehead", "false"));
        Assert.True(head.enabled);

        Assert.Contains("0: Sub", GUI.Shown);
        // The pages wrap: two presses of > go from Sub to Network and back.
        GUI.Click(">");
        Engine.Tick(2);
        Assert.Contains("1: Network", GUI.Shown);
        GUI.Click(">");
        Engine.Tick(2);
        Assert.Contains("0: Sub", GUI.Shown);

        // Closing the menu clears the GUI and locks the cursor again.
        Tap("DebugMenu");
        Assert.Empty(GUI.Shown);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }
}
