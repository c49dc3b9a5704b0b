/*
 * While the controlling instance has no valid owner connection, takes over physics, look and
 * movement input, and keeps the physics proxy pinned to the transform.
 */
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PController_SpawnAnim : PController
{
    public override bool ShouldRun()
    {
        return IsController && !Owner.IsValid;
    }

    public override bool ShouldControlPhysics()
    {
        return ShouldRun();
    }

    public override bool ShouldLookInputBeActive()
    {
        return ShouldRun();
    }

    public override bool ShouldMovementInputBeActive()
    {
        return ShouldRun();
    }

    public override void Perform()
    {
        mgr.physicsProxy.enabled = false;
        mgr.physicsProxy.transform.position = transform.position;
        mgr.physicsProxy.enabled = true;
    }
}
