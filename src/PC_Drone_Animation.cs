/*
 * Feeds the controlling drone's speed into the animator and, on every instance, spins the
 * propeller and keeps the model level.
 */
using UnityEngine;

public class PC_Drone_Animation : PC_Animation
{
    public Transform propeller;

    void OnEnable()
    {

    }

    public override void UpdateAnimator()
    {
        if (mgr.IsController)
        {
            mgr.animator?.SetFloat("Velocity", mgr.lastUpdateLocalMovementSpeed);
            mgr.animator?.SetFloat("VelClamp01", Mathf.Clamp01(mgr.lastUpdateLocalMovementSpeed));
        }

        // Time.time times 3600 degrees about local up gives ten full turns per second.
        propeller.localEulerAngles = Vector3.up * Time.time * 360 * 10;

        // Zeroes pitch and roll, keeping only yaw.
        mgr.animator.transform.localEulerAngles = new Vector3( 0, mgr.animator.transform.localEulerAngles.y, 0);
    }
}
