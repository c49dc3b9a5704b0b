/*
 * Runs on the server only. On each physics step it spends a breathing supply from a tank in the
 * head slot, then one in the suit slot, unless the head is in air. With neither air nor supply it
 * deals one hit per timeBetweenDamageTicks. A drowningStartTime of zero means not drowning, so the
 * first airless step only starts the timer.
 */
using FishNet.Managing;
using UnityEngine;

public class PController_Oxygen : PController
{
    // serialized
    public float timeBetweenDamageTicks = 2f;

    // cached
    P_PlayerInvController inv;
    Health health;

    // state
    private float drowningStartTime;

    private void OnEnable()
    {
        inv = GetComponent<P_PlayerInvController>();
        health = GetComponent<Health>();
    }

    public override bool ShouldRun() => IsServerStarted;

    public override void FixedPerform()
    {
        if (SubBehaviour.AnyAirAt(mgr.headTransform.position)) { drowningStartTime = 0f; return; }
        if (TryGetOxygenFromSlot(ItemDefinition.TAG_EQUIP_HEAD)) { drowningStartTime = 0f; return; }
        if (TryGetOxygenFromSlot(ItemDefinition.TAG_EQUIP_SUIT)) { drowningStartTime = 0f; return; }

        if (drowningStartTime == 0f) { drowningStartTime = Time.time; return; }
        if (Time.time - drowningStartTime >= timeBetweenDamageTicks)
        {
            drowningStartTime = Time.time;
            health.TakeHit(1);
        }
    }

    public bool TryGetOxygenFromSlot(string requiredTag)
    {
        var slotIx = inv.EquipSlotIx(requiredTag);
        // A null equipped item or container gives durability 0 and a false result.
        var tank = inv.equipment[slotIx]?.container?[0];
        var left = tank?.durability ?? 0f;
        if (left <= 0) return false;
        // Each fixed step removes fixedDeltaTime / 60, so a tank at durability 1 lasts 60 seconds
        // of use. The owning container is then marked dirty.
        tank.durability = Mathf.Clamp01(tank.durability - Time.fixedDeltaTime / 60f);
        ContainerManager.SERVER_MarkDirty(inv.equipment[slotIx].containerId);
        return true;
    }
}
