/*
 * Shows the owning player's name above their head, hiding it while the camera sits at that head
 * point. It retries the session name lookup each visible frame until it succeeds, and turns to
 * face the main camera.
 */
using TMPro;
using UnityEngine;

public class NamePlate : MonoBehaviour
{
    public TMP_Text nameText;

    bool lastHidden;
    bool nameInitialized;

    PControllerManager mgr;
    CameraPoint headPoint;

    void OnEnable()
    {
        mgr = GetComponentInParent<PControllerManager>();
        headPoint = mgr.headTransform.GetComponent<CameraPoint>();
    }

    void LateUpdate()
    {
        bool hide = headPoint.IsCameraHere;

        if(hide != lastHidden)
        {
            lastHidden = hide;
            nameText.enabled = !hide;
        }

        if(!hide && !nameInitialized)
        {
            if(SessionInfo.TryGetName(mgr.Owner.ClientId, out string name))
            {
                nameInitialized = true;
                nameText.text = name;
            }
        }

        if (!hide) transform.LookAt(Camera.main.transform);
    }
}
