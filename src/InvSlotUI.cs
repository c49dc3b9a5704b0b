/*
 * Visual state of one inventory slot widget, animated only when its owner calls UpdateHovered each
 * frame: selection lifts the content and hover brightens the outlines.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InvSlotUI : MonoBehaviour
{
    public int hotbarIx;

    public int displayedId;
    public int displayedCount;
    public TMP_Text hotkeyTxt;
    public RectTransform content;
    public Image bg;
    public bool showCell = true;
    public Image itemSprite;
    public Image restrictionSprite;
    public Image handOverlay;
    public RawImage durability;
    public RawImage durabilityBG;
    public List<Image> outlines;
    List<float> outlineStartingAlpha;
    public TMP_Text countText;
    public bool selected;
    float selectedT;
    public float hoveredT;

    void OnEnable()
    {
        // Starting alphas are captured on the first enable only, so later re-enables do not record
        // alphas already raised by hover.
        if (outlineStartingAlpha != null) return;
        outlineStartingAlpha = new List<float>();
        foreach (var o in outlines) outlineStartingAlpha.Add(o.color.a);
    }

    public void UpdateHovered(bool hovered)
    {
        selectedT = Mathf.Clamp01(selectedT + Time.deltaTime * 10f * (selected ? 1 : -1));
        // selectedT moves at 10 per second, lifting the content up to 16 units in 0.1 s.
        content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, selectedT * 16, content.sizeDelta.y);

        float spd = 5;
        hoveredT = Mathf.Clamp01(hoveredT + Time.deltaTime * (hovered ? 1 : -1) * spd);

        bg.enabled = showCell;
        for (int i = 0; i < outlines.Count; i++)
        {
            var o = outlines[i];
            o.enabled = showCell;
            // Hover adds up to 1 to each outline's starting alpha over 0.2 s, clamped at 1.
            o.color = new Color(o.color.r, o.color.g, o.color.b, Mathf.Clamp01(outlineStartingAlpha[i] + hoveredT));
        }
    }
}
