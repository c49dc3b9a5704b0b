/*
 * Shows a networked dropped item as a bobbing, spinning local model and lets the local player pick
 * it up. The server sets the synced item, sub id and proxy position once through InitializeServer.
 * Each peer's Update then builds the model lazily and recomputes the world position from the proxy
 * every frame, so the item follows a moving sub. Interact builds a spawn-to-container inventory
 * action, and Take runs it and destroys the object only after the action succeeds.
 */
using UnityEngine;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class DroppedItemBehavior : NetInteractable
{
    public readonly SyncVar<Item> item = new SyncVar<Item>();
    public readonly SyncVar<int> subId = new SyncVar<int>();
    public readonly SyncVar<Vector3> pos = new SyncVar<Vector3>(); // proxy position -- local to sub if subId > 0

    public void InitializeServer(int subId, Vector3 wp, Item item)
    {
        this.item.Value = item;
        this.subId.Value = subId;

        // Storing the drop point in the sub's local space lets Update carry the item along as the
        // sub moves; with no registered sub the world position is stored unchanged.
        if(SubBehaviour.idToSub.TryGetValue(subId, out var sub)) {
            pos.Value = sub.transform.worldToLocalMatrix.MultiplyPoint(wp);
        }else {
            pos.Value = wp;
        }
    }

    GameObject holderObj;
    /// <summary>
    /// Set once the pickup has succeeded, so a later Take returns at once instead of repeating the
    /// action.
    /// </summary>
    bool taken = false;
    public Vector3 debugProxyPos;
    /// <summary>
    /// Zero means not started yet; it is set on the first Update that has an item, so the bob
    /// starts at phase zero.
    /// </summary>
    float initTime = 0;
    void Update()
    {
        if (item.Value == null) return;
        if(initTime == 0) initTime = Time.time;

        // The model is built only while holderObj is null and the id resolves; the child gets the
        // definition's UI render offset and rotation, or zero when that data block is absent.
        if (holderObj == null && ItemDefinition.TryGet(item.Value.id, out var def)) {
            var spawnedObj = def.SpawnLocalNonPhysical();
            holderObj = new GameObject("Dropped Item");
            spawnedObj.transform.parent = holderObj.transform;
            var renderInfo = def.Get<ItemDataUIRenderInfo>();
            spawnedObj.transform.localPosition = renderInfo?.offset ?? Vector3.zero;
            spawnedObj.transform.localEulerAngles = renderInfo?.localRot ?? Vector3.zero;
            holderObj.transform.parent = transform;
            if (spawnedObj.TryGetComponent<RenderedItem>(out var ri))
            {
                ri.item = item.Value;
            }
        }
        // Still having no holder here means the id has no definition; the controller removes this
        // component, and other peers just skip the frame.
        if(holderObj == null) {
            if(IsController) {
                Debug.LogError($"Dropped item without a valid item??");
                Destroy(this);
            }
            return;
        }
        float time = Time.time - initTime;
        // Height bobs 0.5 ± 0.2 above the root with a period of 2π/3, about 2.1 s; yaw grows 30
        // degrees per second, so at t = 2 s it is 60 degrees.
        holderObj.transform.localPosition = Vector3.up * (0.5f + 0.2f * Mathf.Sin(time * 3));
        holderObj.transform.localEulerAngles = Vector3.up * time * 30;

        debugProxyPos = pos.Value;

        if(subId.Value > 0 && SubBehaviour.idToSub.TryGetValue(subId.Value, out var sub)) {
            transform.position = sub.transform.localToWorldMatrix.MultiplyPoint(pos.Value);
        }else {
            transform.position = pos.Value;
        }
    }


    public override string ActionDisplayText(PController_Interactor.Mod modifier) {
        return "Get " + item.Value?.DisplayName;
    }
    public override void Interact(PController_Interactor.Mod modifier) {
        var pc = P_PlayerInvController.me;
        // The destination is the container and index of the selected or dragged source, and the
        // spawn source id means the item is created rather than moved from a container.
        var (contId, ix, _) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        var action = new ContainerManager.InvAction() {
            sourceItem = item.Value,
            sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
            destContainerId = contId,
            destIndex = ix,
            destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN },
        };
        pc.AddBackupDestinations(action);
        Take(action);
    }
    async System.Threading.Tasks.Task Take(ContainerManager.InvAction action)
    {
        if (taken) return;
        var pc = P_PlayerInvController.me;
        bool wasEmptyHand = pc.hands[0] == null; // for selecting item in hand when you take it

        // The flag is cleared as soon as the await returns, before the result is checked, so it is
        // reset on failure too.
        pc.pickupInProgress = true;
        bool successfullyTook = await ContainerManager.instance.TryPerformAction(action);
        pc.pickupInProgress = false;

        if (!successfullyTook)
        {
            Debug.LogWarning($"Inv action failed\naction={action}");
            return;
        }

        Debug.Log($"handsWereEmpty={wasEmptyHand} (me.hands[0]!=null)={pc.hands[0]!=null}");
        // Slot 0 is selected only if the hand was empty before and holds something now, so taking
        // an item while already holding one leaves the selection alone.
        if(wasEmptyHand && pc.hands[0] != null) {
            pc.SetSelectedHotbarSlot(0);
        }

        if(pc.HeldDraggable != null) { // aka rightclicked item
            pc.SetHeldDraggable(null);
        }

        taken = true;
        Destroy(gameObject);
    }
}
