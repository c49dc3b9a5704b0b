using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;

/// <summary>
/// A player's hands, hotbar and equipment, addressed by one combined index: 0 is the hand slot,
/// 1 to H the hotbar, H+1 to H+E the equipment, and 1000 + 100 * parent + j slot j inside the item
/// at combined index parent.
/// </summary>
public class P_PlayerInvController : PController
{
    public static P_PlayerInvController me;
    public static List<P_PlayerInvController> all = new List<P_PlayerInvController>();

    public ContainerSpawner hands;
    public ContainerSpawner hotbar;
    public ContainerSpawner equipment;
    public bool pickupInProgress;

    public readonly SyncVar<int> selectedHotbarSlot = new();
    int ownerSelectedHotbarSlot;
    public readonly SyncVar<DragInteractable> heldDraggable = new();
    DragInteractable ownerHeldDraggable;

    /// <summary>
    /// The owner reads its local copy so its own choice takes effect at once.
    /// </summary>
    public int SelectedHotbarSlot => IsOwner ? ownerSelectedHotbarSlot : selectedHotbarSlot.Value;
    public DragInteractable HeldDraggable => IsOwner ? ownerHeldDraggable : heldDraggable.Value;

    public void SetSelectedHotbarSlot(int ix)
    {
        ownerSelectedHotbarSlot = ix;
        ServerSetSelectedHotbarSlot(ix);
    }

    [ServerRpc]
    void ServerSetSelectedHotbarSlot(int ix) => selectedHotbarSlot.Value = ix;

    public void SetHeldDraggable(DragInteractable d)
    {
        ownerHeldDraggable = d;
        ServerSetHeldDraggable(d);
    }

    [ServerRpc]
    void ServerSetHeldDraggable(DragInteractable d) => heldDraggable.Value = d;

    void OnEnable()
    {
        all.Add(this);
    }

    void OnDisable()
    {
        all.Remove(this);
        if (me == this) me = null;
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner) { me = this; } else { if (me == this) me = null; }
    }

    public (int containerId, int index, ItemContainer container) CombinedIxToContainerIdAndIndex(int ix)
    {
        if (ix >= 1000)
        {
            // A nested slot lives in the container of the item at the parent index.
            var (_, parentIx, parentCont) = CombinedIxToContainerIdAndIndex((ix - 1000) / 100);
            var parentItem = parentCont?[parentIx];
            return (parentItem?.containerId ?? 0, (ix - 1000) % 100, parentItem?.container);
        }
        if (ix == 0)
            return (hands.containerId.Value, 0, hands.container);
        if (ix <= hotbar.Count)
            return (hotbar.containerId.Value, ix - 1, hotbar.container);
        return (equipment.containerId.Value, ix - 1 - hotbar.Count, equipment.container);
    }

    public Item SelectedItem
    {
        get
        {
            var (_, ix, cont) = CombinedIxToContainerIdAndIndex(SelectedHotbarSlot);
            return cont?[ix];
        }
    }

    /// <summary>
    /// The selected item when it is in the hands or the hotbar; worn equipment is not used.
    /// </summary>
    public Item UsableSelectedItem => SelectedHotbarSlot <= hotbar.Count ? SelectedItem : null;

    /// <summary>
    /// Lets an any-open action fall back to the hotbar, then the hands.
    /// </summary>
    public void AddBackupDestinations(ContainerManager.InvAction action)
    {
        action.backupDestContainerIds.Add(hotbar.containerId.Value);
        action.backupDestContainerIds.Add(hands.containerId.Value);
    }

    /// <summary>
    /// The equipment slot whose restriction allows the tag, or -1.
    /// </summary>
    public int EquipSlotIx(string tag)
    {
        foreach (var res in equipment.data.slotRestrictions)
            if (res.index >= 0 && System.Array.IndexOf(res.allowedTags, tag) >= 0)
                return res.index;
        return -1;
    }
}
