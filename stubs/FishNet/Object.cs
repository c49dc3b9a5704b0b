// Replacement for the FishNet networking library, host mode: network objects and the behaviours
// the scripts derive from, with their spawn/ownership callbacks and the RPC attributes. A
// [ServerRpc] method is rewritten after compilation (stubs/CodeGen) so that a call is queued and
// run by the NetworkManager a frame later; a [TargetRpc] stays a plain call, as this process is the
// only client. Written for this project from its calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    public sealed class NetworkObject : MonoBehaviour
    {
        internal bool spawned, stopping;
        internal NetworkConnection owner = NetworkConnection.Nobody;

        public NetworkConnection Owner => owner;
        public int OwnerId => owner.ClientId;
        public int ObjectId { get; private set; } = -1;
        public bool IsSpawned => spawned && this;
        public bool IsServerInitialized => IsSpawned && NetworkManager.ServerStarted;
        public bool IsClientInitialized => IsSpawned && NetworkManager.ClientStarted;
        public bool IsOwner => IsClientInitialized && owner.IsValid && owner == NetworkManager.Instance.ClientManager.Connection;

        /// <summary>OnOwnershipServer(prev), then OnOwnershipClient(prev), on each behaviour, when the owner changes.</summary>
        public void GiveOwnership(NetworkConnection newOwner)
        {
            newOwner ??= NetworkConnection.Nobody;
            if (!IsSpawned) { Debug.LogWarning($"Cannot give ownership of {name}: it is not spawned."); return; }
            var prev = owner;
            if (prev == newOwner) return;
            owner = newOwner;
            foreach (var b in Behaviours()) b.OnOwnershipServer(prev);
            if (NetworkManager.ClientStarted)
                foreach (var b in Behaviours()) b.OnOwnershipClient(prev);
        }

        public void Despawn() => NetworkManager.Instance?.ServerManager.Despawn(this);

        /// <summary>The behaviours whose NetworkObject this is, in component order.</summary>
        internal List<NetworkBehaviour> Behaviours() =>
            gameObject.GetComponentsInChildren<NetworkBehaviour>(true).Where(b => ReferenceEquals(b.NetworkObject, this)).ToList();

        internal void SetSpawned(int objectId, NetworkConnection newOwner)
        {
            spawned = true;
            ObjectId = objectId;
            owner = newOwner;
        }

        internal void SetUnspawned()
        {
            spawned = stopping = false;
            ObjectId = -1;
            owner = NetworkConnection.Nobody;
        }

        // Destroying a spawned object despawns it.
        void OnDestroy()
        {
            if (spawned && !stopping) NetworkManager.Instance?.ServerManager.Unspawn(this);
        }
    }

    /// <summary>Base of the networked scripts. It declares no Unity message, so a script's own are not hidden.</summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject networkObject;
        internal static bool rpcDelivery;

        /// <summary>The nearest NetworkObject in the parents, cached once found.</summary>
        public NetworkObject NetworkObject => networkObject ??= GetComponentInParent<NetworkObject>(true);

        internal bool Spawned => NetworkObject is { } n && n.IsSpawned;
        public NetworkConnection Owner => Spawned ? NetworkObject.Owner : NetworkConnection.Nobody;
        public int OwnerId => Owner.ClientId;
        public bool IsServerStarted => NetworkManager.ServerStarted;
        public bool IsClientStarted => NetworkManager.ClientStarted;
        public bool IsServerInitialized => Spawned && IsServerStarted;
        public bool IsClientInitialized => Spawned && IsClientStarted;
        public NetworkConnection LocalConnection => NetworkManager.Instance?.ClientManager.Connection ?? NetworkConnection.Nobody;
        public bool IsOwner => IsClientInitialized && Owner.IsValid && Owner == LocalConnection;
        /// <summary>The owner, or the server while nobody owns the object.</summary>
        public bool IsController => IsOwner || (IsServerInitialized && !Owner.IsValid);

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) => Server?.Spawn(go, ownerConnection);
        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null) => Server?.Spawn(nob, ownerConnection);
        public void Despawn(GameObject go) => Server?.Despawn(go);
        public void Despawn(NetworkObject nob) => Server?.Despawn(nob);
        public void GiveOwnership(NetworkConnection newOwner) => NetworkObject.GiveOwnership(newOwner);

        Managing.Server.ServerManager Server
        {
            get
            {
                if (NetworkManager.Instance is { } nm) return nm.ServerManager;
                Debug.LogWarning($"{this}: there is no NetworkManager.");
                return null;
            }
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnSpawnServer(NetworkConnection connection) { }
        public virtual void OnOwnershipServer(NetworkConnection prevOwner) { }
        public virtual void OnOwnershipClient(NetworkConnection prevOwner) { }

        /// <summary>Called by the rewritten ServerRpc prologue: true (once) when the NetworkManager is delivering the call.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool TakeRpcDelivery()
        {
            bool delivering = rpcDelivery;
            rpcDelivery = false;
            return delivering;
        }

        /// <summary>Called by the rewritten ServerRpc prologue instead of running the method.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void QueueServerRpc(NetworkBehaviour target, string method, object[] args, bool requireOwnership) =>
            NetworkManager.QueueRpc(target, method, args, requireOwnership);
    }
}

namespace FishNet.Component.Transforming
{
    /// <summary>Nothing to synchronise within one process.</summary>
    public class NetworkTransform : FishNet.Object.NetworkBehaviour { }
}

namespace FishNet.Object.Prediction { internal static class Placeholder { } }
namespace FishNet.Serializing { internal static class Placeholder { } }
namespace FishNet.CodeGenerating { internal static class Placeholder { } }
