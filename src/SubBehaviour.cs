using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

/// <summary>
/// A submarine: its tiles hold air inside their trigger colliders, and players and items ride along
/// relative to it.
/// </summary>
public class SubBehaviour : NetworkBehaviour
{
    public static Dictionary<int, SubBehaviour> idToSub = new Dictionary<int, SubBehaviour>();

    public readonly SyncVar<int> id = new();
    public readonly SyncVar<string> debug_label = new();
    /// <summary>
    /// A proxy whose localPosition carries the sub's velocity.
    /// </summary>
    public readonly SyncVar<NetworkObject> velSync = new();
    public readonly Tiler tiler = new Tiler();

    Vector3 lastPos;
    static int nextId = 1;

    public class Tiler
    {
        public List<RenderedSubTile> allTiles = new List<RenderedSubTile>();

        public bool TryGetTiles(int tileId, List<RenderedSubTile> into)
        {
            int before = into.Count;
            foreach (var tile in allTiles)
                if (tile.id == tileId) into.Add(tile);
            return into.Count > before;
        }
    }

    public override void OnStartServer()
    {
        // The server gives ids from 1 up with its own counter; 0 means no sub.
        id.Value = nextId++;
        debug_label.Value = name;
        velSync.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(velSync.Value.gameObject);
        lastPos = transform.position;
    }

    public override void OnStartClient() => idToSub[id.Value] = this;
    public override void OnStopClient() => idToSub.Remove(id.Value);

    void FixedUpdate()
    {
        if (!IsController || velSync.Value == null) return;
        velSync.Value.transform.localPosition = (transform.position - lastPos) / Time.fixedDeltaTime;
        lastPos = transform.position;
    }

    /// <summary>
    /// The id of the sub whose tile holds air at the point, or 0: a sub's insides hold air, the
    /// sea does not.
    /// </summary>
    public static int SubAt(Vector3 wp)
    {
        foreach (var sub in idToSub.Values)
            foreach (var tile in sub.tiler.allTiles)
                if (tile.AirAt(wp)) return sub.id.Value;
        return 0;
    }

    public static bool AnyAirAt(Vector3 wp) => SubAt(wp) != 0;
}
