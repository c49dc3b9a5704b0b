/*
 * Estimates the gap between the server's and this client's Time.time so that times can be
 * converted either way. A client that is not also the server periodically asks the server for its
 * clock. It stores the difference as offset, which the static converters add or subtract.
 */
using FishNet.Managing;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using FishNet;
using UnityEngine;

public class ServerTimeManager : NetworkBehaviour
{
    public static ServerTimeManager instance;
    public float offset;
    public float lastRequest = -1000f;

    void OnEnable()
    {
        instance = this;
    }

    [ServerRpc(RequireOwnership = false)] void RequestSync(NetworkConnection conn = null)
    {
        SyncTime(conn, Time.time);
    }

    [TargetRpc] void SyncTime(NetworkConnection conn, float serverTime)
    {
        offset = serverTime - Time.time;
        Debug.Log($"ServerTimeManager -> offset={offset}");
    }

    void Update()
    {
        if (IsServerInitialized)
            return;

        if (!IsClientInitialized)
            return;

        // On the first client frame lastRequest becomes one second ago, so the first request goes
        // out about nine seconds later, then every ten seconds.
        if(lastRequest < 0f)
            lastRequest = Time.time - 1f;

        if (Time.time - lastRequest > 10) {
            lastRequest = Time.time;
            RequestSync();
        }
    }

    public static float ToServerTime(float localTime)
    {
        return localTime + instance.offset;
    }

    public static float ToLocalTime(float serverTime)
    {
        return serverTime - instance.offset;
    }

    public static float ToLocalTime(SyncVar< float> serverTime)
    {
        return serverTime.Value - instance.offset;
    }
}
