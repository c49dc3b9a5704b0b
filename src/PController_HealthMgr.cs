using FishNet.Connection;

/// <summary>
/// Points the UI at the local player's Health.
/// </summary>
public class PController_HealthMgr : PController
{
    public static PController_HealthMgr me;
    public Health health;

    void OnEnable()
    {
        if (health == null) health = GetComponent<Health>();
    }

    void OnDisable()
    {
        if (me == this) me = null;
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner) { me = this; } else { if (me == this) me = null; }
    }
}
