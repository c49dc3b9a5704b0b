/*
 * Keeps a networked list of each player's name, Steam id, client id, host flag and appearance.
 * Each frame the server rebuilds it from FishNet's client table. It adds the host once, adds new
 * authenticated clients by the Steam id taken from their transport address, and drops entries with
 * no live connection. Each client sends its saved appearance settings once through a server RPC,
 * which stores them in that client's entry and marks it for resync. Static lookups read the list
 * through the single shared instance.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting.Multipass;
using Steamworks;
using UnityEngine;
public class SessionInfo : NetworkBehaviour
{
    [System.Serializable]
    public class PlayerInfo
    {
        public string displayName;
        public NetworkConnection conn;
        public PlayerCustomizationInfo customizationInfo;
        public ulong steamId;
        public int clientId;
        public bool isHost;
    }

    public static SessionInfo instance;

    /// <summary>
    /// Synchronized to clients; in this class it is edited only on the server.
    /// </summary>
    public readonly SyncList<PlayerInfo> playerInfos = new();
    /// <summary>
    /// Scratch list reused every server frame and cleared at the end of each pass or on abort.
    /// </summary>
    List<int> connectionsToRemove = new List<int>();
    bool customizationSent = false;


    void OnEnable()
    {
        // A second copy destroys its own object and leaves the first one registered.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetCustomization(PlayerCustomizationInfo customization, NetworkConnection caller = null)
    {
        if(!TryGetPlayerInfo(caller, out PlayerInfo info))
        {
            Debug.LogError("SetCustomization called before info was established.");
            return;
        }

        info.customizationInfo = customization;

        // Dirty is needed because changing a field inside an element does not by itself make the
        // SyncList resend it.
        playerInfos.Dirty(info);
    }

    /// <summary>
    /// Linear search by connection; gives false and null info when no entry matches.
    /// </summary>
    public static bool TryGetPlayerInfo(NetworkConnection conn, out PlayerInfo info)
    {
        info = null;
        foreach (var i in instance.playerInfos)
        {
            if (i.conn == conn)
            {
                info = i;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Matches the connection's ClientId, unlike TryGetName, which uses the stored clientId field.
    /// </summary>
    public static bool TryGetPlayerInfo(int clientId, out PlayerInfo info)
    {
        info = null;
        foreach (var i in instance.playerInfos)
        {
            if (i.conn.ClientId == clientId)
            {
                info = i;
                return true;
            }
        }
        return false;
    }

    public static bool TryGetName(int clientId, out string name)
    {
        foreach (var i in instance.playerInfos)
        {
            if (i.clientId == clientId)
            {
                name = i.displayName;
                return true;
            }
        }
        name = "";
        return false;
    }

    public static string MyName
    {
        get
        {
            if(TryGetName(instance.LocalConnection.ClientId, out string name))
            {
                return name;
            }
            // Falls back to this until the local client's entry exists.
            return "unknown";
        }
    }

    void Update()
    {
        // Nothing runs until the local connection has a client id other than -1.
        if(base.LocalConnection.ClientId == -1)
        {
            return;
        }

        if (IsClientInitialized && !customizationSent)
        {
            // The flag is set before sending, so the appearance goes out only once for this
            // component's lifetime.
            customizationSent = true;
            PlayerCustomizationInfo customization = new PlayerCustomizationInfo
            {
                beardColor = SettingsManager.Get<Color>("customization_beard_color"),
                beardType = SettingsManager.Get<int>("customization_beard_type"),
                eyeType = SettingsManager.Get<int>("customization_eye_type"),
                eyeColor = SettingsManager.Get<Color>("customization_eye_color"),
                glassesColor = SettingsManager.Get<Color>("customization_glasses_color"),
                glassesType = SettingsManager.Get<int>("customization_glasses_type"),
                hairColor = SettingsManager.Get<Color>("customization_hair_color"),
                hairType = SettingsManager.Get<int>("customization_hair_type"),
                pantsColor = SettingsManager.Get<Color>("customization_pants_color"),
                pantsType = SettingsManager.Get<int>("customization_pants_type"),
                shirtColor = SettingsManager.Get<Color>("customization_shirt_color"),
                shirtType = SettingsManager.Get<int>("customization_shirt_type"),
                skinColor = SettingsManager.Get<Color>("customization_skin_color")
            };

            SetCustomization(customization);
        }

        // Everything below maintains the list and runs only on the server side.
        if (!IsController)
            return;

        if (!IsServerInitialized)
            return;

        var hostIsThere = false;
        foreach (var i in playerInfos)
        {
            if (i.isHost)
            {
                hostIsThere = true;
            }
        }

        // The host entry is added once; later frames find isHost and skip this.
        if (!hostIsThere)
        {
            // add self
            Debug.Log($"Adding self/host LocalConnection.ClientId={LocalConnection.ClientId}");
            playerInfos.Add(new PlayerInfo
            {
                displayName = SteamFriends.GetPersonaName(),
                conn = base.LocalConnection,
                customizationInfo = null,
                isHost = true,
                steamId = SteamUser.GetSteamID().m_SteamID,
                clientId = base.LocalConnection.ClientId
            });
        }

        // Start by assuming every non-host entry is stale; each live client found below is struck
        // from this list.
        foreach (var i in playerInfos)
        {
            if (!i.isHost)
                connectionsToRemove.Add(i.clientId);
        }

        var dict = InstanceFinder.ServerManager.Clients;
        Multipass mp = InstanceFinder.TransportManager.Transport.GetComponent<Multipass>();

        foreach (var i in dict)
        {
            // Client id 0 is passed over, as are unauthenticated or inactive clients.
            if (i.Value.ClientId == 0)
                continue;

            if (!i.Value.IsAuthenticated)
                continue;

            if (!i.Value.IsActive)
                continue;

            // Remove returns true when the client already has an entry, so it is kept and not
            // added twice.
            if (connectionsToRemove.Remove(i.Value.ClientId))
            {
                continue;
            }

            // The transport address must parse as a Steam id; if any does not, the whole pass
            // stops and nothing is removed this frame.
            if (!ulong.TryParse(mp.GetConnectionAddress(i.Value.ClientId), out ulong steamId))
            {
                connectionsToRemove.Clear();
                return;
            }

            string displayName = SteamFriends.GetFriendPersonaName(new CSteamID(steamId));
            playerInfos.Add(new PlayerInfo
            {
                clientId = i.Value.ClientId,
                conn = i.Value,
                customizationInfo = null,
                isHost = false,
                steamId = steamId,
                displayName = displayName
            });
        }

        // Ids still listed belong to entries with no live connection. Example: entries for 2 and 5
        // and live clients 2 and 7 give 2 struck, 7 added and 5 removed.
        foreach (int clientId in connectionsToRemove)
        {
            // Walking backwards keeps the remaining indices valid while removing.
            for (int i = playerInfos.Count - 1; i >= 0; --i)
            {
                if (playerInfos[i].clientId == clientId)
                    playerInfos.RemoveAt(i);
            }
        }

        connectionsToRemove.Clear();
    }
}
