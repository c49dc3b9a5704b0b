/*
 * An interactable that shows its configured label and teleports the local player, if there is one,
 * to the dest transform's position.
 */
using UnityEngine;

public class DebugTPInteractor : NetInteractable
{
    public string actionText;
    public Transform dest;

    public override string ActionDisplayText(PController_Interactor.Mod modifier)
    {
        return actionText;
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        PControllerManager.me?.TeleportTo(dest.position);

    }
}
