/*
 * Animated menu button that reacts only when its canvas had the highest sorting order seen in the
 * previous frame. Every Update registers its parent canvas in shared static state. The first
 * LateUpdate of each frame publishes the highest order seen and resets the tracker. Hovering
 * slides the content right and blends the colors, and a press plays a short bounce before calling
 * onSelect with data.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Clickable : MonoBehaviour
{
    public delegate void OnSelect(object data);
    static int highestKnownCanvasLayer = 0;
    static int lastHighestKnownCanvasLayer = 0;
    /// <summary>
    /// Adds the canvas's sortingOrder to this frame's maximum and reports whether it equals last
    /// frame's maximum; a null canvas counts as 0, so on the first frame only order-0 canvases
    /// respond.
    /// </summary>
    public static bool RegisterInteractableCanvas(Canvas c)
    {
        int layer = c?.sortingOrder ?? 0;
        highestKnownCanvasLayer = Mathf.Max(highestKnownCanvasLayer, layer);
        return layer == lastHighestKnownCanvasLayer;
    }

    
    public Image bgOuter, bgMid, bgInner, bgShadow;
    public TMP_Text text;
    public GameObject content;
    public OnSelect onSelect;
    public Color primaryColorClicked;
    public Color primaryColorHovered;
    public Color primaryColorDefault;
    public Color secondaryColorClicked;
    public Color secondaryColorHovered;
    public Color secondaryColorDefault;
    public object data;
    float hoverT;
    float? clickTime;
    public float animationSpeed = 5;
    public InputAction selectAction;
    public bool debugLog;

    void OnEnable()
    {
        selectAction = InputSystem.actions.FindAction("Select");
    }

    void LateUpdate()
    {
        // Only the first LateUpdate of the frame passes this test, because it leaves the tracker
        // at -1 for the rest.
        if (highestKnownCanvasLayer >= 0)
        {
            lastHighestKnownCanvasLayer = highestKnownCanvasLayer;
            highestKnownCanvasLayer = -1;
        }
    }

    void Update()
    {
        bool contribute = RegisterInteractableCanvas(GetComponentInParent<Canvas>()); 
        
        if (Cursor.lockState != CursorLockMode.None || !contribute)
        {
            hoverT = 0;
            return;
        }
        
        var rekt = (RectTransform) transform;
        Vector3 mouse = MouseFix.pos;
        // We can't use RectTransform.rect because content could have a nonunit scale.
        Vector2 size = Vector2.Scale(rekt.rect.size, rekt.lossyScale);
        Rect rect = new Rect((Vector2)rekt.position - size * rekt.pivot, size);

        bool hovered = mouse.x >= rect.xMin + 10 && mouse.x <= rect.xMax - 10 && mouse.y >= rect.yMin + 10 &&
                       mouse.y <= rect.yMax - 10;

        hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * (hovered ? 1 : -1) * animationSpeed);

        const float clickDuration = 1.2f;
        var contentTransform = (RectTransform) content.transform;
        if (clickTime != null)
        {
            // t runs from 0 to 1 in 1/animationSpeed seconds, which is 0.2 s at the default 5;
            // without an onSelect the click never clears and stays at its end pose.
            float t = Mathf.Clamp01(((float) (Time.time - clickTime)) * animationSpeed);
            if (t == 1 && onSelect != null)
            {
                onSelect(data);

                clickTime = null;

                hoverT = 0;
            }

            // The curve overshoots and then settles: t=0 gives 0, the peak gives 1.2 and t=1 gives
            // sin(asin(1/1.2))*1.2 = 1, so the inset swings 30, 48, 45.
            t = Mathf.Sin((Mathf.PI - Mathf.Asin(1 / clickDuration)) * t) * clickDuration;
            contentTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 30 + 15 * t, rekt.sizeDelta.x);

            bgInner.color = Color.LerpUnclamped(primaryColorHovered, primaryColorClicked, t);
            bgMid.color = Color.LerpUnclamped(secondaryColorHovered, secondaryColorClicked, t);
            return;
        }
        
        contentTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 30 * hoverT, rekt.sizeDelta.x);
            
        bgInner.color = Color.LerpUnclamped(primaryColorDefault, primaryColorHovered, hoverT);
        bgMid.color = Color.LerpUnclamped(secondaryColorDefault, secondaryColorHovered, hoverT);
        
        if (hovered && selectAction.triggered)
        {
            clickTime = Time.time;
        }
    }
}
