// Stand-in for Unity's serializer (UnityEngine), as Instantiate and asset loading use it:
// serialized fields are public or [SerializeField], not static, not readonly; a clone gets fresh
// components (their field initializers run) and copies of the serialized fields, with references
// into the original hierarchy pointing at the clones. Strings, arrays and lists are never null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                        && IsSerializable(f.FieldType, f.IsDefined(typeof(SerializeReference))))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool byReference)
        {
            // Arrays and lists nested in arrays or lists pass this check, whereas Unity does not
            // serialize a field such as int[][] or List<List<int>>.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], byReference);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Namespace == typeof(Object).Namespace) return true; // Vector3, Color, LayerMask...
            if (byReference) return !t.IsValueType;
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null);
        }

        /// <summary>
        /// Unity's defaults: no serialized string, array, list or [Serializable] value is null, also
        /// inside [Serializable] values (to Unity's depth limit).
        /// </summary>
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) f.SetValue(obj, "");
                    else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType || (!typeof(Object).IsAssignableFrom(t) && !f.IsDefined(typeof(SerializeReference))))
                        f.SetValue(obj, v = Activator.CreateInstance(t, true));
                }
                if (v is IList list)
                {
                    foreach (var e in list) if (e != null && e is not Object && !e.GetType().IsPrimitive && e is not string) ApplyDefaults(e, depth + 1);
                }
                else if (v != null && v is not Object && v is not string && !t.IsValueType)
                {
                    ApplyDefaults(v, depth + 1);
                }
            }
        }


        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is not Component && original is not GameObject)
            {
                var copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(source, map);
            clone.isAsset = true; // no messages until the whole hierarchy is built and placed
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c)
                    CopyFields(c, pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldSpace);
            if (position != null) clone.transform.position = position.Value;
            if (rotation != null) clone.transform.rotation = rotation.Value;
            clone.isAsset = false;
            Engine.Refresh(clone);
            return (T)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            map[source] = go;
            go.isAsset = true;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyPose(source.transform);
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (var child in source.transform.children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            go.isAsset = false;
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            ApplyDefaults(to);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            // Each occurrence gets its own copy, so two [SerializeReference] fields that share one
            // instance end up with separate instances in the clone, whereas Unity keeps such a
            // shared reference shared within the object.
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
