using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Puts the main camera at the active camera point: the local player's seat's, else the local
/// body's head.
/// </summary>
public class CameraMgr : MonoBehaviour
{
    public static CameraMgr instance;
    public CameraPoint lastActivePoint;

    void OnEnable()
    {
        instance = this;
    }

    void LateUpdate()
    {
        var seat = Seat.MySeat();
        lastActivePoint = seat != null && seat.cameraPoint != null ? seat.cameraPoint
            : PControllerManager.me ? PControllerManager.me.headCameraPoint : null;
        if (lastActivePoint == null) return;

        var cam = Camera.main.transform;
        cam.SetPositionAndRotation(lastActivePoint.transform.position, lastActivePoint.transform.rotation);
        // Shakes while shakeTime lasts, by up to a tenth of the intensity in metres.
        if (lastActivePoint.shakeTime > 0)
        {
            lastActivePoint.shakeTime -= Time.deltaTime;
            cam.position += Random.insideUnitSphere * lastActivePoint.shakeIntensity * 0.1f;
        }
    }

    /// <summary>
    /// The action's value while that point has the camera, else default.
    /// </summary>
    public static T ReadInputIfActive<T>(InputAction action, CameraPoint point) where T : struct
    {
        return instance != null && instance.lastActivePoint == point ? action.ReadValue<T>() : default;
    }
}
