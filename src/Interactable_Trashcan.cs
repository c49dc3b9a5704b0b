/*
 * Destroys the local player's selected or dragged stack, or one item of it when Ctrl is held, by
 * sending an inventory action whose destination is ContainerManager.SPECIALDEST_DESTROY.
 */
using UnityEngine;
using UnityEngine.VFX;

public class Interactable_Trashcan : Interactable
{
	public override bool CanInteract() {
		return PController_Alt.me.SelectedOrDraggedItem != null;
	}
	public override string ActionDisplayText(PController_Interactor.Mod mod) {
		var item = PController_Alt.me.SelectedOrDraggedItem;
		if (item?.def == null) return "";
		return $"Trash {item.NameWCount(GetTrashAmount(item, mod))}";
	}
	int GetTrashAmount(Item item, PController_Interactor.Mod mod)
	{
		int amt = item.count;
		// With Ctrl a stack of 12 trashes 1; otherwise the whole count goes.
		if (mod == PController_Interactor.Mod.Ctl) amt = Mathf.Min(1, amt);
		return amt;
    }
    public override void Interact(PController_Interactor.Mod mod) {
        var (sourceContainerId, sourceIx, sourceContainer) = PController_Alt.me.SelectedOrDraggedSourceInfo;
		// The item is read again from the source container at that index, and nothing is sent if
		// it has no definition.
		var item = sourceContainer?[sourceIx];
        if (item?.def == null) return;
		ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction()
		{
			sourceContainerId = sourceContainerId,
			sourceIndex = sourceIx,
			sourceItem = item,
			sourceAmt = GetTrashAmount(item, mod),
			destContainerId = ContainerManager.SPECIALDEST_DESTROY,
		});
    }
}
