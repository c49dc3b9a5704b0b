using UnityEngine;
using FishNet.Object;

/// <summary>
/// Lets any client report a hit; listeners on the server react to it.
/// </summary>
public class Shootable : NetworkBehaviour
{
    public delegate void OnShot(Vector3 localPos, Vector3 dir);
    public OnShot onShot; // subscribe this on the server

    // RPC's only run on the server
    // ShotAt is the only client->server rpc with Shootable
    [ServerRpc(RequireOwnership = false)]
    void ServerShotAt(Vector3 localPos, Vector3 dir)
    {
        onShot?.Invoke(localPos, dir);
    }
    public void ClientShotAt(Vector3 worldPos, Vector3 dir)
    {
        // Sent in local space so the server reads the hit relative to this object whatever its
        // pose.
        ServerShotAt(transform.worldToLocalMatrix.MultiplyPoint(worldPos), dir);
    }
}
