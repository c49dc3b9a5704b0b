/*
 * Keeps a player attached to a moving SubBehaviour that it stands inside, and syncs its pose
 * through a NetTransformProxy. The controlling instance notes the sub from trigger contact and
 * forgets it after 0.2 s without contact. When the parent changes, it sends the id to the server
 * and captures a sub-local offset. Each early frame it re-applies that offset so the player rides
 * along. Each late frame it re-captures the offset and pushes the world pose to the proxy.
 * Non-controllers copy the proxy pose. The server creates and destroys the proxy and hands its
 * ownership to the owner.
 */
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PController_PosSync : PController
{
    public int ownerParentSubId;
    public readonly SyncVar<int> parentSubId = new(new() { WritePermissions = WritePermission.ServerOnly });
    public int dbg_parentSubId;

    int lastSubId;
    float lastSubTime;
    //to avoid collider jitter, don't update a parent until the collider moves away for 0.2s.

    public readonly SyncVar<NetTransformProxy> proxy = new(new() { WritePermissions = WritePermission.ServerOnly });

    [HideInInspector]
    public Vector3 ownerLocalPos;
    [HideInInspector]
    public Vector3 ownerLocalRot;

    /// <summary>
    /// The owner uses its local id at once. Others use the synced id. An id with no entry in
    /// SubBehaviour.idToSub means world space.
    /// </summary>
    public int ParentSubId => IsOwner ? ownerParentSubId : parentSubId.Value;

    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        proxy.Value?.GiveOwnership(Owner);
    }

    public override void ServerInit()
    {
        proxy.Value = NetTransformProxy.ServerCreate(this);
    }

    public override void ServerDestroy()
    {
        if (proxy.Value != null)
        {
            proxy.Value.ServerDestroy();
            proxy.Value = null;
        }
    }

    [ServerRpc]
    void SetParentSubId(int parentSubId)
    {
        this.parentSubId.Value = parentSubId;
    }

    public override bool ShouldRun() { return true; }

    public override void EarlyPerform() {
        dbg_parentSubId = parentSubId.Value;

        if (IsController)
        {
            // This clears the parent once no trigger contact has refreshed lastSubTime for 0.2 s.
            if (lastSubId > 0 && lastSubTime < Time.time - 0.2f) {
                lastSubId = 0;
                lastSubTime = 0.0f;
            }

            if (lastSubId != ownerParentSubId)
            {
                SetParentSubId(lastSubId);
                ownerParentSubId = lastSubId;

                if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var sub))
                {
                    // The offset is captured in the new sub's space, so the switch causes no
                    // visible jump.
                    ownerLocalPos = sub.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
                    ownerLocalRot = (Quaternion.Inverse(sub.transform.rotation) * transform.rotation).eulerAngles;
                }
                else
                {
                    ownerLocalPos = transform.position;
                    ownerLocalRot = transform.eulerAngles;
                }
            }

            // Following the sub's current transform each frame carries the player along as the sub
            // moves.
            if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var parentSub))
            {
                transform.position = parentSub.transform.localToWorldMatrix.MultiplyPoint(ownerLocalPos);
                transform.rotation = parentSub.transform.rotation * Quaternion.Euler(ownerLocalRot);

                // The physics proxy is repositioned while disabled and then re-enabled, so it sits
                // at the new position.
                mgr.physicsProxy.enabled = false;
                mgr.physicsProxy.transform.position = transform.position;
                mgr.physicsProxy.enabled = true;
            }
        }
    }

    public override void LatePerform()
    {
        if (proxy.Value == null)
        {
            return;
        }

        if (IsController)
        {
            if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var sub))
            {
                ownerLocalPos = sub.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
                ownerLocalRot = (Quaternion.Inverse(sub.transform.rotation) * transform.rotation).eulerAngles;
            }
            else
            {
                ownerLocalPos = transform.position;
                ownerLocalRot = transform.eulerAngles;
            }

            // sub is null here when no parent was found.
            proxy.Value.Set(sub, transform.position, transform.rotation);
        }

        if (!IsController)
        {
            transform.position = proxy.Value.WorldPos;
            transform.rotation = proxy.Value.WorldRot;
        }
    }

    private void OnTriggerStay(Collider other) {
        if (!IsController)
        {
            return;
        }

        SubBehaviour sub;
        // Only colliders whose grandparent holds a SubBehaviour count as being inside a vehicle.
        if (other.transform.parent == null || other.transform.parent.parent == null ||
            !other.transform.parent.parent.TryGetComponent(out sub))
        {
            return;
        }

        lastSubId = sub.id.Value;
        lastSubTime = Time.time;
    }

    /// <summary>
    /// Clearing the recent contact and the parent makes the next frame pick the vehicle parent
    /// again and re-capture the offset from the new position, even when a trigger contact comes
    /// before it.
    /// </summary>
    public void OnTeleport()
    {
        lastSubId = 0;
        lastSubTime = 0.0f;
        ownerParentSubId = -1;
    }
}
