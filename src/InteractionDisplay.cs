using TMPro;
using UnityEngine;

/// <summary>
/// Shows the action the player can take: the override of this frame, else the interactor's.
/// </summary>
public class InteractionDisplay : MonoBehaviour
{
    /// <summary>
    /// Set each frame by whoever owns the prompt; cleared after it is shown.
    /// </summary>
    public static string overrideActionText;
    public TMP_Text text;

    void LateUpdate()
    {
        var interactor = PControllerManager.me ? PControllerManager.me.GetComponent<PController_Interactor>() : null;
        text.text = overrideActionText ?? (Seat.anyActiveSeats ? null : interactor?.actionText) ?? "";
        overrideActionText = null;
    }
}
