/*
 * The server spawns two transform proxies owned by the player. The controlling instance turns half
 * its camera pitch into the head bone, cancels the body's local yaw, and copies the body and head
 * poses into the proxies. Every other instance takes body yaw and head rotation from those
 * proxies. All instances then cache the head position and forward, which HeadPosWorld and
 * LookDirectionWorld return.
 */
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

public class PController_PlayerHeadTiltSync : PController
{
    public readonly SyncVar<NetworkObject> headProxy = new();
    public readonly SyncVar<NetworkObject> bodyProxy = new();
    public Transform headTransform;
    public Transform cameraHeadTransform;
    public bool invertXRot;
    private Vector3 lastHeadPosWorld;
    private Vector3 lastHeadForwardWorld;

    public override void ServerInit()
    {
        headProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(headProxy.Value.gameObject, Owner);
        bodyProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(bodyProxy.Value.gameObject, Owner);
    }

    public override void ServerDestroy()
    {
        Despawn(headProxy.Value);
        headProxy.Value = null;
        Despawn(bodyProxy.Value);
        bodyProxy.Value = null;
    }

    public override bool ShouldRun() => true;

    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        headProxy.Value?.GiveOwnership(Owner);
        bodyProxy.Value?.GiveOwnership(Owner);
    }

    public override void LatePerform()
    {
        if (!IsController)
        {
            if (headProxy.Value && bodyProxy.Value)
            {
                mgr.animator.transform.eulerAngles = mgr.animator.transform.eulerAngles.WithY(bodyProxy.Value.transform.rotation.eulerAngles.y);
                headTransform.rotation = headProxy.Value.transform.rotation;
            }
        }
        else
        {
            // Maps the 0–360 Euler angle to a signed one: 350 becomes −10, and the head gets −5,
            // or 5 when inverted.
            var pitch = cameraHeadTransform.eulerAngles.x - (cameraHeadTransform.eulerAngles.x > 180f ? 360 : 0);
            // The Y term undoes the animator's local yaw, so the head keeps a fixed yaw relative
            // to the animator's parent.
            headTransform.localEulerAngles = new(pitch * .5f * (invertXRot ? -1 : 1), -mgr.animator.transform.localEulerAngles.y, 0f);
            if (bodyProxy.Value)
            {
                bodyProxy.Value.transform.position = mgr.animator.transform.position;
                bodyProxy.Value.transform.rotation = mgr.animator.transform.rotation;
            }
            if (headProxy.Value)
            {
                headProxy.Value.transform.position = headTransform.position;
                headProxy.Value.transform.rotation = headTransform.rotation;
            }
        }
        // Recorded after this frame's update, so both properties return the head pose from the
        // latest LatePerform.
        lastHeadPosWorld = headTransform.position;
        lastHeadForwardWorld = headTransform.forward;
    }

    public Vector3 HeadPosWorld => lastHeadPosWorld;
    public Vector3 LookDirectionWorld => lastHeadForwardWorld;
}
