/*
 * Draws the item being dragged at the mouse position. Each LateUpdate it reads the drag source
 * from PController_Alt and the item from the player's inventory, so it follows the state set
 * during Update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MouseDraggedItem : MonoBehaviour
{
    public Image img;
    public TMP_Text countText;

    int displayedId;
    int displayedCount;

    void LateUpdate()
    {
        var me = PController_Alt.me;
        if (me == null)
        {
            return;
        }

        if (me.DragSourceSlot == null)
        {
            if (displayedId != 0)
            {
                displayedId = 0;
                displayedCount = 0;
                img.enabled = false;
                countText.enabled = false;
            }
        }
        else
        {
            var (_, srcIx, srcCont) = P_PlayerInvController.me.CombinedIxToContainerIdAndIndex((int) me.DragSourceSlot);
            var item = srcCont[srcIx];
            // At a mouse height of 180 or more the item is treated as absent, so the icon hides.
            if (MouseFix.pos.y >= 180)
            {
                item = null;
            }
            
            // The sprite and text are refreshed only when the shown id or count changes.
            if ((item?.id ?? 0) != displayedId)
            {
                displayedId = item?.id ?? 0;
                img.sprite = item?.def?.sprite;
                img.enabled = img.sprite != null;
            }

            if ((item?.count ?? 0) != displayedCount)
            {
                displayedCount = item?.count ?? 0;
                countText.text = displayedCount.ToString();
                // The count is shown only for stackable items, and with no definition the stack
                // size is taken as 1.
                countText.enabled = (item?.def?.maxStackSize ?? 1) > 1;
            }
        }
        
        var rekt = (RectTransform)transform;
        rekt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MouseFix.pos.x - rekt.sizeDelta.x / 2f,
            rekt.sizeDelta.x);
        rekt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, MouseFix.pos.y - rekt.sizeDelta.y / 2f,
            rekt.sizeDelta.y);
    }
}
