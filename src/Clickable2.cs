/*
 * Selectable tile that tints its own Image toward colorClicked on hover and stays at colorClicked
 * once pressed, calling onSelect at the moment of the press. A child Image, if there is one,
 * mirrors the inner color darkened. SetClicked lets other code force or clear the pressed state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Clickable2 : MonoBehaviour
{
    public delegate void OnSelect(object data);

    Image bgOuter, bgInner;

    public OnSelect onSelect;
    public float animationSpeed = 5;
    public Color colorClicked;
    Color colorDefault;
    public object data;
    public bool debugLog;
    InputAction actionClick;
    float hoverT;
    float? clickTime;

    void OnEnable()
    {
        bgInner = GetComponent<Image>();
        // The outer image is the first Image below this object, if there is one.
        bgOuter = GetComponentsInChildren<Image>().FirstOrDefault(i => i != bgInner);
        actionClick = InputSystem.actions.FindAction("Select");
        colorDefault = bgInner.color;
    }

    void OnDisable()
    {
        bgInner.color = colorDefault;
    }

    /// <summary>
    /// Setting true backdates clickTime by 10 s, so the animation is already finished and the color
    /// sits at colorClicked; a repeated true leaves a running animation untouched.
    /// </summary>
    public void SetClicked(bool b)
    {
        if (b && clickTime != null)
        {
            return;
        }
        clickTime = b ? Time.time - 10 : null;
    }

    void Update()
    {
        if (Cursor.lockState != CursorLockMode.None)
        {
            hoverT = 0;
            return;
        }
        bool hovered = Extensions.MouseDist((RectTransform) transform) <= 10;

        hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * (hovered ? 1 : -1) * animationSpeed);

        const float clickDuration = 1.2f;
        if (clickTime != null)
        {
            float t = Mathf.Clamp01(((float) (Time.time - clickTime)) * animationSpeed);
            t = Mathf.Sin((Mathf.PI - Mathf.Asin(1 / clickDuration)) * t) * clickDuration;
            bgInner.color = Color.LerpUnclamped(colorDefault, colorClicked, t);

        }
        else
        {

            // At full hover the tint reaches halfway to colorClicked.
            bgInner.color = Color.LerpUnclamped(colorDefault, colorClicked, hoverT * .5f);

            if (hovered)
            {
                if (actionClick.WasPressedThisFrame())
                {
                    clickTime = Time.time;
                    onSelect?.Invoke(data);
                }

            }
        }
        // Multiplying a Color scales alpha too, so the inner alpha is passed to WithA separately.
        if (bgOuter != null) bgOuter.color = (bgInner.color * .8f).WithA(bgInner.color.a);
    }
}
