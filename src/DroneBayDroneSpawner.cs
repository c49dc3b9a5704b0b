/*
 * Spawns a drone for a player through a short print animation, with players queued. A client
 * viewing this bay through its camera point who presses Select sends a server RPC that adds its
 * connection to a synced queue, once per connection. The controlling side takes the queue head
 * only while no spawn is in progress. It instantiates and spawns the drone, stamps the synced
 * start time, waits until the animation reaches 1, then hands ownership to the requester. Every
 * peer animates the two domes from that shared start time.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;


public class DroneBayDroneSpawner : NetworkBehaviour
{
    public GameObject dronePrefab;
    public Transform dome1;
    public Transform dome2;
    /// <summary>
    /// At 24 frames per second this gives AnimationDuration = 24 / 24 = 1 second.
    /// </summary>
    public static int MAX_FRAMES = 24;

    CameraPoint cameraPoint;
    InputAction actionClick;
    public readonly SyncList<NetworkConnection> spawnRequests = new();
    public readonly SyncVar<float> printStartTimeServer = new();
    NetworkConnection playerBeingSpawned;

    [ServerRpc(RequireOwnership = false)]
    void RequestSpawn(NetworkConnection conn = null)
    {
        if(!spawnRequests.Contains(conn))
            spawnRequests.Add(conn);
    }

    void OnEnable()
    {
        cameraPoint = GetComponent<CameraPoint>();
        actionClick = InputSystem.actions.FindAction("Select");
    }

    void Update()
    {
        if(cameraPoint.IsCameraHere)
        {
            InteractionDisplay.overrideActionText = "Control Drone";
            if(actionClick.WasPressedThisFrame())
            {
                RequestSpawn();
            }
        }

        // playerBeingSpawned keeps spawns one at a time. TrySpawnPlayerAsync sets it before its
        // first await, so the head is claimed before RemoveAt drops it from the queue.
        if(IsController && playerBeingSpawned == null && spawnRequests.Count > 0)
        {
            TrySpawnPlayerAsync(spawnRequests[0]);
            spawnRequests.RemoveAt(0);
        }

        // Animate dome lifting up and rotating
        if(PrintT > 0f && PrintT < 1f) {
            // Triangle wave on progress: 0 at both ends and 1 at the midpoint, e.g. PrintT 0.25 or
            // 0.75 gives 0.5, or 40 degrees, and 0.5 gives the full 80.
            float angleT = (PrintT > 0.5f) ? 1f - (PrintT - 0.5f) * 2f : PrintT * 2f;
            dome1.localEulerAngles = Vector3.right * angleT * 80f;
            dome2.localEulerAngles = Vector3.right * angleT * -80f;
        } else {
            dome1.localEulerAngles = Vector3.zero;
            dome2.localEulerAngles = Vector3.zero;
        }
    }

    async void TrySpawnPlayerAsync(NetworkConnection conn)
    {
        this.playerBeingSpawned = conn;
        GameObject droneGO = GameObject.Instantiate(dronePrefab, transform.position, transform.rotation);
        var controlMgr = droneGO.GetComponent<PControllerManager>();
        // Share customization (name, color, etc.)
        if(SessionInfo.TryGetPlayerInfo(conn, out var info))
        {
            controlMgr.playerCustomization.Value = info.customizationInfo;
        }

        NetworkObject nob = droneGO.GetComponent<NetworkObject>();
        Spawn(nob);
        // The start time drives PrintT on all peers. The loop below ends once it reaches 1, which
        // is one AnimationDuration later.
        printStartTimeServer.Value = Time.time;

        while(PrintT < 1f)
            await Awaitable.NextFrameAsync();

        // Ownership moves to the player only after the print finishes, and then the next queued
        // request may start.
        nob.GiveOwnership(conn);
        playerBeingSpawned = null;
    }

    public float AnimationDuration =>
        (SettingsManager.Get<string>("debug_fastspawn", "false") == "true" ?  0.25f : (MAX_FRAMES / 24f));

    /// <summary>
    /// The server-time stamp is converted to local time before subtracting, and the result is
    /// clamped to 0..1.
    /// </summary>
    public float PrintT => Mathf.Clamp01(
        (Time.time - ServerTimeManager.ToLocalTime(printStartTimeServer.Value)) / AnimationDuration
    );
}
