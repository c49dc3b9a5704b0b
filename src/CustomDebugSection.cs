using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A section of the debug menu that a feature adds while it is enabled.
/// </summary>
public class CustomDebugSection : MonoBehaviour
{
    public static List<CustomDebugSection> allSections = new List<CustomDebugSection>();
    public string sectionName;

    void OnEnable()
    {
        allSections.Add(this);
    }

    void OnDisable()
    {
        allSections.Remove(this);
    }

    /// <summary>
    /// Draws the section's GUILayout controls.
    /// </summary>
    public virtual void OnSection()
    {
    }
}
