// Replacement for the FishNet networking library, host mode: this process is the server and its
// only client (connection 0). The NetworkManager starts both, spawns the scene's network objects
// and delivers the queued ServerRpcs one frame later. Written for this project from its calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Transporting;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager => Managing.NetworkManager.Instance;
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
        public static TransportManager TransportManager => NetworkManager?.TransportManager;
    }
}

namespace FishNet.Connection
{
    /// <summary>A client's connection; "nobody" (ClientId -1) compares equal to null.</summary>
    public sealed class NetworkConnection
    {
        internal static readonly NetworkConnection Nobody = new(-1);

        internal NetworkConnection(int clientId) => ClientId = clientId;

        public int ClientId { get; }
        public bool IsValid => ClientId >= 0;
        public bool IsActive => IsValid;
        public bool IsAuthenticated => IsValid;

        static int Id(NetworkConnection c) => c is null ? -1 : c.ClientId;
        public static bool operator ==(NetworkConnection a, NetworkConnection b) => Id(a) == Id(b);
        public static bool operator !=(NetworkConnection a, NetworkConnection b) => Id(a) != Id(b);
        public override bool Equals(object other) => other is null ? !IsValid : other is NetworkConnection c && c.ClientId == ClientId;
        public override int GetHashCode() => ClientId;
        public override string ToString() => IsValid ? $"Connection {ClientId}" : "Nobody";
    }
}

namespace FishNet.Transporting
{
    public class Transport : MonoBehaviour
    {
        /// <summary>
        /// This gives an empty string for every client, whereas in FishNet the transport itself
        /// supplies each client's address.
        /// </summary>
        public virtual string GetConnectionAddress(int clientId) => "";
    }
}

namespace FishNet.Transporting.Multipass
{
    /// <summary>The local client's address is "local"; remote clients (Steam ids) don't exist here.</summary>
    public class Multipass : Transport
    {
        /// <summary>
        /// This gives a fixed "local" for client 0 and an empty string for any other id, whereas
        /// FishNet's Multipass asks the transport that the client came through.
        /// </summary>
        public override string GetConnectionAddress(int clientId) => clientId == 0 ? "local" : "";
    }
}

namespace FishNet.Managing.Transporting
{
    public sealed class TransportManager
    {
        readonly NetworkManager manager;
        internal TransportManager(NetworkManager manager) => this.manager = manager;
        public Transport Transport => manager.GetComponent<Transport>();
    }
}

namespace FishNet.Managing.Client
{
    public sealed class ClientManager
    {
        public NetworkConnection Connection { get; internal set; } = NetworkConnection.Nobody;
        public bool Started { get; internal set; }
    }
}

namespace FishNet.Managing.Server
{
    /// <summary>Spawns (ObjectId from 1) and despawns network objects, calling their behaviours' callbacks.</summary>
    public sealed class ServerManager
    {
        readonly List<NetworkObject> spawned = new();
        int nextObjectId = 1;

        public Dictionary<int, NetworkConnection> Clients { get; } = new();
        public bool Started { get; internal set; }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) =>
            Spawn(go ? go.GetComponent<NetworkObject>() : null, ownerConnection);

        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null)
        {
            if (!nob) { Debug.LogWarning("Spawn: the object is null or has no NetworkObject."); return; }
            if (!Started) { Debug.LogWarning($"Cannot spawn {nob.name}: the server is not started."); return; }
            if (nob.IsSpawned) return;
            var owner = ownerConnection ?? NetworkConnection.Nobody;
            var nobs = nob.GetComponentsInChildren<NetworkObject>(true).Where(n => !n.IsSpawned).ToList();
            foreach (var n in nobs)
            {
                n.SetSpawned(nextObjectId++, owner);
                spawned.Add(n);
            }
            foreach (var b in nobs.SelectMany(n => n.Behaviours()))
            {
                b.OnStartServer();
                if (owner.IsValid) b.OnOwnershipServer(NetworkConnection.Nobody);
                foreach (var conn in Clients.Values.ToArray()) b.OnSpawnServer(conn);
            }
            if (!NetworkManager.ClientStarted) return;
            foreach (var b in nobs.SelectMany(n => n.Behaviours()))
            {
                b.OnStartClient();
                if (owner.IsValid) b.OnOwnershipClient(NetworkConnection.Nobody);
            }
        }

        public void Despawn(GameObject go) => Despawn(go ? go.GetComponent<NetworkObject>() : null);

        /// <summary>Despawns the object (and those nested in it) and destroys its GameObject.</summary>
        public void Despawn(NetworkObject nob)
        {
            if (!nob || nob.stopping) return;
            if (!nob.IsSpawned) { Debug.LogWarning($"Cannot despawn {nob.name}: it is not spawned."); return; }
            Unspawn(nob);
            UnityEngine.Object.Destroy(nob.gameObject);
        }

        /// <summary>OnStopClient, then OnStopServer on each behaviour; then the objects are no longer spawned.</summary>
        internal void Unspawn(NetworkObject nob)
        {
            var nobs = nob.GetComponentsInChildren<NetworkObject>(true).Prepend(nob).Distinct()
                .Where(n => n.spawned && !n.stopping).ToList();
            foreach (var n in nobs) n.stopping = true;
            if (NetworkManager.ClientStarted)
                foreach (var b in nobs.SelectMany(n => n.Behaviours())) b.OnStopClient();
            foreach (var b in nobs.SelectMany(n => n.Behaviours())) b.OnStopServer();
            foreach (var n in nobs)
            {
                n.SetUnspawned();
                spawned.Remove(n);
            }
        }

        /// <summary>Despawns the objects destroyed without an OnDestroy (never enabled, or the component alone).</summary>
        internal void SweepDestroyed()
        {
            foreach (var n in spawned.ToArray())
                if (!n && n.spawned) Unspawn(n);
        }

        internal void Stop()
        {
            foreach (var n in spawned) n.SetUnspawned();
            spawned.Clear();
            Clients.Clear();
            Started = false;
        }
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        record QueuedRpc(NetworkBehaviour Target, string Method, object[] Args, bool RequireOwnership, int Frame);

        static NetworkManager instance;
        static readonly Dictionary<(Type, string), MethodInfo> rpcMethods = new();
        readonly List<QueuedRpc> rpcs = new();

        public ServerManager ServerManager { get; } = new();
        public ClientManager ClientManager { get; } = new();
        public TransportManager TransportManager { get; }

        public NetworkManager() => TransportManager = new TransportManager(this);

        internal static NetworkManager Instance => instance;
        internal static bool ServerStarted => instance is not null && instance.ServerManager.Started;
        internal static bool ClientStarted => instance is not null && instance.ClientManager.Started;

        void OnEnable()
        {
            if (instance == null) instance = this;
        }

        /// <summary>Starts the server and its client (connection 0), then spawns the active scene's network objects.</summary>
        public void StartHost()
        {
            instance = this;
            if (ServerManager.Started) return;
            ServerManager.Started = true;
            var conn = new NetworkConnection(0);
            ServerManager.Clients[0] = conn;
            ClientManager.Connection = conn;
            ClientManager.Started = true;
            // The server, client connection 0 and the spawning of every active scene NetworkObject
            // all happen within this call, whereas FishNet starts its server and client through
            // the transport over later frames.
            foreach (var go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var nob in go.GetComponents<NetworkObject>())
                        ServerManager.Spawn(nob);
        }

        internal static void ResetNetwork()
        {
            if (instance is not null)
            {
                instance.ServerManager.Stop();
                instance.ClientManager.Started = false;
                instance.ClientManager.Connection = NetworkConnection.Nobody;
                instance.rpcs.Clear();
            }
            instance = null;
        }

        /// <summary>Why an RPC to this target can't run now, or null.</summary>
        static string Undeliverable(NetworkBehaviour target) =>
            !target ? "its object was destroyed" : !target.Spawned ? "its object is not spawned" : !ClientStarted ? "the client is not started" : null;

        internal static void QueueRpc(NetworkBehaviour target, string method, object[] args, bool requireOwnership)
        {
            if (Undeliverable(target) is { } why) { Debug.LogWarning($"ServerRpc {method} on {target} not sent: {why}."); return; }
            instance.rpcs.Add(new QueuedRpc(target, method, args, requireOwnership, Time.frameCount));
        }

        void Update()
        {
            if (instance != this) return;
            ServerManager.SweepDestroyed();
            // An RPC queued in frame 5 is held while frameCount is 5 and runs in the first Update
            // of frame 6 or later, so it is delayed by one frame instead of crossing a transport
            // as in FishNet.
            int due = rpcs.FindIndex(r => r.Frame >= Time.frameCount);
            var batch = rpcs.GetRange(0, due < 0 ? rpcs.Count : due);
            rpcs.RemoveRange(0, batch.Count);
            foreach (var rpc in batch) Deliver(rpc);
        }

        void Deliver(QueuedRpc rpc)
        {
            if (Undeliverable(rpc.Target) is { } why) { Debug.LogWarning($"ServerRpc {rpc.Method} on {rpc.Target} skipped: {why}."); return; }
            var caller = ClientManager.Connection;
            if (rpc.RequireOwnership && rpc.Target.Owner != caller)
            {
                Debug.LogWarning($"ServerRpc {rpc.Method} on {rpc.Target} refused: {caller} does not own the object.");
                return;
            }
            var method = FindRpc(rpc.Target.GetType(), rpc.Method, rpc.Args.Length);
            var parameters = method.GetParameters();
            if (parameters.Length > 0 && parameters[^1].ParameterType == typeof(NetworkConnection) && rpc.Args[^1] is null)
                rpc.Args[^1] = caller;
            NetworkBehaviour.rpcDelivery = true;
            try { method.Invoke(rpc.Target, rpc.Args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            finally { NetworkBehaviour.rpcDelivery = false; }
        }

        static MethodInfo FindRpc(Type type, string name, int argCount)
        {
            if (rpcMethods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; found == null && t != null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && m.IsDefined(typeof(ServerRpcAttribute)));
            return rpcMethods[(type, name)] = found ?? throw new MissingMethodException(type.Name, name);
        }
    }
}
