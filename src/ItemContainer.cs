using FishNet.Object;
using FishNet.Object.Synchronizing;

/// <summary>
/// One container's slots, made and filled by the server through ContainerManager; a null slot is
/// empty.
/// </summary>
public class ItemContainer : NetworkBehaviour
{
    public readonly SyncVar<int> id = new();
    public readonly SyncList<Item> slots = new();
    public ContainerData data;

    /// <summary>
    /// An index outside the container reads as an empty slot.
    /// </summary>
    public Item this[int index] => index >= 0 && index < slots.Count ? slots[index] : null;
    public int Count => slots.Count;

    public int? FirstOpenSlot()
    {
        for (int i = 0; i < slots.Count; i++)
            if (slots[i] == null) return i;
        return null;
    }

    // Registered while spawned, so ids resolve on the server and on clients.
    public override void OnStartServer() => ContainerManager.instance.idToContainer[id.Value] = this;
    public override void OnStartClient() => ContainerManager.instance.idToContainer[id.Value] = this;
    public override void OnStopClient() => ContainerManager.instance?.idToContainer.Remove(id.Value);
}
