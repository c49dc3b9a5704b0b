/*
 * Acts as an endless source of one item type. Start places a scaled, local-only copy of the item
 * prefab on each display spot, and Interact asks ContainerManager to spawn a stack straight into
 * the local player's hotbar. The item id is set in the inspector and resolved to a definition in
 * Start, which ActionDisplayText reads through the cached field, and again in Interact.
 */
using UnityEngine;
using UnityEngine.VFX;
using System.Collections.Generic;
using FishNet.Connection;
using System.Linq;
using FishNet.Object.Prediction;
using FishNet.Object.Synchronizing;
using FishNet.Object;
using FishNet.Managing;

public class Interactable_InfiniteItemBox : Interactable
{
    public int itemId;
	public List<Transform> spots; // objects to render items in

	ItemDefinition def;

	void Start() {
		ItemDefinition.TryGet(itemId, out def);
		foreach (var spot in spots) {
			var obj = Instantiate(def.prefab);
			obj.transform.parent = spot;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one * 0.75f;
			// Removing the FishNet NetworkObject and NetworkTransform keeps these display copies
			// purely local.
			Destroy(obj.GetComponent<FishNet.Object.NetworkObject>());
			Destroy(obj.GetComponent<FishNet.Component.Transforming.NetworkTransform>());
			obj.SetActive(true);
		}
	}

	public override void Interact(PController_Interactor.Mod mod) {
		var pc = P_PlayerInvController.me;
		if(!ItemDefinition.TryGet(itemId, out var def)) return;
		if(pc.hotbar?.container == null) {
			Debug.LogWarning($"Container null");
			return;
		}
		// Prefers the selected hotbar slot if it is in range and empty, otherwise the first open
		// slot. The selection counts the hand slot first, so hotbar slot i is selection i + 1.
		int? ix = (pc.SelectedHotbarSlot >= 1 && pc.SelectedHotbarSlot <= pc.hotbar.container.Count && pc.SelectedItem == null) ? pc.SelectedHotbarSlot - 1 : null;
		ix ??= pc.hotbar.container.FirstOpenSlot();
		// ix stays null only when the selected slot was unusable and the hotbar has no open slot
		// either.
		if(ix == null) {
			Debug.LogWarning($"Not valid slot");
			return;
		}
		// A full stack is spawned by default; holding Ctrl caps it at 1, so a maxStackSize of 20
		// gives 1.
		int amt = def.maxStackSize;
		if(mod == PController_Interactor.Mod.Ctl) amt = Mathf.Min(1, amt);
		ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction() {
			sourceItem = new Item() { count=amt, id = itemId, durability=1 },
			sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
			destContainerId = pc.hotbar.container.id.Value,
			destIndex = ix.Value,
			destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN },
		});
	}

	public override string ActionDisplayText(PController_Interactor.Mod mod) {
		// The label only checks that some slot is open; it ignores the selected-slot preference
		// that Interact applies.
		if(P_PlayerInvController.me.hotbar?.container?.FirstOpenSlot() is not int) return "Hotbar Full";
		if(def.maxStackSize <= 1) return "Pickup " + def.displayName;
		int amt = def.maxStackSize;
		if(mod == PController_Interactor.Mod.Ctl) amt = Mathf.Min(1, amt);
		return $"Pickup {amt}x {def.displayName}";
	}
}
