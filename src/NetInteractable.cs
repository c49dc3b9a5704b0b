/*
 * Gives a NetworkBehaviour the same members as Interactable, so the interactor can find and use
 * networked objects.
 */
using FishNet.Object;

/// <summary>
/// A networked Interactable.
/// </summary>
public abstract class NetInteractable : NetworkBehaviour
{
    public virtual bool CanInteract() => true;
    public abstract string ActionDisplayText(PController_Interactor.Mod modifier);
    public abstract void Interact(PController_Interactor.Mod modifier);
}
