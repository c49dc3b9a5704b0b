/*
 * Plays inventory jobs through input in the start's scene: hotbar selection, dragging and
 * dropping, hotkey moves into equipment, world pickups, the crate, trashcan, item box and charger,
 * and breathing from a worn tank. Items come in through GiveItem, which fills the first open
 * hotbar slot, or through spawn actions. UI slots are found by combined index: 0 is the hand and 1
 * to 5 are hotbar slots 0 to 4. So hotkey HotbarN selects combined slot N − 1, and HotbarItem(i)
 * is combined slot i + 1.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The inventory jobs, played through the start's scene.</summary>
public class InventoryTests : GameTest
{
    const int Scrap = 1, Battery = 2, Tank = 3, Helmet = 4;
    /// <summary>
    /// HeadSlot is equipment slot 0 in the combined index; 1000 + 100 × 6 = 1600 is slot 0 inside
    /// it, the helmet's tank slot.
    /// </summary>
    const int HeadSlot = 6, HelmetTankSlot = 1000 + 100 * HeadSlot;
    /// <summary>
    /// Screen point where the drag test lets go to drop the item into the world.
    /// </summary>
    static readonly Vector2 DropZone = new Vector2(960, 700);

    [Fact]
    public void DrownsWithoutAirAndBreathesFromAnEquippedTank()
    {
        var health = player.GetComponent<Health>();
        var sea = new Vector3(30, 0.05f, 0);
        player.TeleportTo(sea);
        Engine.Tick(300); // a hit after 2 s and after 4 s
        Assert.Equal(8, health.hp.Value);

        player.TeleportTo(scene.spawnPoint);
        GiveItem(Helmet);
        // The helmet lands in hotbar slot 0, hotkey Hotbar2, and goes to the head; the tank then
        // takes the freed slot 0 and goes into the helmet.
        MoveWithHotkey("Hotbar2", HeadSlot);
        GiveItem(Tank);
        MoveWithHotkey("Hotbar2", HelmetTankSlot);
        player.TeleportTo(sea);
        Engine.Tick(300);
        // With the tank, 5 more seconds in the sea cost no hp; 5 of its 60 seconds leave about
        // 0.917.
        Assert.Equal(8, health.hp.Value);
        Assert.InRange(Inv.equipment[0].container[0].durability, 0.9f, 0.93f); // a full tank lasts 60 s
    }

    [Fact]
    public void HotbarSelectsByHotkeyAndScrollAndShowsItsSlots()
    {
        // The half-charged battery takes hotbar slot 0 (combined 1) and the scrap slot 1 (combined
        // 2).
        GiveItem(Battery, 0.5f);
        GiveItem(Scrap);
        var name = scene.hotbar.selectionNameText;
        Tap("Hotbar2");
        Assert.Equal((1, "Battery"), (Inv.SelectedHotbarSlot, name.text));
        Assert.True(Slot(1).handOverlay.enabled, "the selected slot's item is in the hand");
        Assert.False(Slot(2).handOverlay.enabled);
        // One scroll step up moves the selection from 1 to 2.
        Hold("Zoom", new Vector2(0, 1), 1);
        Engine.Tick();
        Assert.Equal((2, "Scrap"), (Inv.SelectedHotbarSlot, name.text));
        Hold("Zoom", new Vector2(0, -1), 3); // down past the hand slot wraps to the last hotbar slot
        Engine.Tick();
        // Slot 5 is empty, so the name text is blank.
        Assert.Equal((5, ""), (Inv.SelectedHotbarSlot, name.text));
        Tap("Hotbar1");
        Assert.Equal((0, 1f), (Inv.SelectedHotbarSlot, name.color.a));
        // The name fades: full alpha on selecting, none after 210 frames, 3.5 s.
        Engine.Tick(210);
        Assert.Equal(0f, name.color.a);

        Assert.True(Slot(1).durability.enabled);
        // The battery at 0.5 shows a bar 24 wide; scrap shows no durability bar.
        Assert.Equal(24, Slot(1).durability.rectTransform.sizeDelta.x);
        Assert.False(Slot(2).durability.enabled);
        // Equipment slots carry their restriction sprite, shown while the slot is empty; a hotbar
        // slot shows none.
        Assert.Equal("HeadSlot", Slot(HeadSlot).restrictionSprite.sprite.name);
        Assert.Equal("SuitSlot", Slot(HeadSlot + 1).restrictionSprite.sprite.name);
        Assert.True(Slot(HeadSlot + 1).restrictionSprite.enabled);
        Assert.False(Slot(1).restrictionSprite.enabled);

        GiveItem(Helmet);
        // The helmet sits in hotbar slot 2, combined 3, so Hotbar4 moves it to the head.
        MoveWithHotkey("Hotbar4", HeadSlot);
        Assert.Null(HotbarItem(2));
        Assert.Equal(Helmet, Inv.equipment[0].id);
        // Once a helmet is worn its tank slot appears, straight above the head slot.
        var nested = SlotPosition(HelmetTankSlot);
        Assert.Equal(SlotPosition(HeadSlot).x, nested.x);
        Assert.True(nested.y > SlotPosition(HeadSlot).y);
    }

    [Fact]
    public void DragsAnItemToAnotherSlotAndDropsItIntoTheWorld()
    {
        GiveItem(Scrap);
        Action("AltCursor").Press();
        // Combined 1 is hotbar slot 0 and combined 3 is hotbar slot 2.
        Drag(1, SlotPosition(3));
        Assert.Null(HotbarItem(0));
        Assert.Equal(Scrap, HotbarItem(2).id);

        Drag(3, DropZone);
        Assert.Null(HotbarItem(2));
        // A dropped item appears one unit ahead of the player and half a unit up.
        var inFront = player.transform.position + player.transform.forward + Vector3.up * 0.5f;
        var dropped = DroppedAt(inFront);
        Assert.Equal(Scrap, dropped.item.Value.id);
        Assert.True((dropped.transform.position - inFront).magnitude < 0.01f);
    }

    [Fact]
    public void PicksUpADroppedItemIntoTheSelectedSlot()
    {
        var spot = scene.spawnPoint + new Vector3(0, 0, 2);
        // With a drop point and no destination, the spawn puts the stack into the world, two units
        // ahead of the spawn point.
        ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
        {
            sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
            sourceItem = new Item { id = Scrap, count = 3, durability = 1 },
            dropWp = spot,
        });
        Tap("Hotbar3");
        // Selects hotbar slot 1 and turns the view down onto the item.
        Hold("Look", new Vector2(0, -290), 1);
        Engine.Tick(2);
        Assert.Equal("Get Scrap", Prompt);
        Tap("Select");
        // All 3 go into the selected slot.
        Assert.Equal(3, HotbarItem(1).count);
        Assert.Null(DroppedAt(spot));
        Assert.Equal("", Prompt);
    }

    [Fact]
    public void CratePutsOnlyWhatFitsAndGivesItBack()
    {
        SpawnInHotbar(0, Scrap, 15);
        SpawnInHotbar(1, Scrap, 10);
        StandBefore(scene.crate);
        Tap("Hotbar2");
        // Hotbar2 selects hotbar slot 0, which holds the 15.
        Assert.Equal("Put 15x Scrap", Prompt);
        Tap("Select");
        Assert.Null(HotbarItem(0));
        Tap("Hotbar3");
        Tap("Select"); // only 5 of these 10 fit
        Assert.Equal(5, HotbarItem(1).count);
        // The crate holds a single stack of 20.
        Assert.Equal(("20 / 20", "Scrap"), (scene.crate.textCount.text, scene.crate.textName.text));

        Tap("Hotbar1");
        // With the empty hand selected, Select takes the whole stack into the hands.
        Assert.Equal("Take Scrap", Prompt);
        Tap("Select");
        Assert.Equal(20, Inv.hands[0].count);
        Assert.Null(scene.crate.containerSpawner[0]);
        Assert.Equal("", scene.crate.textName.text);
    }

    [Fact]
    public void TrashcanDestroysTheStackOrOneWithModifier()
    {
        SpawnInHotbar(0, Scrap, 5);
        Tap("Hotbar2");
        StandBefore(scene.trashcan);
        // Modifier trashes one item; without it, the rest of the stack goes.
        Action("Modifier").Press();
        Engine.Tick();
        Assert.Equal("Trash 1x Scrap", Prompt);
        Tap("Select");
        Assert.Equal(4, HotbarItem(0).count);
        Action("Modifier").Release();
        Engine.Tick();
        Assert.Equal("Trash 4x Scrap", Prompt);
        Tap("Select");
        Assert.Null(HotbarItem(0));
        Assert.Equal("", Prompt);
    }

    [Fact]
    public void InfiniteItemBoxFillsAnEmptySlotWithAFullStack()
    {
        GiveItem(Battery);
        Tap("Hotbar4");
        StandBefore(scene.itemBox);
        Assert.Equal("Pickup 20x Scrap", Prompt);
        Tap("Select");
        // Hotbar4 selects the empty hotbar slot 2, which gets a full stack of 20.
        Assert.Equal((Scrap, 20), (HotbarItem(2).id, HotbarItem(2).count));
        Tap("Select"); // the selected slot is full now: the first open one
        // Slot 0 holds the battery, so the first open slot is 1.
        Assert.Equal((Scrap, 20), (HotbarItem(1).id, HotbarItem(1).count));
    }

    [Fact]
    public void BatteryChargerChargesAnInsertedBattery()
    {
        GiveItem(Battery, 0.2f);
        Tap("Hotbar2");
        StandBefore(scene.charger);
        Assert.Equal("Insert Battery", Prompt);
        Tap("Select");
        Assert.Null(HotbarItem(0));
        // 600 frames, 10 s, bring the battery from 0.2 to full.
        Engine.Tick(600);
        Assert.Equal(1f, scene.charger.GetComponent<ContainerSpawner>()[0].durability);
        Assert.Equal("Take Battery", Prompt);
        Tap("Select");
        // Take puts it back into the selected slot, hotbar 0.
        Assert.Equal(1f, HotbarItem(0).durability);
    }

    /// <summary>
    /// Finds the UI slot drawn for a combined index; Single throws if none or several match.
    /// </summary>
    InvSlotUI Slot(int hotbarIx) => scene.hotbar.content.GetComponentsInChildren<InvSlotUI>()
        .Single(s => s.hotbarIx == hotbarIx);

    Vector2 SlotPosition(int hotbarIx) => Slot(hotbarIx).transform.position;

    /// <summary>
    /// Moves the free cursor and gives hover two frames to register.
    /// </summary>
    static void PointAt(Vector2 screen)
    {
        Action("Point").Set(screen);
        Engine.Tick(2);
    }

    /// <summary>Frees the cursor, hovers the target slot and presses the hotkey of the item's slot.</summary>
    void MoveWithHotkey(string hotkey, int target)
    {
        Action("AltCursor").Press();
        Engine.Tick(2);
        PointAt(SlotPosition(target));
        // Pressed while hovering, the hotkey moves the item of its own slot into the hovered slot.
        Tap(hotkey);
        Action("AltCursor").Release();
        Engine.Tick(2);
    }

    /// <summary>With the cursor free: presses Select over the slot, moves to the point and lets go.</summary>
    void Drag(int from, Vector2 to)
    {
        PointAt(SlotPosition(from));
        Action("Select").Press();
        Engine.Tick(2);
        PointAt(to);
        // The dragged image is checked only for targets below y 180, so a drop at DropZone, y 700,
        // skips it.
        if (to.y < 180) Assert.Equal("Scrap", scene.mouseDraggedItem.img.sprite.name);
        Action("Select").Release();
        Engine.Tick(3);
    }

    static DroppedItemBehavior DroppedAt(Vector3 point)
    {
        var hits = new RaycastHit[20];
        // Casts 4 units down from 2 above the point, triggers included, so an item within 2 units
        // above or below is found.
        int n = Physics.RaycastNonAlloc(new Ray(point + Vector3.up * 2, Vector3.down), hits, 4, ~0, QueryTriggerInteraction.Collide);
        // The Unity bool test on d keeps the first hit carrying a DroppedItemBehavior, or gives
        // null when there is none.
        return hits.Take(n).Select(h => h.collider.GetComponent<DroppedItemBehavior>()).FirstOrDefault(d => d);
    }

    /// <summary>
    /// Places an exact count in a chosen hotbar slot without the debug menu, then waits two frames
    /// for the server.
    /// </summary>
    void SpawnInHotbar(int index, int id, int count)
    {
        ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
        {
            sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
            sourceItem = new Item { id = id, count = count, durability = 1 },
            destContainerId = Inv.hotbar.containerId.Value,
            destIndex = index,
        });
        Engine.Tick(2);
    }
}
