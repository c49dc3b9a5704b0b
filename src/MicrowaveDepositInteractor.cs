/*
 * Lets the player drop required ingredients into the station. GetAction accepts only the selected
 * item's id if it appears in the requirement map built by MicrowaveIngredientsBehavior. It moves
 * only the amount still missing into any open slot of the ingredients container. The prompt and
 * the interaction both come from that action.
 */
using UnityEngine;


public class MicrowaveDepositInteractor : Interactable
{
    MicrowaveIngredientsBehavior microwaveIngredientsBehavior;
    void OnEnable()
    {
        // The ingredients behavior is found among this object's siblings through the parent, not
        // on this object.
        microwaveIngredientsBehavior = transform.parent.GetComponentInChildren<MicrowaveIngredientsBehavior>();
    }

    ContainerManager.InvAction GetAction()
    {
        if(PController_Alt.me == null)
            return null;

        var (sourceContainerId, sourceIndex, cont) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        var item = cont?[sourceIndex];
        if((item?.count ?? 0) <= 0)
            return null;

        // Ids that no blueprint requires have no entry, so they get no prompt.
        if(!microwaveIngredientsBehavior.idToReqAndPresent.TryGetValue(item.id, out var entry))
            return null;

        var (req, present) = entry;
        // For example, 5 required with 2 present leaves 3 needed. Holding 10 moves 3, and holding
        // 1 moves 1.
        int needed = req - present;
        if(needed <= 0)
            return null;

        return new ContainerManager.InvAction(){
            sourceAmt = Mathf.Min(needed, item.count),
            sourceContainerId = sourceContainerId,
            sourceIndex = sourceIndex,
            sourceItem = item,

            destContainerId = microwaveIngredientsBehavior.ingredients.containerId.Value,
            destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN }
        };
    }

    public override string ActionDisplayText(PController_Interactor.Mod modifier) {
        var ia = GetAction();
        return ia != null ? (
            "Grind " + ia.sourceItem.NameWCount(ia.sourceAmt)
        ) : null;
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        ContainerManager.instance.TryPerformAction(GetAction());
    }
}
