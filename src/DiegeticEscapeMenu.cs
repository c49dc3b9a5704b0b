using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The in-world escape menu, opened and closed by the Menu action; the cursor is free while it
/// shows.
/// </summary>
public class DiegeticEscapeMenu : MonoBehaviour
{
    public static bool showing;

    InputAction menuAction;

    void OnEnable()
    {
        menuAction = InputSystem.actions.FindAction("Menu");
    }

    void OnDisable()
    {
        showing = false;
        CursorManager.SetCursorRequested(this, false);
    }

    void Update()
    {
        if (menuAction.WasPressedThisFrame())
        {
            showing = !showing;
            CursorManager.SetCursorRequested(this, showing);
        }
    }
}
