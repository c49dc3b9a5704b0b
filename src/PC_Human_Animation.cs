/*
 * On the controlling side only, passes the manager's movement speed, that speed clamped to 0..1,
 * and the water physics in-water flag to the animator when its reference is not null.
 */
using UnityEngine;

public class PC_Human_Animation : PC_Animation
{
    [HideInInspector] public PController_WaterPhysics waterPhysics;

    private void OnEnable()
    {
        waterPhysics = GetComponent<PController_WaterPhysics>();
    }

    public override void UpdateAnimator()
    {
        if(mgr.IsController)
        {
            mgr.animator?.SetFloat("Velocity", mgr.lastUpdateLocalMovementSpeed);
            mgr.animator?.SetFloat("VelClamp01", Mathf.Clamp01(mgr.lastUpdateLocalMovementSpeed));
            mgr.animator?.SetBool("Swimming", waterPhysics.inWater);
        }
    }
}
