/*
 * Drives the server's ContainerManager directly with InvAction requests and checks the slots they
 * leave, the player's combined slot index and item names. Spawn, AnyOpen and Move build the
 * requests and hand them to Perform, which ticks two frames and requires the answer by then.
 * Contents prints a container as id x count per slot, with "-" for an empty one. In the asserts a
 * scrap stack tops out at 20.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using InvAction = ContainerManager.InvAction;

/// <summary>The rules the inventory jobs rest on, asked of the server as the game's scripts ask.</summary>
public class ContainerRuleTests : GameTest
{
    const int Scrap = 1, Battery = 2, Tank = 3, Helmet = 4, Suit = 5, Blueprint = 32;

    ItemContainer Hands => Inv.hands.container;
    ItemContainer Hotbar => Inv.hotbar.container;
    ItemContainer Equipment => Inv.equipment.container;

    [Fact]
    public void SlotMovesMergeUpToTheStackSwapOrChangeNothing()
    {
        Assert.True(Spawn(Hotbar, 0, Scrap, 15));
        Assert.True(Spawn(Hotbar, 1, Scrap, 10));
        Assert.True(Spawn(Hotbar, 2, Battery));
        // Moving 5 of slot 1's 10 scrap onto slot 0's 15 fills it to 20 and leaves 5 behind.
        Assert.True(Move(Hotbar, 1, Hotbar, 0, amount: 5));
        Assert.Equal("1x20 1x5 2x1 - -", Contents(Hotbar));
        // A battery dropped onto a scrap stack swaps the two slots instead of merging.
        Assert.True(Move(Hotbar, 2, Hotbar, 0));
        Assert.Equal("2x1 1x5 1x20 - -", Contents(Hotbar));

        // Each of these fails and changes nothing: a full target stack, 6 asked of a slot holding
        // 5, a source item other than the slot's, an expected target other than what it holds, an
        // equipment slot refusing scrap, and a spawn of 21, over the stack size.
        Assert.False(Move(Hotbar, 1, Hotbar, 2, amount: 1));
        Assert.False(Move(Hotbar, 1, Hotbar, 3, amount: 6));
        Assert.False(Move(Hotbar, 1, Hotbar, 3, source: new Item { id = Battery, count = 1 }));
        Assert.False(Move(Hotbar, 1, Hotbar, 2, expected: new Item { id = Battery }));
        Assert.False(Move(Hotbar, 1, Equipment, 0));
        Assert.False(Spawn(Hotbar, 3, Scrap, 21));
        Assert.Equal("2x1 1x5 1x20 - -", Contents(Hotbar));
        Assert.Equal("- -", Contents(Equipment));
    }

    [Fact]
    public void SlotRestrictionsAdmitOnlyTheirItems()
    {
        Spawn(Hotbar, 0, Helmet);
        Spawn(Hotbar, 1, Suit);
        Spawn(Hotbar, 2, Tank);
        Spawn(Hotbar, 3, Battery);
        // Equipment slot 0 takes only the helmet and slot 1 the suit; the worn helmet has its own
        // container, whose slot takes a tank but not a battery.
        Assert.False(Move(Hotbar, 0, Equipment, 1));
        Assert.True(Move(Hotbar, 0, Equipment, 0));
        Assert.True(Move(Hotbar, 1, Equipment, 1));
        var helmet = Equipment[0].container;
        Assert.False(Move(Hotbar, 3, helmet, 0));
        Assert.True(Move(Hotbar, 2, helmet, 0));
        // Swapping the helmet back with hotbar slot 3 would put the battery into the head slot, so
        // the whole move is refused.
        Assert.False(Move(Equipment, 0, Hotbar, 3));
        Assert.Equal("4x1 5x1", Contents(Equipment));

        // A restriction listed for index 1 applies only there: slot 0 of the same box still takes
        // a helmet.
        var box = ContainerManager.instance.SERVER_CreateContainer(new ContainerData
        {
            slotCount = 2,
            slotRestrictions = new[] { new ItemSlotRestriction { index = 1, disallowedTags = new[] { ItemDefinition.TAG_EQUIP_HEAD } } },
        });
        Assert.False(Spawn(box, 1, Helmet));
        Assert.True(Spawn(box, 1, Scrap));
        Assert.True(Spawn(box, 0, Helmet));
    }

    [Fact]
    public void AnyOpenFillsTheSlotThenStacksThenOpenSlotsThenBackupsOrNothing()
    {
        Spawn(Hotbar, 0, Battery);
        Spawn(Hotbar, 3, Scrap, 15);
        // Slot 0 holds a battery, so the 10 scrap go first to the stack at slot 3 (15 to 20) and
        // the other 5 to the first open slot, 1.
        Assert.True(AnyOpen(Hotbar, 0, Scrap, 10));
        Assert.Equal("2x1 1x5 - 1x20 -", Contents(Hotbar));
        Assert.True(AnyOpen(Hotbar, 4, Scrap, 20));
        Assert.Equal("2x1 1x5 - 1x20 1x20", Contents(Hotbar));
        // Of 40 scrap, 20 fill the open slot 2, 15 top up slot 1 from 5 to 20, and the last 5 go
        // to the backup, the hands, since no hotbar slot is left.
        Assert.True(AnyOpen(Hotbar, 2, Scrap, 40, Hands));
        Assert.Equal("2x1 1x20 1x20 1x20 1x20", Contents(Hotbar));
        Assert.Equal("1x5", Contents(Hands));

        var move = new InvAction
        {
            sourceContainerId = Hands.id.Value,
            sourceItem = Hands[0],
            destContainerId = Hotbar.id.Value,
            destExpectedItem = new Item { id = ContainerManager.SPECIALDESTID_ANYOPEN },
            backupDestContainerIds = { Hands.id.Value },
        };
        // Moving the hands' scrap into a full hotbar fails, even with the hands named as backup.
        Assert.False(Perform(move));
        // 16 scrap don't fit the 15 left free in the hands, and the action fails whole: none land
        // in the hotbar or hands.
        Assert.False(AnyOpen(Hotbar, 0, Scrap, 16, Hands));
        Assert.Equal("2x1 1x20 1x20 1x20 1x20", Contents(Hotbar));
        Assert.Equal("1x5", Contents(Hands));
    }

    [Fact]
    public void CombinedSlotIndexCoversHandsHotbarEquipmentAndNestedSlots()
    {
        Spawn(Hotbar, 2, Helmet);
        Spawn(Equipment, 0, Helmet);
        // Each helmet has its own container, so the two nested ids differ.
        int inHotbar = Hotbar[2].containerId, onHead = Equipment[0].containerId;
        Assert.NotEqual(inHotbar, onHead);
        (int, int) Resolve(int ix) { var (id, index, _) = Inv.CombinedIxToContainerIdAndIndex(ix); return (id, index); }
        // Combined index 0 is the hand slot, 1 to 5 the hotbar and 6 and 7 the equipment; 1000 +
        // 100 × n + i is slot i inside the item in combined slot n, so 1300 is the helmet in
        // hotbar slot 2 and 1600 the worn one.
        Assert.Equal((Hands.id.Value, 0), Resolve(0));
        Assert.Equal((Hotbar.id.Value, 0), Resolve(1));
        Assert.Equal((Hotbar.id.Value, 4), Resolve(5));
        Assert.Equal((Equipment.id.Value, 0), Resolve(6));
        Assert.Equal((Equipment.id.Value, 1), Resolve(7));
        Assert.Equal((inHotbar, 0), Resolve(1300));
        Assert.Equal((onHead, 0), Resolve(1600));
        Assert.Same(Equipment[0].container, Inv.CombinedIxToContainerIdAndIndex(1600).container);
        // 1100 names the item in hotbar slot 0, which is empty, so the id comes back 0.
        Assert.Equal(0, Resolve(1100).Item1);
    }

    [Fact]
    public void DisplayNameFillsInTheNamedItemAndNameWithCountShowsStacks()
    {
        // A blueprint with durability 1 is named after item 1, Scrap; on an ordinary item
        // durability plays no part in the name.
        Assert.Equal("Blueprint: Scrap", new Item { id = Blueprint, durability = 1 }.DisplayName);
        Assert.Equal("Scrap", new Item { id = Scrap, durability = 2 }.DisplayName);
        var scrap = new Item { id = Scrap, count = 5 };
        // NameWCount shows the amount given and falls back to the stack's count on 0; a blueprint
        // gets no count prefix.
        Assert.Equal("5x Scrap", scrap.NameWCount());
        Assert.Equal("1x Scrap", scrap.NameWCount(1));
        Assert.Equal("5x Scrap", scrap.NameWCount(0));
        Assert.Equal("Blueprint: Scrap", new Item { id = Blueprint, count = 1, durability = 1 }.NameWCount());
    }

    static bool Perform(InvAction action)
    {
        // The answer is a task; the assert makes sure two frames finished it before Result is
        // read.
        var result = ContainerManager.instance.TryPerformAction(action);
        Engine.Tick(2);
        Assert.True(result.IsCompleted);
        return result.Result;
    }

    /// <summary>
    /// Creates items from nothing at full durability in one slot, to set up containers and to probe
    /// a slot's limits.
    /// </summary>
    static bool Spawn(ItemContainer into, int index, int id, int count = 1) => Perform(new InvAction
    {
        sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
        sourceItem = new Item { id = id, count = count, durability = 1 },
        destContainerId = into.id.Value,
        destIndex = index,
    });

    /// <summary>
    /// Spawns with the ANYOPEN expected item, so the server may place the stack beyond the taken
    /// slot, trying the given containers as backups.
    /// </summary>
    static bool AnyOpen(ItemContainer into, int index, int id, int count, params ItemContainer[] backups)
    {
        var action = new InvAction
        {
            sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
            sourceItem = new Item { id = id, count = count, durability = 1 },
            destContainerId = into.id.Value,
            destIndex = index,
            destExpectedItem = new Item { id = ContainerManager.SPECIALDESTID_ANYOPEN },
        };
        action.backupDestContainerIds.AddRange(backups.Select(b => b.id.Value));
        return Perform(action);
    }

    /// <summary>Moves (all, or amount) from one slot to another, expecting what the target holds unless told otherwise.</summary>
    static bool Move(ItemContainer from, int fromIndex, ItemContainer to, int toIndex, int amount = 0, Item source = null, Item expected = null) =>
        Perform(new InvAction
        {
            sourceContainerId = from.id.Value,
            sourceIndex = fromIndex,
            sourceItem = source ?? from[fromIndex],
            sourceAmt = amount,
            destContainerId = to.id.Value,
            destIndex = toIndex,
            destExpectedItem = expected ?? to[toIndex],
        });

    static string Contents(ItemContainer container) =>
        string.Join(" ", container.slots.Select(i => i == null ? "-" : $"{i.id}x{i.count}"));
}
