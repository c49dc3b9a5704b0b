/*
 * On each enable, turns off every active renderer on this object and its children.
 */
using UnityEngine;

public class HideOnStart : MonoBehaviour
{
    private void OnEnable()
    {
        foreach (var r in GetComponentsInChildren<Renderer>())
            r.enabled = false;
    }
}
