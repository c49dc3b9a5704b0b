/*
 * Tracks networked hit points. The server seeds both synced values from initialMaxHp on its first
 * update. The controlling side detects HitBox trigger overlaps and asks the server, through an RPC
 * any client may call, to subtract damage. Each hitbox can hurt at most once per iframeTime
 * seconds.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using System.Collections.Generic;

public class Health : NetworkBehaviour
{
    public int debugHp;

    public float iframeTime = 1f;

    public int initialMaxHp = 10;

    public readonly SyncVar<int> maxHp = new();
    public readonly SyncVar<int> hp = new();

    bool initialized = false;
    Dictionary<HitBox, float> hitboxToLastHitTime = new Dictionary<HitBox, float>();

    private void Update()
    {
        debugHp = hp.Value;

        if (!IsServerInitialized) return;
        if (!initialized)
        {
            initialized = true;
            maxHp.Value = initialMaxHp; 
            hp.Value = initialMaxHp; 
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void TakeHit(int dmg)
    {
        // Clamped to 0..maxHp: hp 3 with dmg 5 gives 0, and negative damage cannot raise hp past
        // maxHp.
        hp.Value = Mathf.Clamp(hp.Value - dmg, 0, maxHp.Value);
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void SetHP(int val)
    {
        hp.Value = Mathf.Clamp(val, 0, maxHp.Value);
    }

    private void OnTriggerStay(Collider other)
    {
        if (!IsController) return;

        HitBox hb = other.GetComponentInParent<HitBox>();

        if (!hb) return;

        if (hitboxToLastHitTime.TryGetValue(hb, out float lastTime))
        {
            // With iframeTime 1, a hit at 5.0 blocks this hitbox until Time.time reaches 6.0.
            if (lastTime > Time.time - iframeTime) return;
        }

        hitboxToLastHitTime[hb] = Time.time;

        TakeHit(hb.damage);
    }
}
