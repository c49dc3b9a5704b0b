using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Finds what the player points at: along the look ray, the nearest Interactable or
/// NetInteractable that offers an action; solid colliders stop the ray, triggers don't. Select
/// uses it.
/// </summary>
public class PController_Interactor : PController
{
    public enum Mod { None, Ctl }

    public float reach = 3;
    /// <summary>
    /// The current action's text, shown by InteractionDisplay; null when there is none.
    /// </summary>
    public string actionText;

    InputAction selectAction;
    InputAction modifierAction;
    RaycastHit[] raycastHits = new RaycastHit[100];

    void OnEnable()
    {
        selectAction = InputSystem.actions.FindAction("Select");
        modifierAction = InputSystem.actions.FindAction("Modifier");
    }

    public override void Perform()
    {
        var mod = modifierAction.IsPressed() ? Mod.Ctl : Mod.None;
        var target = FindTarget(mod, out actionText);
        if (target == null || !selectAction.WasPressedThisFrame()) return;
        // A click on a hotbar slot or during a pickup is not meant for the world.
        if (HotbarUI.instance?.hoveredIx != null || (P_PlayerInvController.me?.pickupInProgress ?? false)) return;
        if (target is Interactable i) i.Interact(mod);
        else ((NetInteractable)target).Interact(mod);
    }

    Component FindTarget(Mod mod, out string text)
    {
        text = null;
        int n = Physics.RaycastNonAlloc(mgr.LookRay(), raycastHits, reach, Stuff.HandInteractLayerMask, QueryTriggerInteraction.Collide);
        System.Array.Sort(raycastHits, 0, n, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
        for (int h = 0; h < n; h++)
        {
            var col = raycastHits[h].collider;
            if (col.gameObject == mgr.physicsProxy.gameObject || col == mgr.headTriggerCollider) continue;
            // The first interactable in the hit's parents is the one that may offer an action.
            for (var t = col.transform; t != null; t = t.parent)
            {
                Component c = (Component)t.GetComponent<Interactable>() ?? t.GetComponent<NetInteractable>();
                if (c == null) continue;
                text = c switch
                {
                    Interactable i when i.CanInteract() => i.ActionDisplayText(mod),
                    NetInteractable ni when ni.CanInteract() => ni.ActionDisplayText(mod),
                    _ => null
                };
                if (!string.IsNullOrEmpty(text)) return c;
                text = null;
                break;
            }
            if (!col.isTrigger) break;
        }
        return null;
    }
}
