/*
 * Tracks ingredients against the current blueprint and drives the station's display. Each Update
 * rebuilds a map from item id to a (required, present) pair, starting from the blueprint's
 * print-cost data. It adds the counts in the ingredients container and has the controller eject
 * anything beyond what is required. When not printing, it lists each ingredient in red or green,
 * sets requirementsMet for MicrowaveBehavior and spins the grinders. While printing, it shows a
 * percentage and the cached item name. ClearIngredients destroys the container's contents after
 * the output item is made.
 */
using System.Collections.Generic;
using FishNet.Object;
using TMPro;
using UnityEngine;


public class MicrowaveIngredientsBehavior : NetworkBehaviour
{
    public List<Transform> grinders = new();
    public Transform dropLocation;
    public ContainerSpawner bpSlot;
    public TMP_Text ingredientsDisplay;
    public bool requirementsMet;

    [HideInInspector]
    public ContainerSpawner ingredients;

    /// <summary>
    /// Rebuilt from scratch each frame. MicrowaveDepositInteractor reads it to decide how much of
    /// an item to accept.
    /// </summary>
    public Dictionary<int, (int, int)> idToReqAndPresent = new();

    MicrowaveBehavior microwaveBehavior;
    string printItemName;

    void OnEnable()
    {
        ingredients = GetComponent<ContainerSpawner>();
        microwaveBehavior = GetComponentInParent<MicrowaveBehavior>();
    }

    void Update()
    {
        requirementsMet = false;

        idToReqAndPresent.Clear();

        // Fetch the required ingredient list from the blueprint (and initialize our "present" values to 0)
        if(ItemDefinition.TryGet(Mathf.RoundToInt(bpSlot[0]?.durability ?? 0f), out ItemDefinition bpDef)) {
            if(bpDef.Get<ItemDataPrintCost>() is ItemDataPrintCost costData) {
                foreach(var cost in costData.costs)
                    idToReqAndPresent[cost.id] = (cost.count, 0);
            }
        }

        for(int i = 0; i < ingredients.Count; i++) {
            if(ingredients[i] != null) {
                // Count present ingredients
                int req = 0;
                int present = 0;
                // An ingredient with no blueprint entry keeps req 0, so its whole stack counts as
                // excess.
                if(idToReqAndPresent.TryGetValue(ingredients[i].id, out var cost)) {
                    (req, present) = cost;
                }
                // Present is a running total across slots, so excess is charged to the slot that
                // goes over. For example, with 5 required, a slot of 3 then a slot of 4 gives 7
                // present, and 2 are ejected from the second slot.
                present += ingredients[i].count;
                idToReqAndPresent[ingredients[i].id] = (req, present);

                // Move excess ingredients to drop location
                int excess = present - req;
                if(IsController && excess > 0) {
                    ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction(){
                        sourceContainerId = ingredients.containerId.Value,
                        sourceAmt = excess,
                        sourceIndex = i,
                        sourceItem = ingredients[i],

                        dropWp = dropLocation.position
                    });
                }
            }
        }

        if (microwaveBehavior.PrintT > 0f)
        {
            // Maps PrintT 0.27..0.82 onto 0..100%, e.g. 0.545 gives 50%. Anything before 0.27
            // shows 0% and anything after 0.82 shows 100%.
            int pT100 = Mathf.RoundToInt(Mathf.Clamp01((microwaveBehavior.PrintT - 0.27f) / (0.82f - 0.27f)) * 100f);

            ingredientsDisplay.text = $"<align=\"center\">{printItemName}\n\n<size=200%>{pT100}%";
        }
        else
        {
            string text = bpDef?.displayName ?? "";
            // Without a blueprint definition, requirementsMet stays false and the early return
            // also stops the grinders from turning.
            if(text == "")
            {
                ingredientsDisplay.text = "";
                return;
            }
            // Cached so the name stays on screen during printing, when this branch is skipped.
            printItemName = bpDef.displayName;
            requirementsMet = true;

            text = "<align=\"center\">" + bpDef.displayName + "</align>\nIngredients:\n";
            foreach(int id in idToReqAndPresent.Keys) {
                var (req, present) = idToReqAndPresent[id];
                string name = "Unknown";
                if(ItemDefinition.TryGet(id, out ItemDefinition def))
                    name = def.displayName;
                if(present < req)
                    text += $"<color=red>{present} / {req}</color> : {name}\n";
                else
                    text += $"<color=green>{present} / {req}</color> : {name}\n";
                // Any ingredient still short turns requirementsMet back to false. Items with req 0
                // never block it.
                if(req > present)
                    requirementsMet = false;
            }
            ingredientsDisplay.text = text;

            for(int i = 0; i < grinders.Count; i++) {
                // Turns each grinder by 180 degrees per second, independent of frame rate.
                Quaternion rotDelta = Quaternion.AngleAxis(Time.deltaTime * 180f, Vector3.up);
                grinders[i].localRotation *= rotDelta;
            }
        }
    }

    public void ClearIngredients()
    {
        for(int i = 0; i < ingredients.Count; i++) {
            if(ingredients[i] != null) {
                // Sends each stack to be destroyed, using the full count of each occupied slot.
                ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction(){
                    sourceContainerId = ingredients.containerId.Value,
                    sourceAmt = ingredients[i].count,
                    sourceIndex = i,
                    sourceItem = ingredients[i],

                    destContainerId = ContainerManager.SPECIALDEST_DESTROY
                });
            }
        }
    }
}
