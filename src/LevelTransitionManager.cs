using FishNet.Object;
using FishNet.Object.Synchronizing;

/// <summary>
/// Which level is active, as the server decides.
/// </summary>
public class LevelTransitionManager : NetworkBehaviour
{
    public static LevelTransitionManager instance;
    public readonly SyncVar<int> activeLevelId = new();

    void OnEnable()
    {
        instance = this;
    }
}
