using UnityEngine;

/// <summary>
/// One tile of a sub (a room, a hardpoint); the trigger colliders of its children are the room's
/// inside.
/// </summary>
public class RenderedSubTile : MonoBehaviour
{
    /// <summary>
    /// The tile type, e.g. 35 for a hardpoint core.
    /// </summary>
    public int id;

    SubBehaviour sub;
    public SubBehaviour Sub => sub;

    public T Get<T>() where T : Component => GetComponent<T>();

    void OnEnable()
    {
        sub = GetComponentInParent<SubBehaviour>();
        sub?.tiler.allTiles.Add(this);
    }

    void OnDisable()
    {
        sub?.tiler.allTiles.Remove(this);
    }

    public bool AirAt(Vector3 wp)
    {
        foreach (Transform child in transform)
            if (child.TryGetComponent(out Collider c) && c.isTrigger && c.enabled && c.bounds.Contains(wp))
                return true;
        return false;
    }
}
