/*
 * Places the right hand each frame on the controlling side. EarlyPerform clears the target, other
 * code may set one through MoveRightHandTo, and LatePerform puts the hand there or at rest. That
 * pose is then written into a proxy relative to the current sub, and other peers copy the proxy's
 * world position. The server creates the proxy, passes its ownership on with the player's, and
 * despawns it.
 */
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using UnityEngine;

/// <summary>
/// Places the right hand where a controller sends it this frame (else at rest) and syncs it through
/// a proxy that others follow.
/// </summary>
public class PController_HandSync : PController
{
    /// <summary>
    /// Shoulder, elbow, hand.
    /// </summary>
    public Transform[] rightArmTransforms;
    public Vector3? rhDestWP;
    public readonly SyncVar<NetTransformProxy> rhProxy = new();

    Vector3 handRestLocalPos;

    void OnEnable()
    {
        // Element 2 is the hand; its starting local position serves as the rest pose.
        handRestLocalPos = rightArmTransforms[2].localPosition;
    }

    public void MoveRightHandTo(Vector3 wp)
    {
        rhDestWP = wp;
    }

    public override bool ShouldRun() => true;

    public override void ServerInit() => rhProxy.Value = NetTransformProxy.ServerCreate(this);

    public override void ServerDestroy()
    {
        if (rhProxy.Value != null)
        {
            rhProxy.Value.ServerDestroy();
            rhProxy.Value = null;
        }
    }

    public override void OnOwnershipServer(NetworkConnection prevOwner) => rhProxy.Value?.GiveOwnership(Owner);

    public override void EarlyPerform()
    {
        if (IsController) rhDestWP = null;
    }

    public override void LatePerform()
    {
        var hand = rightArmTransforms[2];
        if (IsController)
        {
            if (rhDestWP.HasValue) hand.position = rhDestWP.Value;
            else hand.localPosition = handRestLocalPos;
            rhProxy.Value?.Set(mgr.sub, hand.position, hand.rotation);
        }
        else if (rhProxy.Value != null)
        {
            hand.position = rhProxy.Value.WorldPos;
        }
    }
}
