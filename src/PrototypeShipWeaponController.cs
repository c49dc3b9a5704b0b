using UnityEngine;
using UnityEngine.InputSystem;

public class PrototypeShipWeaponController : MonoBehaviour
{
    float lookSensitivity = 45; // how fast the gun turns

    float currentElevation = 180; // current vertical rotation of the gun

    InputAction lookAction;
    private void OnEnable()
    {
        this.lookAction = InputSystem.actions.FindAction("Look");
    }

    void Update()
    {
        // The child is looked up every frame by the exact name "Gun1".
        Transform gunTransform = transform.Find("Gun1");

        Vector2 lookDelta = lookAction.ReadValue<Vector2>();

        // Yaw turns by lookSensitivity degrees per second for each unit of input.
        float newRX = transform.localEulerAngles.y + lookDelta.x * lookSensitivity * Time.deltaTime;

        transform.localEulerAngles = new Vector3(0, newRX, 0);

        currentElevation = Mathf.Clamp(currentElevation - (lookDelta.y * Time.deltaTime * lookSensitivity), 90, 225); // clamp so it doesn't rotate too high or too low

        // World rotation is built from the local yaw, so it matches only while the parent is
        // unrotated.
        gunTransform.rotation = Quaternion.Euler(currentElevation, transform.localEulerAngles.y, 0); // apply the vertical rotation
    }
}
