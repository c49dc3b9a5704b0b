using UnityEngine;

/// <summary>
/// Shows the usable selected item in the right hand, its HandSpot at the hand.
/// </summary>
public class PController_HeldItemRenderer : PController
{
    public GameObject renderedGo;

    P_PlayerInvController inv;
    Item renderedItem;

    void OnEnable()
    {
        inv = GetComponent<P_PlayerInvController>();
    }

    void OnDisable()
    {
        if (renderedGo != null) Destroy(renderedGo);
    }

    public override bool ShouldRun() => true;

    public override void LatePerform()
    {
        var item = inv.UsableSelectedItem;
        if (item != renderedItem)
        {
            // Rebuilt when the item changes, gone when there is none.
            renderedItem = item;
            if (renderedGo != null) Destroy(renderedGo);
            renderedGo = item?.def != null ? item.def.SpawnLocalNonPhysical() : null;
            if (renderedGo != null && renderedGo.TryGetComponent(out RenderedItem ri))
            {
                ri.item = item;
                ri.pControllerManager = mgr;
            }
        }
        if (renderedGo == null) return;
        // The hotbar marks the selected slot as in hand on its next Update.
        if (IsOwner) HotbarUI.instance.selectedItemIsInHand = true;

        var hand = mgr.handSync.rightArmTransforms[2];
        var spot = renderedGo.GetComponentInChildren<HandSpot>();
        renderedGo.transform.rotation = spot != null && spot.rotateWithHand ? hand.rotation : transform.rotation;
        var spotOffset = spot != null ? spot.transform.position - renderedGo.transform.position : Vector3.zero;
        renderedGo.transform.position = hand.position - spotOffset;
        renderedGo.GetComponent<RenderedItem>()?.afterBodyUpdate?.Invoke();
    }
}
