/*
 * Lets the local player grab this object while AltCursor is held, and keeps it on the holder's
 * right-arm transform each frame. The holder is not stored here but found by scanning every player
 * controller's HeldDraggable, and only the owning client clears it once Select or AltCursor is
 * released.
 */
using UnityEngine;

using UnityEngine.InputSystem;
public class DragInteractable : NetInteractable
{
	private InputAction rightClick;
	private InputAction actionClick;
	void OnEnable() {
		rightClick = InputSystem.actions.FindAction("AltCursor");
		actionClick = InputSystem.actions.FindAction("Select");
	}

	public override string ActionDisplayText(PController_Interactor.Mod modifier) {
		if (!rightClick.IsPressed()) return null;
		if (Holder != null) return null;
		return "Grab";
	}
	public override void Interact(PController_Interactor.Mod modifier) {
		P_PlayerInvController.me.SetHeldDraggable(this);
	}
	
	public P_PlayerInvController Holder {
		get {
			foreach(var pc in P_PlayerInvController.all) {
				if(pc.HeldDraggable == this) return pc;
			}
			return null;
		}
	}
	void Update() {
		var pc = Holder;
		if(pc != null) {
			transform.position = pc.mgr.handSync.rightArmTransforms[2].position;
			transform.rotation = pc.mgr.handSync.rightArmTransforms[2].rotation;
		}
		if(pc?.IsOwner == true) {
			if(!actionClick.IsPressed() || !rightClick.IsPressed()) {
				pc.SetHeldDraggable(null);
			}
		}
	}
}
