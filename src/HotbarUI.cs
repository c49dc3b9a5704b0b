/*
 * Builds and lays out the row of inventory slots for the player's hands, hotbar and equipment,
 * plus a column of nested slots above any item that is itself a container. Each Update first
 * animates the drop zone shown while an item is dragged. It then rebuilds the slot widgets when
 * the hotbar container id changes and applies scroll and number-key selection. Finally it
 * positions every slot through UpdateOneSlot and UpdateNestedSlots, which also record hoveredIx
 * and mouseDistance. Slots share one combined index: 0 is the hands, then the hotbar, then
 * equipment, and nested slots use 1000 + 100 * parent + j.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HotbarUI : MonoBehaviour
{
    public static HotbarUI instance;

    public Transform content;
    public GameObject slotPrefab;
    public Sprite defaultItemSprite;
    public InputAction selectAction;
    public bool selectedItemIsInHand;
    public bool dropHovered;
    public TMP_Text selectionNameText;
    public bool enableInputs = true;

    ContainerSpawner hands;
    ContainerSpawner hotbar;
    ContainerSpawner equipment;
    InvSlotUI handSlot;
    List<List<InvSlotUI>> nestedSlots = new List<List<InvSlotUI>>();
    List<InvSlotUI> hotbarSlots = new List<InvSlotUI>();
    List<InvSlotUI> equipSlots = new List<InvSlotUI>();

    InputAction[] selectSlotActions;
    InputAction changeSlotAction;

    /// <summary>
    /// Combined index of the slot under the mouse from the latest layout pass; the input step reads
    /// the value left by the previous frame, since layout resets it afterwards.
    /// </summary>
    public int? hoveredIx;
    float dropHoverT;
    public Image dropZone, dropZoneBorder;
    float dzAlpha;
    bool dropZoneShowing = true;
    bool lastWasHidden; 
    InvSlotUI handsSlot;
    float slotChangeTime = -1;
    public float mouseDistance = 1000;

    int lastHotbarId;

    void OnEnable()
    {
        instance = this;
        dzAlpha = dropZone.color.a;
    }

    /// <summary>
    /// Returns at once while the hotbar container id is unchanged; otherwise it destroys every slot
    /// widget, rebuilds them from the current hands, hotbar and equipment containers, and looks up
    /// the number-key actions again.
    /// </summary>
    void TryInitializeSlots()
    {
        hotbar = P_PlayerInvController.me?.hotbar;
        int hotbarId = hotbar?.containerId?.Value ?? 0; 
        if (hotbarId == lastHotbarId)
        {
            return;
        }

        lastHotbarId = hotbarId;

        // Erase everything if the hotbar container changes
        if (handsSlot != null)
        {
            Destroy(handsSlot.gameObject);
        }
        
        handsSlot = null;
        
        foreach (var hotbarSlot in hotbarSlots)
        {
            Destroy(hotbarSlot.gameObject);
        }
        
        hotbarSlots.Clear();
        
        foreach (var equipSlot in equipSlots)
        {
            Destroy(equipSlot.gameObject);
        }
        
        equipSlots.Clear();

        foreach (var list in nestedSlots)
        {
            foreach (var slot in list)
            {
                Destroy(slot.gameObject);
            }
            list.Clear();
        }
        nestedSlots.Clear();
            
        hands = P_PlayerInvController.me?.hands;
        
        if (hands != null)
        {
            var slot = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
            handsSlot = slot;
            slot.gameObject.transform.SetParent(content);
            handSlot = slot;
        }
        
        for (int i = 0; i < hotbar?.Count; i++)
        {
            var slot = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
            slot.gameObject.transform.SetParent(content);
            hotbarSlots.Add(slot);
        }
            
        equipment = P_PlayerInvController.me?.equipment;
        for (int i = 0; i < equipment?.Count; i++)
        {
            var slot = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
            slot.gameObject.transform.SetParent(content);
            equipSlots.Add(slot);

            // A restriction applies to this slot when its index matches or is -1, and later
            // matches overwrite earlier ones.
            for (int j = 0; j < equipment.data?.slotRestrictions?.Length; j++)
            {
                var restriction = equipment.data.slotRestrictions[j];
                if (restriction.spriteName != "")
                    if (restriction.index == i || restriction.index == -1)
                    {
                        slot.restrictionSprite.sprite = Stuff.NamedSprites[restriction.spriteName];
                        slot.restrictionSprite.enabled = true;
                    }
            }
            
        }

        // There is one action per combined index from 0 to the hotbar count, named from Hotbar1
        // upward, so the hands slot answers to Hotbar1.
        var nPlusOne = (hotbar?.Count ?? 0) + 1;
        selectSlotActions = new InputAction[nPlusOne];
        for (int i = 0; i < nPlusOne; i++)
        {
            selectSlotActions[i] = InputSystem.actions.FindAction("Hotbar" + (i + 1));
        }
        changeSlotAction = InputSystem.actions.FindAction("Zoom");
    }

    void Update()
    {
        bool newDZ = PController_Alt.me?.DragSourceSlot != null && CursorManager.MouseAvailable;
        if (dropZoneShowing != newDZ)
        {
            dropZoneShowing = newDZ;
            dropZone.gameObject.SetActive(newDZ);
        }

        if (dropZoneShowing)
        {
            // The largest axis distance from the mouse to the rectangle, 0 when inside, so being
            // within 5 pixels counts as hovered.
            float dropDist = 0;
            RectTransform t = dropZone.rectTransform;
            Vector2 size = Vector2.Scale(t.rect.size, t.lossyScale);
            Rect rect = new Rect((Vector2)t.position - size * t.pivot, size);
            var mPos = MouseFix.pos;
            dropDist = Mathf.Max(dropDist, rect.xMin - mPos.x);
            dropDist = Mathf.Max(dropDist, rect.yMin - mPos.y);
            dropDist = Mathf.Max(dropDist, mPos.x - rect.xMax);
            dropDist = Mathf.Max(dropDist, mPos.y - rect.yMax);
            dropHovered = dropDist <= 5;
        }
        else
        {
            dropHovered = false;
        }

        // Hover fades in or out over 0.1 s; the zone's alpha runs from 0.5 times its starting
        // alpha when idle to 2.5 times when hovered, with the border at double that.
        dropHoverT = Mathf.Clamp01(dropHoverT + Time.deltaTime * 10f * (dropHovered ? 1 : -1));
        dropZone.color = new Color(1, 1, 1, dzAlpha * (dropHoverT * 2 + 0.5f));
        dropZoneBorder.color = new Color(1, 1, 1, dzAlpha * 2 * (dropHoverT * 2 + 0.5f));

        TryInitializeSlots();

        // With no active camera point the hotbar counts as hidden, and while hidden both input and
        // layout are skipped.
        bool hidden = CameraMgr.instance.lastActivePoint?.hideHotbar ?? true;
        if (hidden != lastWasHidden)
        {
            lastWasHidden = hidden;
            content.gameObject.SetActive(!hidden);
        }
        if (hidden)
        {
            return;
        }
        
        if (enableInputs)
        {
            if (hotbar?.data?.slotCount > 0)
            {
                float scrollAmount = changeSlotAction.ReadValue<Vector2>().y;

                int up = scrollAmount > 0.5f ? 1 : scrollAmount < -0.5f ? -1 : 0;
                int sele = P_PlayerInvController.me.SelectedHotbarSlot;
                // Scrolling wraps over the hands and hotbar only, unless the selection is already
                // in equipment, in which case the equipment slots join the cycle.
                int total = 1 + hotbar.data.slotCount + (sele < hotbar.Count + 1 ? 0 : equipment?.data?.slotCount ?? 0);
                // Adding total keeps the modulo non-negative: with 5 hotbar slots total is 6, so
                // scrolling down from 0 gives (0+6-1)%6 = 5 and scrolling up from 5 gives 0.
                sele = (sele + total + up) % total;

                int? clicked = null;
                for (int i = 0; i < hotbar.data.slotCount + 1; i++)
                {
                    if (selectSlotActions[i].WasPressedThisFrame())
                    {
                        clicked = i;
                    }
                }

                if (clicked != null)
                {
                    // A number key pressed while another slot is hovered asks ContainerManager to
                    // move the keyed slot's item onto the hovered slot, passing both current items
                    // as expectations; the selection still moves to the keyed slot.
                    if (hoveredIx != null && hoveredIx != clicked)
                    {
                        var (srcContId, srcIx, srcCont) = P_PlayerInvController.me.CombinedIxToContainerIdAndIndex((int) clicked);
                        var (hContId, hIx, hCont) = P_PlayerInvController.me.CombinedIxToContainerIdAndIndex((int) hoveredIx);
                        Debug.Log($"srcContId={srcContId}, srcIx={srcIx}, srcCont={srcCont}\n" +
                                  $"hContId={hContId}, hIx={hIx}, hCont={hCont}");
                        
                        ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
                        {
                            sourceContainerId = srcContId,
                            sourceIndex = srcIx,
                            sourceItem = srcCont?[srcIx],
                            destContainerId = hContId,
                            destIndex = hIx,
                            destExpectedItem = hCont?[hIx]
                        });
                    }

                    sele = (int)clicked;
                }

                if (sele != P_PlayerInvController.me.SelectedHotbarSlot)
                {
                    P_PlayerInvController.me.SetSelectedHotbarSlot(sele);

                    slotChangeTime = Time.time;
                }
            }
        }
        
        // The selected item's name stays opaque for 3 s after a change and then fades over 1/3 s;
        // 3.1 s after a change the alpha is 1 - 0.1*3 = 0.7.
        float slotChangeT = slotChangeTime < 0 ? 0 : Mathf.Clamp01(1 - (Time.time - (slotChangeTime + 3)) * 3);
        selectionNameText.color = Color.white.WithA(slotChangeT);
        Item selectedItem = P_PlayerInvController.me?.SelectedItem;
        selectionNameText.text = selectedItem?.DisplayName ?? "";
        
        hoveredIx = null;
        int hotbarAmt = hotbar?.Count ?? 0;
        int equipAmt = equipment?.Count ?? 0;

        // Strip width used to center the row: with 5 hotbar and 2 equipment slots it is 6*64 + 3*8
        // + 100 = 508, so on a 1920-pixel-wide screen xOffset starts at 706.
        int width = ((hotbarAmt + equipAmt - 1) * 64) + (hotbarAmt - 2) * 8 + 100;
        int xOffset = (Screen.width - width) / 2;

        mouseDistance = 1000;
        if (handSlot != null && hands != null)
        {
            // Each slot advances 72 units, and a further 100 separates the hotbar from the
            // equipment.
            UpdateOneSlot(handSlot, 0, xOffset, hands[0]);
            xOffset += 72;
        }
        for (int i = 0; i < hotbarAmt; i++)
        {
            var slot = hotbarSlots[i];
            UpdateOneSlot(slot, i + 1, xOffset, hotbar[i]);
            UpdateNestedSlots(i + 1, hotbar[i], xOffset);
            xOffset += 72;
        }

        xOffset += 100;
        
        for (int i = 0; i < equipAmt; i++)
        {
            var slot = equipSlots[i];
            UpdateOneSlot(slot, hotbarAmt + i + 1, xOffset, equipment[i]);
            UpdateNestedSlots(hotbarAmt + i + 1, equipment[i], xOffset);
            xOffset += 72;
        }

        // This flag is cleared after every laid-out frame, so whatever sets it must set it again
        // each frame before this layout for the hand overlay to show.
        selectedItemIsInHand = false;
    }

    /// <summary>
    /// Shows the contents of a container item as a column of slots above its parent at combined
    /// index i. It reuses cached widgets, creates more on demand, and hides any widgets past the
    /// item's slot count.
    /// </summary>
    void UpdateNestedSlots(int i, Item item, int offset)
    {
        // We'll have enough lists to nest for each thing in the inv,
        // so no need to worry about index out of bounds.
        while (nestedSlots.Count < (hotbar?.Count ?? 0) + (equipment?.Count ?? 0) + 1)
        {
            nestedSlots.Add(new List<InvSlotUI>());
        }
        
        int slotCount = item?.def?.Get<ContainerData>()?.slotCount ?? 0;
        var list = nestedSlots[i];

        for (int j = slotCount; j < nestedSlots[i].Count; j++)
        {
            list[j].gameObject.SetActive(false);
        }
        
        // We don't need to check item for null because slotCount already should be 0 if item is null
        if (slotCount == 0 || item.containerId <= 0)
        {
            return;
        }
        
        // If the id is not registered, itemCont stays null and the column shows empty slots.
        ContainerManager.instance.idToContainer.TryGetValue(item.containerId, out var itemCont);
        
        // The column starts 84 above the parent and steps by 68; slot j of parent 2 gets index
        // 1000 + 200 + j, for example 1203 for j = 3.
        int yOffset = 84;
        for (int j = 0; j < slotCount; j++)
        {
            InvSlotUI slot;
            if (list.Count <= j)
            {
                slot = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
                slot.gameObject.transform.SetParent(content);
                list.Add(slot);
            }

            slot = list[j];
            slot.gameObject.SetActive(true);
            
            Item containedItem = itemCont?[j];
           
            UpdateOneSlot(slot, 1000 + 100 * i + j, offset, containedItem, yOffset);
            
            yOffset += 68;
        }
    }

    /// <summary>
    /// Centers one slot on offset at 50 + yOffset from the bottom, refreshes its sprite, count,
    /// durability and overlays, and records hover for the caller.
    /// </summary>
    void UpdateOneSlot(InvSlotUI slot, int index, int offset, Item item, int yOffset = 0)
    {
        var me = P_PlayerInvController.me;
        slot.selected = me.SelectedHotbarSlot == index;
        slot.hotbarIx = index;

        var slotTransform = (RectTransform) slot.transform;
        slotTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, offset - slotTransform.sizeDelta.x / 2f,
            slotTransform.sizeDelta.x);
        slotTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 50 + yOffset, slotTransform.sizeDelta.y);

        // The hand overlay always shows on the hands slot, and on an occupied slot that is the
        // drag source or that is selected while selectedItemIsInHand is set.
        bool appearSelected = index == 0;
        if (item != null)
        {
            if (PController_Alt.me?.DragSourceSlot != null && PController_Alt.me.DragSourceSlot == index)
            {
                appearSelected = true;
            }

            if (selectedItemIsInHand && slot.selected)
            {
                appearSelected = true;
            }
        }

        slot.handOverlay.enabled = appearSelected;
        slot.hotkeyTxt.enabled = index <= hotbar.Count;
        slot.hotkeyTxt.text = (index + 1) + "";

        slot.showCell = index != 0;

        int newId = item?.id ?? 0;
        if (slot.displayedId != newId)
        {
            slot.displayedId = newId;
            // Sprite work happens only when the shown item id changes; an item without its own
            // sprite falls back to defaultItemSprite, and an empty slot shows none.
            slot.itemSprite.sprite = item?.def?.sprite != null ? item?.def?.sprite : newId > 0 ? defaultItemSprite : null;
            slot.itemSprite.enabled = slot.itemSprite.sprite != null;
        }
        
        int newCount = item?.count ?? 0;
        if (slot.displayedCount != newCount)
        {
            slot.displayedCount = newCount;
            slot.countText.text = newCount > 1 ? newCount.ToString() : "";
        }

        slot.durability.enabled = item?.def?.maxDurability > 0;
        slot.durabilityBG.enabled = item?.def?.maxDurability > 0;
        // The bar is 48 units wide at full durability, for example 24 at 0.5.
        slot.durability.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 27, 48 * Mathf.Clamp01(item?.durability ?? 0));
        
        float diff = Extensions.MouseDist(slot.transform);
        slot.UpdateHovered(diff <= 4);

        // Slots are laid out in order, so when several are within 4 the last one wins.
        if (diff <= 4)
        {
            hoveredIx = index;
        }

        mouseDistance = Mathf.Min(diff, mouseDistance);
    }
}
