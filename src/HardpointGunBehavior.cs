/*
 * This code drives a hardpoint gun turret. The server spawns a network transform proxy for each
 * gun and gives its ownership to whoever sits in the linked GunnerSeat. The proxy owner writes its
 * look rotation into the proxy; other instances read it back, and both apply yaw to the turret and
 * pitch to the Barrel child. A shot is simulated locally first. ShootServer then deducts ammo and
 * relays the shot through OtherPlayerShot to the other players, who fast-forward their bullet by
 * the elapsed time. The point light flashes after each shot on every instance that sees it.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;

public class HardpointGunBehavior : NetworkBehaviour
{
    public GameObject bulletPrefab;
    public float bulletSpeed;
    public CameraPoint camControlPoint;
    public readonly SyncVar<NetworkObject> lookProxy = new();
    public Light pointLight;
    /// <summary>
    /// This is the local Time.time of the last shot seen here, own or relayed. It drives the light
    /// flash and the GunnerSeat sway.
    /// </summary>
    public float localLastShootTime;

    public VisualEffect muzzleFlash;

    [HideInInspector]public GunnerSeat seat;

    InputAction lookAction;
    InputAction clickAction;
    Transform gunTransform;
    Vector2 localRot;
    AudioSource audioSource;
    RenderedSubTile rst;
    float originalLightStrength;

    /// <summary>
    /// This is set only on the instance that spawned the proxy, so OnDisable despawns it only
    /// there.
    /// </summary>
    bool serverInited;

    private void OnEnable()
    {
        this.lookAction = InputSystem.actions.FindAction("Look");
        this.clickAction = InputSystem.actions.FindAction("Select");
        rst = GetComponentInParent<RenderedSubTile>();
        gunTransform = transform.Find("Barrel");
        audioSource = GetComponent<AudioSource>();
        if (GetComponent<AudioEffectsManager>() == null) gameObject.AddComponent<AudioEffectsManager>();
        // The inspector intensity is cached so Update can scale the flash from it.
        originalLightStrength = pointLight.intensity;
    }

    private void OnDisable()
    {
        if (serverInited && lookProxy.Value != null)
        {
            this.Despawn(lookProxy.Value);
            lookProxy.Value = null;
        }
    }

    /// <summary>
    /// The last applied enabled state is kept so the light component is toggled only on a change.
    /// </summary>
    bool lastLightEnabled;
    void Update()
    {
        // Power fades linearly from 1 at the shot to 0 a third of a second later. For example, 0.1
        // s after a shot it is 0.7.
        float pwr = Mathf.Clamp01(1 - (Time.time - localLastShootTime) * 3);
        var lightEnabled = pwr > 0;
        if (lightEnabled != lastLightEnabled)
        {
            pointLight.enabled = lightEnabled;
            lastLightEnabled = lightEnabled;
        }
        pointLight.intensity = originalLightStrength * pwr;

        if (!IsServerInitialized)
            return;

        // The proxy is spawned lazily on the server, first owned by this gun's owner.
        if (lookProxy.Value == null)
        {
            serverInited = true;
            GameObject obj = Instantiate(Stuff.NetworkTransformProxyPrefab);
            lookProxy.Value = obj.GetComponent<NetworkObject>();

            Spawn(lookProxy.Value.gameObject, Owner);
        }

        if (seat == null)
            return;

        // When the sitter differs from the proxy owner and is a known player, ownership moves to
        // them so that their rotation replicates.
        if (seat.sitterConnId.Value != lookProxy.Value.OwnerId && SessionInfo.TryGetPlayerInfo(seat.sitterConnId.Value, out var playerInfo))
        {
            lookProxy.Value.GiveOwnership(playerInfo.conn);
        }
    }

    private void LateUpdate()
    {
        if (lookProxy.Value == null)
            return;

        // Without the camera here, the turret follows the replicated proxy. Euler x comes back in
        // the range 0..360, so values above 180 are shifted down (350 becomes -10) to match the
        // -89..0 pitch range.
        if (!camControlPoint.IsCameraHere)
        {
            localRot = lookProxy.Value.transform.localEulerAngles.XY();
            localRot.x -= localRot.x > 180f ? 360 : 0;
        }
        else
        {
            Vector2 lookDelta = CameraMgr.ReadInputIfActive<Vector2>(lookAction, camControlPoint);
            float sens = EscapeMenuMouseSense.Sense;
            // Pitch is kept between -89 and 0 degrees, while yaw is unbounded.
            float newX = Mathf.Clamp(localRot.x - lookDelta.y * sens, -89f, 0);
            float newY = localRot.y + lookDelta.x * sens;
            if (newX != localRot.x || newY != localRot.y)
            {
                localRot = new Vector2(newX, newY);
                // Only the proxy owner writes the proxy. Other instances still turn the turret
                // locally from localRot.
                if (lookProxy.Value.IsOwner)
                {
                    lookProxy.Value.transform.localEulerAngles = localRot;
                }
            }
        }

        transform.localEulerAngles = new Vector3(0, localRot.y, 0);
        gunTransform.localEulerAngles = new Vector3(localRot.x, 0, 0);

        //local override
        if (camControlPoint.IsCameraHere && transform.position.y < 750 && clickAction.WasPressedThisFrame())
        {
            // A click fires only while the camera is at this gun's control point and the height
            // condition holds.
            ShootClicked();
        }
    }

    public void ShootClicked()
    {
        // Only slot 0 of the seat's ammo container is read. An empty slot or zero durability plays
        // the dry-fire click locally and asks the server to relay it.
        Item firstItem = seat.ammoContainer[0];
        if (firstItem == null || firstItem.durability <= 0.0f)
        {
            seat.triggerAudio.Play();
            ClickServer();
            return;
        }

        // The local position of the sub's velocity sync object is passed to the bullet as its
        // inherited momentum.
        Vector3 worldMomentum = rst.Sub.velSync.Value.transform.localPosition;

        audioSource.Play();
        muzzleFlash.Play();

        GameObject spawnedBulletPrefab = GameObject.Instantiate(bulletPrefab, camControlPoint.transform.position, camControlPoint.transform.rotation);
        var bulletBehavior = spawnedBulletPrefab.GetComponent<BulletBehavior>();

        bulletBehavior.momentum = worldMomentum;
        bulletBehavior.speed = bulletSpeed;

        camControlPoint.shakeIntensity = 1;
        camControlPoint.shakeTime = 0.1f;

        localLastShootTime = Time.time;

        seat.triggerAudio.Play();

        bulletBehavior.onHit += OnHit;

        //tell the server we shot, it deducts ammo and tells other clients that we shot
        ShootServer(worldMomentum, camControlPoint.transform.position, camControlPoint.transform.rotation, ServerTimeManager.ToServerTime(Time.time));
    }

    void OnHit(Vector3 pos, int sub)
    {
    }

    /// <summary>
    /// Any client may call this, not only the owner. FishNet fills caller with the sender's
    /// connection.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void ShootServer(Vector3 worldMomentum, Vector3 pos, Quaternion rot, float serverTime, NetworkConnection caller = null)
    {
        //deduct ammo
        if (seat.ammoContainer[0] != null)
        {
            // Each shot removes 0.05 durability, so a full item gives about 20 shots before
            // reaching 0.
            seat.ammoContainer[0].durability = Mathf.Clamp01(seat.ammoContainer[0].durability - 0.05f);
            ContainerManager.SERVER_MarkDirty(seat.ammoContainer.containerId.Value, 0);
        }

        //relay
        foreach (var player in SessionInfo.instance.playerInfos)
        {
            // The shooter is skipped because it already simulated the shot locally.
            if (player.conn != caller)
            {
                OtherPlayerShot(player.conn, worldMomentum, pos, rot, serverTime);
            }
        }
    }

    [TargetRpc]
    void OtherPlayerShot(NetworkConnection _conn, Vector3 worldMomentum, Vector3 pos, Quaternion rot, float serverTime)
    {
        audioSource.Play();
        muzzleFlash.Play();

        GameObject spawnedBulletPrefab = GameObject.Instantiate(bulletPrefab, pos, rot);
        var bulletBehavior = spawnedBulletPrefab.GetComponent<BulletBehavior>();

        bulletBehavior.momentum = worldMomentum;
        bulletBehavior.speed = bulletSpeed;
        // The bullet is advanced by how long ago the shot happened in local time, floored at 0, so
        // a late copy lines up with the shooter's.
        bulletBehavior.Move(Mathf.Max(0, Time.time - ServerTimeManager.ToLocalTime(serverTime)));

        camControlPoint.shakeIntensity = 1;
        camControlPoint.shakeTime = 0.1f;

        // Setting this here gives remote shots the same light flash and seat sway as local ones.
        localLastShootTime = Time.time;

        seat.triggerAudio.Play();
    }

    /// <summary>
    /// This dry-fire relay works like ShootServer but leaves the ammo alone.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void ClickServer(NetworkConnection caller = null)
    {
        //other players hear it too
        foreach (var player in SessionInfo.instance.playerInfos)
        {
            if (player.conn != caller)
            {
                OtherPlayerClick(player.conn);
            }
        }
    }

    [TargetRpc]
    void OtherPlayerClick(NetworkConnection _conn)
    {
        seat.triggerAudio.Play();
    }
}
