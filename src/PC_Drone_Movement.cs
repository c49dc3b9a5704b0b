/*
 * Moves the drone through its physics proxy from camera-relative input. When this component holds
 * movement input it reads the Move and Rise actions; otherwise it uses the public overrideInputs
 * vector, with y as rise. The direction is built from the head camera's right, forward and up axes
 * and normalized, so diagonal input is no faster. It is then scaled per second by runSpeed while
 * Sprint is pressed, or by moveSpeed otherwise.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PC_Drone_Movement : PController
{
    InputAction moveAction;
    InputAction riseAction;
    InputAction runAction;
    public Vector3 subRelativePos;
    public Vector3 overrideInputs;

    public float moveSpeed;
    public float runSpeed;

    void OnEnable()
    {
        moveAction = InputSystem.actions.FindAction("Move", false);
        riseAction = InputSystem.actions.FindAction("Rise", false);
        runAction = InputSystem.actions.FindAction("Sprint", false);
    }

    public override bool ShouldControlPhysics()
    {
        return true;
    }

    public override bool ShouldRun()
    {
        return IsController;
    }

    public override bool ShouldMovementInputBeActive()
    {
        return !Seat.anyActiveSeats;
    }

    public override void Perform()
    {
        bool controlsMoveInput = mgr.activeMovementInputController == this;
        bool controlsPhysics = mgr.activePhysicsController == this;

        Vector2 inputs = controlsMoveInput ? moveAction.ReadValue<Vector2>() : new Vector2(overrideInputs.x, overrideInputs.z);
        float riseAmount = controlsMoveInput ? riseAction.ReadValue<Vector2>().y : overrideInputs.y;
        // Override inputs last for one Perform call, so the drone stops unless they are set again
        // every frame.
        overrideInputs = Vector3.zero;

        if (controlsPhysics)
        {
            var add = (mgr.headCameraPoint.transform.right * inputs.x + mgr.headCameraPoint.transform.forward * inputs.y + mgr.headCameraPoint.transform.up * riseAmount);

            add = add.normalized;

            if (add.magnitude > 0)
            {
                Vector3 moveAmount = add * Time.deltaTime * (runAction.IsPressed() ? runSpeed : moveSpeed);
                mgr.physicsProxy.Move(moveAmount);
                // The drone's own transform follows the proxy after it moves.
                transform.position = mgr.physicsProxy.transform.position;
            }
        }
    }
}
