using UnityEngine;

/// <summary>
/// Hides the owner's own head from the camera inside it, unless the debug option says never.
/// </summary>
public class PController_HideMyHead : PController
{
    public Renderer[] headRenderers;

    public bool NeverHide => SettingsManager.Get<string>("debug_neverhidehead", "false") == "true";

    public override bool ShouldRun() => IsOwner;

    public override void LatePerform()
    {
        bool hide = mgr.headCameraPoint.IsCameraHere && !NeverHide;
        foreach (var r in headRenderers)
            r.enabled = !hide;
    }
}
