using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The pointer position in screen pixels: the Point action, or the screen centre while the cursor
/// is locked.
/// </summary>
public static class MouseFix
{
    public static Vector2 pos => Cursor.lockState == CursorLockMode.Locked
        ? new Vector2(Screen.width / 2f, Screen.height / 2f)
        : InputSystem.actions.FindAction("Point").ReadValue<Vector2>();
}
