/*
 * Tracks enabled instances in a static list that DebugMenu offers as teleport spots.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugTPTarget : MonoBehaviour
{
    public static List<DebugTPTarget> targets = new List<DebugTPTarget>();

    private void OnEnable()
    {
        targets.Add(this);
    }
    private void OnDisable()
    {
        targets.Remove(this);
    }
}
