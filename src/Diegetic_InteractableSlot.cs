/// <summary>
/// A one-slot container in the world (the microwave's card slot): inserts one of the selected or
/// dragged item when empty, gives it back when full unless locked.
/// </summary>
public class Diegetic_InteractableSlot : NetInteractable
{
    public bool lockWhenOccupied;

    ContainerSpawner slot;

    void OnEnable()
    {
        slot = GetComponent<ContainerSpawner>();
    }

    /// <summary>
    /// Builds the action a Select would perform, or null when there is none; ActionDisplayText and
    /// Interact both call it, so the prompt always matches the click.
    /// </summary>
    ContainerManager.InvAction GetAction()
    {
        if (slot.container == null || PController_Alt.me == null) return null;
        var (sourceContainerId, sourceIndex, cont) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        var itemHere = slot[0];
        if (itemHere == null)
        {
            // Inserting needs a filled selected or dragged slot, moves exactly one of its stack,
            // and only if the slot's data allows that item at index 0.
            var item = cont?[sourceIndex];
            if (item == null || slot.container.data.DisallowItem(0, item)) return null;
            return new ContainerManager.InvAction()
            {
                sourceContainerId = sourceContainerId,
                sourceIndex = sourceIndex,
                sourceItem = item,
                sourceAmt = 1,
                destContainerId = slot.containerId.Value,
                destIndex = 0,
            };
        }
        if (lockWhenOccupied) return null;
        // Taking moves the whole item to any open place in the player's source container. The
        // player inventory's backup destinations are added so it still fits when that container is
        // full.
        var take = new ContainerManager.InvAction()
        {
            sourceContainerId = slot.containerId.Value,
            sourceIndex = 0,
            sourceItem = itemHere,
            destContainerId = sourceContainerId,
            destIndex = sourceIndex,
            destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN },
        };
        P_PlayerInvController.me.AddBackupDestinations(take);
        return take;
    }

    public override string ActionDisplayText(PController_Interactor.Mod modifier)
    {
        var ia = GetAction();
        if (ia == null) return null;
        return (ia.destContainerId == slot.containerId.Value ? "Insert " : "Take ") + ia.sourceItem.DisplayName;
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        var ia = GetAction();
        // The returned task is not awaited; a refused action simply leaves both containers
        // unchanged.
        if (ia != null) ContainerManager.instance.TryPerformAction(ia);
    }
}
