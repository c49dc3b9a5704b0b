/*
 * Checks interface pieces in the start's scene: the HUD log's length and timeout, the seat's view
 * and name plate, clicks with the free cursor, the interaction prompt, HideOnStart and the item id
 * ledger.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InterfaceTests : GameTest
{
    [Fact]
    public void HudLogShowsTheNewestMessagesForAMinute()
    {
        for (int i = 0; i < 22; i++) HUDLog.Log("message " + i);
        HUDLog.LogWarning("careful");
        Engine.Tick();
        var text = scene.hudLog.text.text;
        // After 23 lines, message 2 is gone, so the oldest lines are dropped; the warning comes
        // last, under its own tag.
        Assert.DoesNotContain("message 2\n", text);
        Assert.Contains("[Log]", text);
        Assert.EndsWith("]: careful\n", text);
        Assert.Contains("[Warning]", text);
        // 61 seconds at 60 frames a second, as in GameTest's start-up; the text is hidden once the
        // minute is up.
        Engine.Tick(60 * 61);
        Assert.False(scene.hudLog.text.enabled);
    }

    [Fact]
    public void SeatTakesTheViewSoTheOwnNamePlateShows()
    {
        var plate = player.GetComponentInChildren<NamePlate>();
        // The own name plate stays hidden until the seat takes over the view.
        Assert.False(plate.nameText.enabled);
        StandBefore(scene.droneBaySeat);
        Tap("Select", 3);
        Assert.True(plate.nameText.enabled);
        Assert.Equal(SessionInfo.MyName, plate.nameText.text);
        Assert.False(scene.hotbar.content.gameObject.activeSelf);
        var seated = player.transform.position;
        // While seated, move input leaves the player where they are.
        Hold("Move", new Vector2(0, 1), 30);
        Assert.True(Vector3.Distance(seated, player.transform.position) < 0.01f);

        Tap("Leave");
        Assert.False(plate.nameText.enabled);
        Assert.True(scene.hotbar.content.gameObject.activeSelf);
    }

    [Fact]
    public void ButtonsAnswerAClickOfTheFreeCursor()
    {
        object selected = null, toggled = null;
        scene.button.onSelect = d => selected = d;
        scene.button.data = "play";
        scene.toggleButton.onSelect = d => toggled = d;
        scene.toggleButton.data = "toggle";
        Action("AltCursor").Press();
        Action("Point").Set(scene.button.transform.position);
        Engine.Tick(2);
        // The click is not reported one frame after Select, but it is 15 frames later.
        Tap("Select", 1);
        Assert.Null(selected);
        Engine.Tick(15);
        Assert.Equal("play", selected);

        Action("Point").Set(scene.toggleButton.transform.position);
        Engine.Tick(2);
        Tap("Select", 15);
        Assert.Equal("toggle", toggled);
        // A toggled button's edge turns 80% green at full alpha.
        Assert.True((Color.green * 0.8f).WithA(1) == scene.toggleButton.transform.Find("Edge").GetComponent<UnityEngine.UI.Image>().color);
        Action("AltCursor").Release();
        Engine.Tick(2);
        toggled = null;
        // With AltCursor released, Select no longer reaches the buttons.
        Tap("Select");
        Assert.Null(toggled);
    }

    [Fact]
    public void PromptShowsWhatThePlayerPointsAt()
    {
        Assert.Equal("", Prompt);
        StandBefore(scene.itemBox);
        Assert.Equal("Pickup 20x Scrap", Prompt);
        Action("Modifier").Press();
        Engine.Tick(2);
        // Holding Modifier lowers the pickup to one item.
        Assert.Equal("Pickup 1x Scrap", Prompt);
        Action("Modifier").Release();
        StandBefore(scene.droneBaySeat);
        Assert.Equal("Sit", Prompt);
        // Two units back from the seat nothing is in reach, and the prompt clears.
        player.TeleportTo(Scene.StandBefore(scene.droneBaySeat) + Vector3.back * 2);
        Engine.Tick(3);
        Assert.Equal("", Prompt);
    }

    [Fact]
    public void HideOnStartHidesItsRenderers()
    {
        Assert.False(scene.hiddenMarker.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void LedgerFindsTheAssetOfAnItemId()
    {
        var ledger = Assert.Single(Resources.LoadAll<ItemIdLedger>("ItemIdLedger"));
        // Id 3 is the OxygenTank asset and an unknown id gives null; each entry's asset name
        // matches the definition loaded for its id.
        Assert.Equal("OxygenTank", ledger.FindById(3)?.assetName);
        Assert.Null(ledger.FindById(99));
        Assert.All(ledger.Entries, e => Assert.Equal(e.assetName, ItemDefinition.definitions[e.id].name));
    }
}
