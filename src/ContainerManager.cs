using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

/// <summary>
/// The server's authority over items: every move, spawn, drop and destruction is asked for with an
/// InvAction, checked against the server's own state and performed whole or not at all.
/// </summary>
public class ContainerManager : NetworkBehaviour
{
    // All negative, so ContainerData.DisallowItem never blocks them.
    public const int SPECIALSOURCEID_SPAWN = -1;
    public const int SPECIALDEST_DESTROY = -2;
    public const int SPECIALDESTID_ANYOPEN = -3;

    public static ContainerManager instance;
    public static bool debugLog;

    public Dictionary<int, ItemContainer> idToContainer = new();

    int nextContainerId = 1;
    int nextRequestId = 1;
    readonly Dictionary<int, TaskCompletionSource<bool>> pendingRequests = new();

    public class InvAction
    {
        public int sourceContainerId;
        public int sourceIndex;
        public Item sourceItem;
        /// <summary>
        /// 0 takes the whole stack.
        /// </summary>
        public int sourceAmt;
        public int destContainerId;
        public int destIndex;
        /// <summary>
        /// What the destination slot should hold now: null for empty, or an item with id
        /// SPECIALDESTID_ANYOPEN for any open place in the destination container.
        /// </summary>
        public Item destExpectedItem;
        /// <summary>
        /// With no destination container, the items drop into the world here.
        /// </summary>
        public Vector3? dropWp;
        /// <summary>
        /// Containers tried in turn when an any-open destination has no room.
        /// </summary>
        public List<int> backupDestContainerIds = new();

        public override string ToString() =>
            $"{nameof(InvAction)}{{source={sourceContainerId}[{sourceIndex}] {sourceItem} amt={sourceAmt}, dest={destContainerId}[{destIndex}] expected={destExpectedItem}, dropWp={dropWp}, backups=[{string.Join(",", backupDestContainerIds)}]}}";
    }

    void OnEnable()
    {
        instance = this;
    }

    /// <summary>
    /// Sends the action to the server; the task completes with the outcome when the server answers.
    /// </summary>
    public Task<bool> TryPerformAction(InvAction action)
    {
        var request = new TaskCompletionSource<bool>();
        int requestId = nextRequestId++;
        pendingRequests[requestId] = request;
        ServerPerformAction(action, requestId);
        return request.Task;
    }

    [ServerRpc(RequireOwnership = false)]
    void ServerPerformAction(InvAction action, int requestId, NetworkConnection caller = null)
    {
        bool ok = SERVER_Perform(action);
        if (debugLog)
            Debug.Log($"ContainerManager {(ok ? "performed" : "refused")} {action}");
        ActionResult(caller, requestId, ok);
    }

    [TargetRpc]
    void ActionResult(NetworkConnection conn, int requestId, bool ok)
    {
        if (pendingRequests.Remove(requestId, out var request))
            request.SetResult(ok);
    }

    bool SERVER_Perform(InvAction a)
    {
        if (a?.sourceItem == null) return false;
        bool spawn = a.sourceContainerId == SPECIALSOURCEID_SPAWN;
        ItemContainer source = null;
        Item item = a.sourceItem;
        if (!spawn)
        {
            // The source must still hold that item, as the server sees it.
            if (!idToContainer.TryGetValue(a.sourceContainerId, out source)) return false;
            item = source[a.sourceIndex];
            if (item == null || item.id != a.sourceItem.id) return false;
        }
        int amt = a.sourceAmt == 0 ? item.count : a.sourceAmt;
        if (amt <= 0 || amt > item.count) return false;
        var moved = item.CloneWithCount(amt);

        Action perform;
        if (a.destContainerId == SPECIALDEST_DESTROY)
            perform = () => { };
        else if (a.destContainerId == 0 && a.dropWp is Vector3 wp)
            perform = () => SERVER_Drop(moved, wp);
        else if (!idToContainer.TryGetValue(a.destContainerId, out var dest))
            return false;
        else if (a.destExpectedItem?.id == SPECIALDESTID_ANYOPEN)
            perform = PlanAnyOpen(a, dest, moved, source);
        else
            perform = PlanSlot(a, dest, moved, source, item);
        if (perform == null) return false;

        // A new item whose definition holds a container gets its own.
        if (spawn && moved.def?.Get<ContainerData>() is ContainerData data && !idToContainer.ContainsKey(moved.containerId))
            moved.containerId = SERVER_CreateContainer(data).id.Value;
        if (!spawn)
            source.slots[a.sourceIndex] = amt == item.count ? null : item.CloneWithCount(item.count - amt);
        perform();
        return true;
    }

    /// <summary>
    /// Into an empty slot: moves; onto the same id: merges up to the stack size; onto another item
    /// with the whole stack: swaps, when both slots allow it.
    /// </summary>
    Action PlanSlot(InvAction a, ItemContainer dest, Item moved, ItemContainer source, Item item)
    {
        if (a.destIndex < 0 || a.destIndex >= dest.Count || (dest == source && a.destIndex == a.sourceIndex)) return null;
        var there = dest[a.destIndex];
        if ((a.destExpectedItem == null) != (there == null) || (there != null && there.id != a.destExpectedItem.id)) return null;
        if (dest.data.DisallowItem(a.destIndex, moved)) return null;
        int stack = StackSizeInCont(moved, dest);
        if (there == null)
            return moved.count > stack ? null : () => dest.slots[a.destIndex] = moved.CloneWithCount(moved.count);
        if (there.id == moved.id && there.count + moved.count <= stack)
            return () => dest.slots[a.destIndex] = there.CloneWithCount(there.count + moved.count);
        if (source == null || moved.count != item.count || source.data.DisallowItem(a.sourceIndex, there)) return null;
        return () =>
        {
            dest.slots[a.destIndex] = moved;
            source.slots[a.sourceIndex] = there;
        };
    }

    /// <summary>
    /// The destination slot if it can take it, then stacks of the same id, then open slots, then
    /// each backup container in turn; fails unless all of it fits.
    /// </summary>
    Action PlanAnyOpen(InvAction a, ItemContainer dest, Item moved, ItemContainer source)
    {
        var plan = new List<(ItemContainer cont, int ix, int n)>();
        int left = moved.count;
        void Fill(ItemContainer c, int ix)
        {
            if (left == 0 || ix < 0 || ix >= c.Count || (c == source && ix == a.sourceIndex) || c.data.DisallowItem(ix, moved)) return;
            var there = c[ix];
            if (there != null && there.id != moved.id) return;
            int room = StackSizeInCont(moved, c) - (there?.count ?? 0) - plan.Where(p => p.cont == c && p.ix == ix).Sum(p => p.n);
            int n = Mathf.Min(room, left);
            if (n <= 0) return;
            plan.Add((c, ix, n));
            left -= n;
        }
        Fill(dest, a.destIndex);
        var conts = new List<ItemContainer> { dest };
        foreach (var id in a.backupDestContainerIds)
            if (idToContainer.TryGetValue(id, out var backup)) conts.Add(backup);
        foreach (var c in conts)
        {
            for (int i = 0; i < c.Count; i++) if (c[i]?.id == moved.id) Fill(c, i);
            for (int i = 0; i < c.Count; i++) if (c[i] == null) Fill(c, i);
        }
        if (left > 0) return null;
        return () =>
        {
            foreach (var (c, ix, n) in plan)
                c.slots[ix] = c[ix] == null ? moved.CloneWithCount(n) : c[ix].CloneWithCount(c[ix].count + n);
        };
    }

    void SERVER_Drop(Item item, Vector3 wp)
    {
        var go = new GameObject("Dropped Item");
        go.transform.position = wp;
        var trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = Vector3.up * 0.5f;
        trigger.size = Vector3.one * 0.5f;
        go.AddComponent<NetworkObject>();
        var dropped = go.AddComponent<DroppedItemBehavior>();
        Spawn(go);
        dropped.InitializeServer(SubBehaviour.SubAt(wp), wp, item);
    }

    public ItemContainer SERVER_CreateContainer(ContainerData data)
    {
        var go = new GameObject("Container " + nextContainerId);
        go.transform.SetParent(transform, false);
        go.AddComponent<NetworkObject>();
        var cont = go.AddComponent<ItemContainer>();
        cont.id.Value = nextContainerId++;
        cont.data = data;
        for (int i = 0; i < data.slotCount; i++)
            cont.slots.Add(null);
        Spawn(go);
        return cont;
    }

    /// <summary>
    /// How many of that item one slot of the container holds: its definition's stack size.
    /// </summary>
    public static int StackSizeInCont(Item item, ItemContainer cont) => item?.def?.maxStackSize ?? 1;
    public static int StackSizeInCont(Item item, int containerId) => item?.def?.maxStackSize ?? 1;

    /// <summary>
    /// An item changed in place (its durability) is sent to clients again.
    /// </summary>
    public static void SERVER_MarkDirty(int containerId, int? index = null)
    {
        if (!instance.idToContainer.TryGetValue(containerId, out var cont)) return;
        for (int i = 0; i < cont.Count; i++)
            if ((index ?? i) == i && cont[i] != null)
                cont.slots.Dirty(i);
    }
}
