/*
 * Base hook for driving an animator through a PControllerManager; empty by default.
 */
using UnityEngine;

public class PC_Animation : MonoBehaviour
{
    [HideInInspector]
    public PControllerManager mgr;

    public virtual void UpdateAnimator()
    {
    }
}
