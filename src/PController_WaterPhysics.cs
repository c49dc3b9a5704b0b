/*
 * Swims the player while SubBehaviour.AnyAirAt reports no air at the knees. ShouldControlPhysics
 * updates inWater from that test. Perform turns move and rise input, or consumed overrideInputs,
 * into head-relative movement that the physics proxy applies when this is the active physics
 * controller.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_WaterPhysics : PController
{
    public Transform headCameraTransform;
    public Transform kneesTransform;

    public float swimSpeedModifier = 0.4f;
    public float waterStrokeDuration = 1.5f;

    InputAction moveAction;
    InputAction riseAction;

    float waterMoveStartTime = 0;

    public bool inWater;

    public Vector3 subRelativePos;

    public Vector3 overrideInputs;

    private void OnEnable()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        riseAction = InputSystem.actions.FindAction("Rise");
    }

    public override bool ShouldControlPhysics()
    {
        inWater = !SubBehaviour.AnyAirAt(kneesTransform.position);
        return inWater;
    }

    public override bool ShouldRun()
    {
        return IsController;
    }

    public override bool ShouldMovementInputBeActive()
    {
        return inWater && Seat.anyActiveSeats == false;
    }

    public override void Perform()
    {
        bool controllingMovement = mgr.activeMovementInputController == this;
        bool controllingPhysics = mgr.activePhysicsController == this;

        Vector2 movementValue = controllingMovement ? moveAction.ReadValue<Vector2>() : new Vector2(overrideInputs.x, overrideInputs.z);
        float movementValueY = controllingMovement ? riseAction.ReadValue<Vector2>().y : overrideInputs.y;

        overrideInputs = Vector3.zero;

        if(controllingPhysics)
        {
            Vector3 movement = (headCameraTransform.right   * movementValue.x +
                                headCameraTransform.forward * movementValue.y +
                                headCameraTransform.up      * movementValueY).normalized;

            if (movement.magnitude > 0)
            {
                // Each stroke starts at full speed and decays linearly to 0.3 of it over
                // waterStrokeDuration, then restarts. With a duration of 1.5 s, 0.75 s in gives t
                // 0.5 and a multiplier of 0.65.
                float t = Mathf.Clamp01((Time.time - waterMoveStartTime) / waterStrokeDuration);
                if (t == 1)
                {
                    waterMoveStartTime = Time.time;
                    t = 0;
                }

                float speedMult = (1 - t) * 0.7f + 0.3f;
                Vector3 offset = movement * Time.deltaTime * speedMult * swimSpeedModifier;

                mgr.physicsProxy.Move(offset);
                transform.position = mgr.physicsProxy.transform.position;
            }
        }
    }
}
