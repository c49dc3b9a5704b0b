/*
 * Drives a single-slot crate that shows its stored item and lets the player move items in or out
 * with one interaction. Update watches slot 0 and refreshes the count, name and icon only when the
 * count or id changes. GetAction decides the transfer from the player's selected or dragged
 * source. If the source item can join the crate's contents, it builds a put. Otherwise, if the
 * crate holds something, it builds a take. ActionDisplayText and Interact both rebuild that action
 * on each call, so the prompt and the performed move come from the same rule.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class CrateBehavior : NetInteractable
{
    public ContainerSpawner containerSpawner;
    public TMP_Text textCount;
    public TMP_Text textName;
    public Image itemImg;
    
    /// <summary>
    /// Starting at -2 means neither cache matches a real value on the first Update: count falls
    /// back to 0 and id to -1, so both displays are filled right away.
    /// </summary>
    int lastCount = -2;
    int lastItemId = -2;

    void OnEnable()
    {
    }

    void Update()
    {
        Item item = containerSpawner.container?[0];

        int count = item?.count ?? 0;
        if(lastCount != count)
        {
            lastCount = count;
            // An empty slot or an undefined id shows a blank count. Otherwise the text is current
            // over the capacity, e.g. 7 items with a stack size of 20 in this container reads "7 /
            // 20".
            if(count > 0 && ItemDefinition.TryGet(item?.id ?? 0, out var _))
                textCount.text = $"{count} / {ContainerManager.StackSizeInCont(item, containerSpawner.container)}";
            else
                textCount.text = "";
        }

        int id = item?.id ?? -1;
        if(lastItemId != id)
        {
            lastItemId = id;
            ItemDefinition.TryGet(id, out var def);
            // With no definition found, def stays null, so the icon is cleared and hidden and the
            // name is blanked.
            itemImg.sprite = def ? def.sprite : null;
            itemImg.enabled = itemImg.sprite != null;
            textName.text = def ? def.displayName : "";
        }
    }

    ContainerManager.InvAction GetAction()
    {
        var (sourceContainerId, sourceIndex, cont) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        var sourceItem = cont?[sourceIndex];
        var itemHere = containerSpawner.container?[0];
        
        // Put path: the selected item goes in when the crate is empty or holds the same id. A
        // mismatched id falls through to the take path.
        if(sourceItem != null && (itemHere == null || sourceItem?.id == itemHere?.id))
        {
            // An empty crate can take a full stack for this container, while a partly filled one
            // takes only what its current item still has room for.
            int canFitAmt = itemHere == null ? ContainerManager.StackSizeInCont(sourceItem, containerSpawner.container) : itemHere.RemainingCapacity(containerSpawner.container);
            if(canFitAmt > 0 && sourceItem.count > 0)
            {
                var ia = new ContainerManager.InvAction(){
                    sourceItem = sourceItem,
                    sourceAmt = Mathf.Min(sourceItem.count, canFitAmt),
                    sourceIndex = sourceIndex,
                    sourceContainerId = sourceContainerId,
                    destContainerId = containerSpawner.containerId.Value,
                    destIndex = 0,
                    destExpectedItem = containerSpawner[0]
                };
                return ia;
            }
        }

        if(itemHere != null)
        {
            var ia = new ContainerManager.InvAction(){
                sourceAmt = Mathf.Min(itemHere.count, ContainerManager.StackSizeInCont(itemHere, cont)),
                sourceItem = itemHere,
                sourceContainerId = containerSpawner.containerId.Value,
                sourceIndex = 0,
                destContainerId = sourceContainerId,
                destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN }
            };
            // The destination asks for any open slot in the player's source container, and extra
            // fallback destinations are added in case that fails.
            P_PlayerInvController.me.AddBackupDestinations(ia);
            return ia;
        }
        
        return null;
    }

    public override string ActionDisplayText(PController_Interactor.Mod modifier) {
        var ia = GetAction();
        if(ia == null)
            return null;

        // The take action is the only one whose source is the crate's own container, so that tells
        // the two labels apart.
        if(ia.sourceContainerId == containerSpawner?.containerId?.Value)
            return "Take " + ia.sourceItem.def.displayName;
        else
            return "Put " + ia.sourceItem.NameWCount();
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        var ia = GetAction();
        if(ia == null)
            return;
        
        ContainerManager.debugLog = true;
        ContainerManager.instance.TryPerformAction(ia);
    }
}
