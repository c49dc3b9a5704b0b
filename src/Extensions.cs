/*
 * Static extension helpers for GameObjects, vectors, transforms, colors and UI rects. Most are
 * pure value helpers. RecursivelySetLayer walks the hierarchy depth-first, and
 * GetClonedChildMaterials swaps shared materials for per-renderer copies and returns them in a
 * reused static list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Layer 7 is applied only to objects still on layer 0; an object on any other layer stops the
    /// walk, so its children keep their layers too.
    /// </summary>
    public static void RecursivelySetNoRadar(this GameObject go) => RecursivelySetLayer(go, 7, onlyIfDefault: true);
    public static void RecursivelySetLayer(this GameObject go, int layer, bool onlyIfDefault = false)
    {
        if (onlyIfDefault && go.layer != 0) return;
        go.layer = layer;

        for (int i = 0; i < go.transform.childCount; i++)
        {
            GameObject child = go.transform.GetChild(i).gameObject;
            if (child == null) continue;
            child.RecursivelySetLayer(layer, onlyIfDefault);
        }
    }

    public static Vector2 XY(this Vector3 vec)
    {
        return new Vector2(vec.x, vec.y);
    }
    public static Vector2 XZ(this Vector3 vec)
    {
        return new Vector2(vec.x, vec.z);
    }

    public static Vector3 WithX(this Vector3 vec, float x)
    {
        return new Vector3(x, vec.y, vec.z);
    }
    public static Vector3 WithY(this Vector3 vec, float y)
    {
        return new Vector3(vec.x, y, vec.z);
    }
    public static Vector3 WithZ(this Vector3 vec, float z)
    {
        return new Vector3(vec.x, vec.y, z);
    }
    public static Vector4 WithW(this Vector3 vec, float w)
    {
        return new Vector4(vec.x, vec.y, vec.z, w);
    }

    //world pos -> local pos s.t. we get the world pos we want
    public static void WithUX(this Transform t, float x)
    {
        // With a lossy x scale of 4, a requested x of 2 sets the local x to 0.5.
        t.localPosition = t.localPosition.WithX(x / t.lossyScale.x);
    }
    public static void WithUY(this Transform t, float y)
    {
        t.localPosition = t.localPosition.WithY(y / t.lossyScale.y);
    }
    public static void WithUZ(this Transform t, float z)
    {
        t.localPosition = t.localPosition.WithZ(z / t.lossyScale.z);
    }

    public static Vector3 RGB(this Color c)
    {
        return new Vector3(c.r, c.g, c.b);
    }

    public static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Reused static buffers avoid allocations on each call; the returned list is one of them, so
    /// the next call clears and refills it.
    /// </summary>
    static List<Renderer> tmpChildRenderers = new();
    static List<Material> tmpChildMats = new();
    static List<Material> tmpChildRendererMats = new();
    public static List<Material> GetClonedChildMaterials(this GameObject go)
    {
        tmpChildRenderers.Clear();
        tmpChildMats.Clear();
        go.GetComponentsInChildren(tmpChildRenderers);
        foreach (var child in tmpChildRenderers)
        {
            if (child == null)
                continue;

            child.GetSharedMaterials(tmpChildRendererMats);
            bool rendererClone = false;
            for (int i = 0; i < tmpChildRendererMats.Count; i++)
            {
                Material mat = tmpChildRendererMats[i];
                // A material is cloned only if its name lacks "(Clone)", which Instantiate
                // appends, so a later call reuses the existing copies instead of cloning again.
                if (!mat.name.Contains("(Clone)"))
                {
                    tmpChildRendererMats[i] = mat = GameObject.Instantiate(tmpChildRendererMats[i]);
                    rendererClone = true;
                }
                tmpChildMats.Add(mat);
            }
            // Materials are written back only when at least one clone was made.
            if (rendererClone)
                child.SetSharedMaterials(tmpChildRendererMats);
            tmpChildRendererMats.Clear();
        }
        return tmpChildMats;
    }

    public static Color WithA(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }

    public static float EaseInOut(this float x)
    {
        // Quadratic ease: 0.25 maps to 0.125 and 0.75 maps to 1 - 0.25/2 = 0.875, and both halves
        // give 0.5 at x = 0.5.
        return x < 0.5 ? 2 * x * x : 1 - Mathf.Pow(-2 * x + 2, 2) / 2;
    }


    /// <summary>
    /// The cast throws InvalidCastException if the transform is not a RectTransform.
    /// </summary>
    public static float MouseDist(this Transform t) => MouseDist((RectTransform)t);
    public static float MouseDist(this RectTransform rt)
    {
        Vector2 mouse = MouseFix.pos;
        // Builds the world rect from size times lossy scale, shifted by the pivot. The largest
        // per-axis gap is negative inside the rect and positive outside: for x from 0 to 100 and a
        // mouse at x 120, it is 20.
        Vector2 size = Vector2.Scale(rt.rect.size, rt.lossyScale);

        Rect rect = new Rect((Vector2)rt.position - size * rt.pivot, size);

        return Mathf.Max(rect.xMin - mouse.x, rect.yMin - mouse.y, mouse.x - rect.xMax, mouse.y - rect.yMax);
    }

    public static float DistTo(this Transform t, Transform other)
    {
        return (t.position - other.position).magnitude;
    }
    public static float DistTo(this Transform t, MonoBehaviour other)
    {
        return t.DistTo(other.transform);
    }
}
