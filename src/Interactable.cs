using UnityEngine;

/// <summary>
/// Something the player can point at and use; PController_Interactor shows its text and calls
/// Interact on Select.
/// </summary>
public abstract class Interactable : MonoBehaviour
{
    public virtual bool CanInteract() => true;
    public abstract string ActionDisplayText(PController_Interactor.Mod modifier);
    public abstract void Interact(PController_Interactor.Mod modifier);
}
