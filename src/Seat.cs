using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// A seat one player sits in: while seated the camera takes the seat's point and the body's
/// controllers stop; Leave stands up.
/// </summary>
public class Seat : NetInteractable
{
    static readonly List<Seat> allSeats = new List<Seat>();

    public CameraPoint cameraPoint;
    /// <summary>
    /// The sitter's client id; -1 while the seat is free.
    /// </summary>
    public readonly SyncVar<int> sitterConnId = new(-1, new SyncTypeSettings());

    InputAction leaveAction;

    /// <summary>
    /// The seat the local connection sits in, or null.
    /// </summary>
    public static Seat MySeat()
    {
        foreach (var seat in allSeats)
            if (seat.sitterConnId.Value >= 0 && seat.sitterConnId.Value == seat.LocalConnection.ClientId)
                return seat;
        return null;
    }

    public static bool anyActiveSeats => MySeat() != null;

    void OnEnable()
    {
        allSeats.Add(this);
        leaveAction = InputSystem.actions.FindAction("Leave");
        SeatEnable();
    }

    void OnDisable()
    {
        allSeats.Remove(this);
    }

    void Update()
    {
        if (MySeat() == this && leaveAction.WasPressedThisFrame())
            LeaveSeat();
        SeatUpdate();
    }

    protected virtual void SeatEnable() { }
    protected virtual void SeatUpdate() { }

    public override bool CanInteract() => sitterConnId.Value < 0;
    public override string ActionDisplayText(PController_Interactor.Mod modifier) => "Sit";
    public override void Interact(PController_Interactor.Mod modifier) => Sit();

    [ServerRpc(RequireOwnership = false)]
    void Sit(NetworkConnection caller = null)
    {
        if (sitterConnId.Value < 0)
            sitterConnId.Value = caller.ClientId;
    }

    [ServerRpc(RequireOwnership = false)]
    public void LeaveSeat(NetworkConnection caller = null)
    {
        if (sitterConnId.Value == caller.ClientId)
            sitterConnId.Value = -1;
    }
}
