// Stand-in for the Unity engine's object model (UnityEngine): objects with Unity's fake null,
// GameObjects, components, behaviours and transforms. Written for this project from the calls
// its scripts make; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Object gives each instance an id from a process-wide counter and a destroyed flag that
    /// drives fake null. GameObject keeps its components in a list whose first entry is its
    /// Transform, and registers itself with Engine and its colliders with Physics. Changing active,
    /// enabled or parent calls Engine.Refresh. Transform stores only a local pose and works out
    /// world values by walking up the parent chain.
    /// </summary>
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        internal bool destroyed;
        string objectName;

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName ?? "";
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override string ToString() => $"{name} ({GetType().Name})";

        // Unity's fake null: a destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => Serializer.Instantiate(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Serializer.Instantiate(original, null, null, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Serializer.Instantiate(original, position, rotation, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Serializer.Instantiate(original, position, rotation, parent, true);

        /// <summary>Done at the end of the frame; null is ignored.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.QueueDestroy(obj);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity keeps the target alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.ApplyDefaults(so);
            return so;
        }
    }

    /// <summary>
    /// Only Sphere exists here; Unity's enum also has Capsule, Cylinder, Cube, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool isAsset;
        bool active = true;
        public int layer;
        /// <summary>
        /// Any string can be stored, and CompareTag is a plain string comparison, unlike Unity,
        /// where setting a tag that is not defined in the project is rejected.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Refresh(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is Collider col) Physics.colliders.Add(col);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform) || typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type) || type == typeof(Canvas)) MakeRect();
            if (type == typeof(RectTransform)) return transform;
            var c = Attach((Component)Activator.CreateInstance(type, true));
            Serializer.ApplyDefaults(c);
            if (c is Behaviour b) Engine.Refresh(b);
            return c;
        }

        /// <summary>A UI object's Transform becomes a RectTransform, keeping its place in the hierarchy.</summary>
        void MakeRect()
        {
            if (transform is RectTransform) return;
            var old = transform;
            var rt = new RectTransform { go = this };
            rt.CopyPose(old);
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var child in old.children) child.parentT = rt;
            rt.children.AddRange(old.children);
            components[0] = rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components)
                if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !active) return default;
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var child in transform.children)
            {
                c = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(results, includeInactive);
        }
        void CollectInChildren<T>(List<T> results, bool includeInactive)
        {
            if (!includeInactive && !active) return;
            foreach (var c in components)
                if (c is T t) results.Add(t);
            foreach (var child in transform.children)
                child.gameObject.CollectInChildren(results, includeInactive);
        }

        /// <summary>
        /// includeInactive is ignored, so the search also climbs through inactive parents; Unity by
        /// default skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Default-Material" };
            go.AddComponent<SphereCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool live, started, everLive;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.Refresh(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal void CopyPose(Transform t)
        {
            localPos = t.localPos;
            localRot = t.localRot;
            localScl = t.localScl;
        }

        public Transform parent
        {
            get => parentT;
            set => SetParent(value, true);
        }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.Refresh(gameObject);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.children)
                    if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set
            {
                if (parentT == null) { localPos = value; return; }
                var p = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                var s = parentT.lossyScale;
                localPos = new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
            }
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentT == null ? local : parentT.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        /// <summary>
        /// Scales the point component-wise by lossyScale before rotating it. This matches Unity's
        /// matrix transform only when no rotated ancestor has non-uniform scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    /// <summary>
    /// Screen-space UI in pixels: position is the pivot's screen point; anchors are not modelled,
    /// so sizeDelta is the size.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-Vector2.Scale(sizeDelta, pivot), sizeDelta);

        /// <summary>The parent's rect in screen pixels; the screen for a canvas root.</summary>
        Rect ParentRect()
        {
            if (parent is RectTransform p)
            {
                var size = Vector2.Scale(p.sizeDelta, p.lossyScale);
                return new Rect((Vector2)p.position - Vector2.Scale(size, p.pivot), size);
            }
            return new Rect(0, 0, Screen.width, Screen.height);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var pr = ParentRect();
            var p = position;
            if (edge == Edge.Left || edge == Edge.Right)
            {
                sizeDelta = new Vector2(size, sizeDelta.y);
                p.x = edge == Edge.Left ? pr.xMin + inset + size * pivot.x : pr.xMax - inset - size * (1 - pivot.x);
            }
            else
            {
                sizeDelta = new Vector2(sizeDelta.x, size);
                p.y = edge == Edge.Bottom ? pr.yMin + inset + size * pivot.y : pr.yMax - inset - size * (1 - pivot.y);
            }
            position = p;
        }
    }
}
