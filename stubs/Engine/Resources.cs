// Stand-in for Unity's Resources folder (UnityEngine.Resources): assets are JSON files under
// Resources/ beside the program, one asset's serialized fields by name. Enums by name, vectors and
// colours as arrays, a Unity object as its name (a blank placeholder: the art is missing) or a
// prefab as {"name": ..., "children": [...]}, a [SerializeReference] entry's class in "$type".
// Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir)) return new T[0];
            var assets = new List<T>();
            foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                if (Read(doc.RootElement, typeof(T)) is T asset)
                {
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    assets.Add(asset);
                }
            }
            return assets.ToArray();
        }

        static object Read(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return e.GetString();
            if (type == typeof(bool)) return e.GetBoolean();
            if (type.IsEnum) return Enum.Parse(type, e.GetString());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color))
            {
                var f = e.EnumerateArray().Select(x => (float)x.GetDouble()).Concat(new[] { 0f, 0f, 0f, 1f }).ToArray();
                return type == typeof(Vector2) ? new Vector2(f[0], f[1]) : type == typeof(Vector3) ? new Vector3(f[0], f[1], f[2])
                     : type == typeof(Vector4) ? new Vector4(f[0], f[1], f[2], f[3]) : new Color(f[0], f[1], f[2], e.GetArrayLength() > 3 ? f[3] : 1);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = e.EnumerateArray().Select(x => Read(x, elementType)).ToList();
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (type == typeof(GameObject)) return Placeholder(e);
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // Each mention gets its own new, blank object that carries only the name, whereas
                // Unity resolves every reference to one shared loaded asset.
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = e.GetString();
                return o;
            }
            if (e.TryGetProperty("$type", out var typeName)) type = FindType(typeName.GetString());
            var obj = Activator.CreateInstance(type, true);
            var fields = Serializer.SerializedFields(type);
            foreach (var p in e.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f != null) f.SetValue(obj, Read(p.Value, f.FieldType));
            }
            Serializer.ApplyDefaults(obj);
            return obj;
        }

        /// <summary>A blank prefab of that name, with the named children that the code looks up.</summary>
        static GameObject Placeholder(JsonElement e)
        {
            // A new placeholder is built for every mention, so two fields naming the same prefab
            // hold different GameObjects, unlike Unity's single shared prefab asset.
            var go = new GameObject(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetProperty("name").GetString());
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("children", out var children))
                foreach (var c in children.EnumerateArray())
                    Placeholder(c).transform.SetParent(go.transform, false);
            Engine.MarkPrefab(go);
            return go;
        }

        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(name)).First(t => t != null);
    }
}
