/*
 * Base for player controller components coordinated by a PControllerManager. Subclasses report
 * whether they should run and whether they want movement input, look input or physics control.
 * They also override empty hooks for per-frame, fixed-step and server lifecycle work.
 */
using FishNet.Component.Transforming;
using FishNet.Object;
using UnityEngine;

public class PController : NetworkBehaviour
{
    public int priority = 0;

    private string _name;
    public string Name
    {
        get
        {
            // Caches the runtime type name on first access, so each subclass reports its own class
            // name.
            if (_name == null)
                _name = GetType().Name;

            return _name;
        }
    }

    [HideInInspector] public PControllerManager mgr;

    /// <summary>
    /// By default runs on the owner, and only while no Seat is active.
    /// </summary>
    public virtual bool ShouldRun()
    {
        return IsOwner && Seat.anyActiveSeats == false;
    }

    public virtual bool ShouldMovementInputBeActive()
    {
        return false;
    }

    public virtual bool ShouldLookInputBeActive()
    {
        return false;
    }

    public virtual bool ShouldControlPhysics()
    {
        return false;
    }

    /// <summary>
    /// Happens before Perform - Use this instead of Update for preparations that shouldn't be frame dependent.
    /// </summary>
    public virtual void EarlyPerform()
    {
    }

    public virtual void Perform()
    {
    }

    /// <summary>
    /// Happens after Perform.
    /// </summary>
    public virtual void LatePerform()
    {
    }

    public virtual void FixedPerform()
    {
    }

    public virtual void ServerInit()
    {
    }

    public virtual void ServerDestroy()
    {
    }
}
