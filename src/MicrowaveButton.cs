/*
 * Clickable prop whose prompt is its message field and whose interaction calls the onClick
 * delegate assigned by its owner, if any.
 */
using UnityEngine.Events;


public class MicrowaveButton : Interactable
{
    public UnityAction onClick;
    public string message;

    public override string ActionDisplayText(PController_Interactor.Mod modifier)
        => message;

    public override void Interact(PController_Interactor.Mod modifier)
    {
        if (onClick != null)
            onClick();
    }
}
