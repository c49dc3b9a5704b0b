using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Mouse look: turns the body's yaw and pitches the head camera point, clamped to 89 degrees up
/// and down.
/// </summary>
public class PController_Look : PController
{
    /// <summary>
    /// Mouse-delta-sized look input for one call, used while another controller has the look
    /// input (the drill steers with it) or the cursor is free.
    /// </summary>
    public Vector2 overrideInput;

    InputAction lookAction;
    float pitch;

    void OnEnable()
    {
        lookAction = InputSystem.actions.FindAction("Look");
    }

    public override bool ShouldLookInputBeActive() => true;

    public override void Perform()
    {
        var input = (mgr.activeLookInputController == this && Cursor.lockState == CursorLockMode.Locked
            ? lookAction.ReadValue<Vector2>()
            : overrideInput) * EscapeMenuMouseSense.Sense;
        overrideInput = Vector2.zero;

        transform.rotation *= Quaternion.Euler(0, input.x, 0);
        pitch = Mathf.Clamp(pitch - input.y, -89f, 89f);
        mgr.headCameraPoint.transform.localEulerAngles = new Vector3(pitch, 0, 0);
    }
}
