using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

/// <summary>
/// A spawned transform that carries a pose relative to a sub (or the world), written by its owner
/// and read by everyone.
/// </summary>
public class NetTransformProxy : NetworkBehaviour
{
    public readonly SyncVar<int> subId = new();
    int ownerSubId;

    int SubId => IsOwner ? ownerSubId : subId.Value;

    /// <summary>
    /// Instantiates the shared proxy prefab and spawns it for the owner's connection.
    /// </summary>
    public static NetTransformProxy ServerCreate(NetworkBehaviour owner)
    {
        var go = Instantiate(Stuff.NetworkTransformProxyPrefab);
        var proxy = go.AddComponent<NetTransformProxy>();
        owner.Spawn(go, owner.Owner);
        return proxy;
    }

    public void ServerDestroy()
    {
        Despawn(gameObject);
    }

    [ServerRpc]
    void SetSubId(int id) => subId.Value = id;

    public void Set(SubBehaviour sub, Vector3 worldPos) => Set(sub, worldPos, WorldRot);

    public void Set(SubBehaviour sub, Vector3 worldPos, Quaternion worldRot)
    {
        int id = sub != null ? sub.id.Value : 0;
        if (id != ownerSubId)
        {
            ownerSubId = id;
            SetSubId(id);
        }
        transform.position = sub != null ? sub.transform.worldToLocalMatrix.MultiplyPoint(worldPos) : worldPos;
        transform.rotation = sub != null ? Quaternion.Inverse(sub.transform.rotation) * worldRot : worldRot;
    }

    SubBehaviour Sub => SubBehaviour.idToSub.TryGetValue(SubId, out var sub) ? sub : null;

    public Vector3 WorldPos => Sub != null ? Sub.transform.localToWorldMatrix.MultiplyPoint(transform.position) : transform.position;
    public Quaternion WorldRot => Sub != null ? Sub.transform.rotation * transform.rotation : transform.rotation;
}
