/*
 * When IsController is true, each frame tops up the durability of every non-null item below 1 in
 * the sibling ContainerSpawner and marks that slot dirty.
 */
using FishNet.Object;
using UnityEngine;

public class BatteryChargerBehavior : NetworkBehaviour
{
    public float chargeSpeed = 0.1f;

    ContainerSpawner cont;

    private void OnEnable()
    {
        cont = GetComponent<ContainerSpawner>();
    }

    void Update()
    {
        if (!IsController)
            return;

        if (cont.container == null)
            return;

        for (int i = 0; i < cont.Count; i++)
        {
            if (cont[i] != null && cont[i].durability < 1)
            {
                // At the default chargeSpeed of 0.1 per second, an item at 0 reaches the clamp of
                // 1 after 10 seconds.
                cont[i].durability = Mathf.Clamp01(cont[i].durability + Time.deltaTime * chargeSpeed);
                ContainerManager.SERVER_MarkDirty(cont.containerId.Value, i);
            }
        }
    }
}
