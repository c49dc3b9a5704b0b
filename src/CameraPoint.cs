using UnityEngine;

/// <summary>
/// A place the camera can be: the head, a seat, a gun.
/// </summary>
public class CameraPoint : MonoBehaviour
{
    public bool hideHotbar;
    public float shakeIntensity;
    public float shakeTime;

    public bool IsCameraHere => CameraMgr.instance != null && CameraMgr.instance.lastActivePoint == this;
}
