// Stand-in for Unity's visual scripting helpers (Unity.VisualScripting) that the scripts call:
// value conversion and AddComponent on a component. Written for this project.
using System;
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ConversionUtility
    {
        public static object ConvertTo(object value, Type type) => type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}
