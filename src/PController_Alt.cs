/*
 * Lets the owning player drag items between hotbar slots, or drop them, while AltCursor is held.
 * Perform steps through a small state machine. Releasing Alt clears the drag, and a Select press
 * over a filled hovered slot starts one. Releasing Select then sends ContainerManager an InvAction
 * from the dragged slot to the hovered slot or to a world point ahead. me follows the locally
 * owned instance through ownership changes.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The alternate cursor: while AltCursor is held the mouse is free, and Select drags an item from a
/// hotbar slot onto another slot or into the drop zone.
/// </summary>
public class PController_Alt : PController
{
    public static PController_Alt me;
    public int? DragSourceSlot;

    InputAction altAction;
    InputAction selectAction;
    P_PlayerInvController inv;

    void OnEnable()
    {
        altAction = InputSystem.actions.FindAction("AltCursor");
        selectAction = InputSystem.actions.FindAction("Select");
        inv = GetComponent<P_PlayerInvController>();
    }

    void OnDisable()
    {
        if (me == this) me = null;
        CursorManager.SetCursorRequested(this, false);
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner) { me = this; } else { if (me == this) me = null; }
    }

    /// <summary>
    /// The dragged slot, else the selected one.
    /// </summary>
    public (int containerId, int index, ItemContainer container) SelectedOrDraggedSourceInfo =>
        inv.CombinedIxToContainerIdAndIndex(DragSourceSlot ?? inv.SelectedHotbarSlot);

    public Item SelectedOrDraggedItem => ItemAt(DragSourceSlot ?? inv.SelectedHotbarSlot);

    Item ItemAt(int combinedIx)
    {
        var (_, ix, cont) = inv.CombinedIxToContainerIdAndIndex(combinedIx);
        return cont?[ix];
    }

    public override void Perform()
    {
        bool alt = altAction.IsPressed();
        // Requesting on every frame keeps the cursor free exactly while Alt is held.
        CursorManager.SetCursorRequested(this, alt);
        if (!alt)
        {
            DragSourceSlot = null;
            return;
        }

        var hovered = HotbarUI.instance.hoveredIx;
        if (DragSourceSlot == null)
        {
            if (selectAction.WasPressedThisFrame() && hovered != null && ItemAt(hovered.Value) != null)
                DragSourceSlot = hovered;
            return;
        }
        // While Select stays held the drag continues, so the action is built only on release.
        if (selectAction.IsPressed()) return;

        // Released: onto another slot moves (or swaps), onto the drop zone drops, elsewhere cancels.
        var (srcContId, srcIx, srcCont) = SelectedOrDraggedSourceInfo;
        // The source info above is read while DragSourceSlot is still set, so it is the dragged
        // slot, not the selected one.
        int dragged = DragSourceSlot.Value;
        DragSourceSlot = null;
        var item = srcCont?[srcIx];
        if (item == null) return;
        var action = new ContainerManager.InvAction
        {
            sourceContainerId = srcContId,
            sourceIndex = srcIx,
            sourceItem = item,
        };
        if (hovered != null && hovered != dragged)
        {
            var (destContId, destIx, destCont) = inv.CombinedIxToContainerIdAndIndex(hovered.Value);
            action.destContainerId = destContId;
            action.destIndex = destIx;
            // This is the client's view of the target slot; the server refuses the move if its own
            // slot holds something else.
            action.destExpectedItem = destCont?[destIx];
        }
        else if (HotbarUI.instance.dropHovered)
        {
            // The drop point is one unit ahead of the player and half a unit up.
            action.dropWp = transform.position + transform.forward + Vector3.up * 0.5f;
        }
        else return;
        ContainerManager.instance.TryPerformAction(action);
    }
}
