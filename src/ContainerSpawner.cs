using FishNet.Object;
using FishNet.Object.Synchronizing;

/// <summary>
/// Gives its object a container shaped by data: the server asks ContainerManager for one once
/// spawned, and everyone finds it by the synced id.
/// </summary>
public class ContainerSpawner : NetworkBehaviour, Container_Provider
{
    public ContainerData data;
    public readonly SyncVar<int> containerId = new();

    /// <summary>
    /// Null until the server has made the container.
    /// </summary>
    public ItemContainer container
    {
        get
        {
            if (containerId.Value == 0 || ContainerManager.instance == null) return null;
            ContainerManager.instance.idToContainer.TryGetValue(containerId.Value, out var ret);
            return ret;
        }
    }

    public int Count => container?.Count ?? 0;
    public Item this[int index] => container?[index];

    public override void OnStartServer()
    {
        if (containerId.Value == 0)
            containerId.Value = ContainerManager.instance.SERVER_CreateContainer(data).id.Value;
    }
}
