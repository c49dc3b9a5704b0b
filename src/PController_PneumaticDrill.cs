/*
 * Drives a held pneumatic drill for a player. While the ADS action is held with a "hand_drill"
 * item, the owner aims a reticle: the cursor steers the camera near the screen edges and pulls the
 * right hand toward a blocked, distance-limited point. Clicking starts a charge and releasing
 * records how full it was. The owner keeps local copies of these values and mirrors them through
 * ServerRpcs into server-written SyncVars, so every instance reads the same charge state through
 * ChargeStartTime and ChargeReleasePercentage. On every instance that charge level sets the whirr
 * pitch and pushes the drill bit back.
 */
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using UnityEngine.Audio;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_PneumaticDrill : PController
{
    InputAction useAction;
    InputAction actionClick;
    PController_HandSync handSync;
    P_PlayerInvController inv;
    PController_Look lookController;
    public Texture2D reticle;
    float lastFireTime;
    public float fireDelay = 0.4f;
    public readonly SyncVar<int> shotCount = new(new() { WritePermissions = WritePermission.ServerOnly });
    public readonly SyncVar<float> chargeStartTime = new(-1.0f, new SyncTypeSettings { WritePermissions = WritePermission.ServerOnly });
    float ownerChargeStartTime = -1.0f;
    /// <summary>
    /// The owner reads its own value at once, because the SyncVar only changes after the ServerRpc
    /// round trip. A negative value means no charge is held; otherwise it is a server-time
    /// timestamp.
    /// </summary>
    private float ChargeStartTime => IsOwner ? ownerChargeStartTime : chargeStartTime.Value;
    [ServerRpc]
    void SetChargeStartTime(float f)
    {
        chargeStartTime.Value = f;
    }

    public readonly SyncVar<float> chargeReleasePercentage = new(-1.0f, new SyncTypeSettings { WritePermissions = WritePermission.ServerOnly });
    float ownerChargeReleasePercentage = -1.0f;
    private float ChargeReleasePercentage => IsOwner ? ownerChargeReleasePercentage : chargeReleasePercentage.Value;
    [ServerRpc]
    void SetChargeReleasePercentage(float f)
    {
        chargeReleasePercentage.Value = f;
    }

    public AudioClip releaseSound;
    public AudioClip whirringSound;
    AudioSource releaseAudioSource;
    AudioSource whirringAudioSource;
    public AudioMixer mixer;

    int ownerShotCount;
    int lastPlayedShotCount;

    public GameObject muzzleFlashPrefab;
    public LayerMask collisionMask;

    private void OnEnable()
    {
        useAction = InputSystem.actions.FindAction("ADS");
        actionClick = InputSystem.actions.FindAction("Select");
        handSync = GetComponent<PController_HandSync>();
        inv = GetComponent<P_PlayerInvController>();
        lookController = GetComponent<PController_Look>();
        heldItemRenderer = GetComponent<PController_HeldItemRenderer>();

        // The audio sources and the change handler are set up once, so enabling again does not add
        // duplicate sources or subscriptions. Both sources sit on the right-arm transform at index
        // 2, so the 3D sound follows the drill arm.
        if (whirringAudioSource != null) return;
        var drillArm = mgr.handSync.rightArmTransforms[2].gameObject;
        whirringAudioSource = drillArm.AddComponent<AudioSource>();
        whirringAudioSource.generator = whirringSound;
        whirringAudioSource.outputAudioMixerGroup = mixer.FindMatchingGroups("SoundFX")[0];
        whirringAudioSource.spatialBlend = 1.0f;
        whirringAudioSource.loop = true;
        whirringAudioSource.volume = 0.5f;

        releaseAudioSource = drillArm.AddComponent<AudioSource>();
        releaseAudioSource.clip = releaseSound;
        releaseAudioSource.outputAudioMixerGroup = mixer.FindMatchingGroups("SoundFX")[0];
        releaseAudioSource.spatialBlend = 1.0f;

        // Remote instances restart their decaying charge from the released level that the owner
        // sent.
        chargeReleasePercentage.OnChange += (pval, nval, client) =>
        {
            lastFrameChargePercent = nval;
        };
    }

    public override bool ShouldLookInputBeActive()
    {
        if (useAction?.IsPressed() ?? false)
        {
            // Look input is claimed only for a "hand_drill" use type when no seat is active, and
            // never while the escape menu is showing.
            if (inv.UsableSelectedItem?.def?.Get<UseData>()?.useType == "hand_drill" && !Seat.anyActiveSeats) {
                return !DiegeticEscapeMenu.showing;
            }
        }
        return false;
    }

    public override bool ShouldRun()
    {
        return true;
    }

    /// <summary>
    /// Shared by all raycasts in Perform. Any hits beyond 100 are dropped.
    /// </summary>
    private RaycastHit[] raycastHits = new RaycastHit[100];

    PController_HeldItemRenderer heldItemRenderer;

    GameObject drillTip;
    float maxPitch = 2;
    float maxTipDelta = 0.065f;

    float lastFrameChargePercent;

    public override void Perform()
    {
        var drill = inv.UsableSelectedItem?.def?.Get<DrillData>();
        if (drill == null)
        {
            whirringAudioSource.Stop();
            return;
        }

        // Fraction of maxChargeTime elapsed since the charge began, converted from server time.
        // For example, with maxChargeTime 2 and a start 1 s ago, this gives 0.5.
        var chargePct = Mathf.Clamp01((Time.time - ServerTimeManager.ToLocalTime(ChargeStartTime)) / drill.maxChargeTime);
        // After release the level decays by 1 per second, so a full charge winds down in one
        // second.
        if (ChargeStartTime < 0) // drill was released
        {
            chargePct = Mathf.Clamp01(lastFrameChargePercent - Time.deltaTime);
        }

        if (heldItemRenderer.renderedGo != null && drillTip == null)
        {
            drillTip = heldItemRenderer.renderedGo?.transform?.Find("DrillBit")?.gameObject;
        }

        if (drillTip == null)
        {
            return;
        }

        if (!whirringAudioSource.isPlaying)
        {
            whirringAudioSource.Play();
        }
        // Pitch runs from 1 up to maxPitch. A charge of 0.5 gives 1.5.
        whirringAudioSource.pitch = 1 + chargePct * (maxPitch - 1);
        lastFrameChargePercent = chargePct;
        // After a release above half charge, the bit returns to rest at once while the whirr pitch
        // keeps decaying.
        if (lastFrameChargePercent > 0.0f && ChargeStartTime < 0.0f && ChargeReleasePercentage > 0.5f)
        {
            chargePct = 0;
        }
        drillTip.transform.localPosition = Vector3.up * Mathf.Lerp(0.0f, -maxTipDelta, chargePct);

        if (!IsOwner)
        {
            return;
        }

        // Everything below runs only for the owner, and only while this controller holds look
        // input.
        bool cursorShowRequested = mgr.activeLookInputController == this;
        CursorManager.SetCursorRequested(this, cursorShowRequested, true, reticle);

        if (!cursorShowRequested)
        {
            return;
        }

        if (MouseFix.pos.x < 0 || MouseFix.pos.x >= Screen.width ||
            MouseFix.pos.y < 0 || MouseFix.pos.y >= Screen.height)
        {
            return;
        }

        var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var localPos = (Vector2)MouseFix.pos - center;
        var yExtent = Screen.height * 0.5f;
        // The horizontal extent is capped at a 16:9 area, and padding is 20% of the smaller
        // extent. For example, at 1920x1080: xExtent 960, yExtent 540, padding 108, and a cursor
        // at x=1900 gives (940-960+108)/108 ≈ 0.81 of full camera turn.
        var xExtent = Mathf.Min(Screen.width, Screen.height * 16 / 9f) * 0.5f;
        var padding = 0.2f * Mathf.Min(xExtent, yExtent);
        var input = new Vector2(
            Mathf.Sign(localPos.x) * Mathf.Clamp01((Mathf.Abs(localPos.x) - xExtent + padding) / padding),
            Mathf.Sign(localPos.y) * Mathf.Clamp01((Mathf.Abs(localPos.y) - yExtent + padding) / padding));
        lookController.overrideInput = input * 4000 * Time.deltaTime;

        // The hand aims below the cursor: the y value is halved and lowered by 20% of the screen
        // height, clamped at 0. At 1080 px, a cursor at y=540 aims at y=54.
        var ray = mgr.ScreenPointToRay(new Vector2(MouseFix.pos.x, Mathf.Max(0, MouseFix.pos.y * 0.5f - Screen.height * 0.2f)));

        var numHits = Physics.RaycastNonAlloc(ray, raycastHits, 1.0f, collisionMask, QueryTriggerInteraction.Collide);

        // Only solid hits closer than 0.6 shorten the reach. Hits on the player's own physics
        // proxy and head trigger are ignored.
        var minDist = 0.6f;
        for (int i = 0; i < numHits; ++i)
        {
            var hit = raycastHits[i];
            if (hit.collider.isTrigger) {
                continue;
            }

            if (hit.distance >= minDist || hit.collider.gameObject == mgr.physicsProxy.gameObject || hit.collider == mgr.headTriggerCollider) {
                continue;
            }

            minDist = hit.distance;
        }

        // The hand distance is the smallest of the nearest blocking hit, 1 minus half the ray's
        // upward component (0.5 when aiming straight up), and 0.65 divided by the facing dot. The
        // dot is floored at 0.2.
        var dot = Mathf.Max(0.2f, Vector3.Dot(ray.direction, mgr.animator.transform.forward));
        var target = Mathf.Min(
            minDist,
            1f - 0.5f * Mathf.Clamp01(ray.direction.y),
            0.65f / dot)
            * ray.direction;
        var wantPos = ray.origin + target;

        handSync.MoveRightHandTo(wantPos);

        if (actionClick.WasPressedThisFrame())
        {
            // The start time is back-dated by the current level, so pressing again during
            // wind-down resumes from there. With a charge of 0.3 and maxChargeTime 2, the start is
            // now minus 0.6 s. It is stored in server time so other instances can convert it to
            // their local time.
            ownerChargeStartTime = ServerTimeManager.ToServerTime(Time.time - chargePct * drill.maxChargeTime);
            SetChargeStartTime(ownerChargeStartTime);
        }
        else if (!actionClick.IsPressed() && ownerChargeStartTime > 0)
        {
            // A release counts only when a charge was active. The released fraction is kept so the
            // bit and the remote instances can react to it.
            ownerChargeStartTime = -1.0f;
            SetChargeStartTime(ownerChargeStartTime);
            ownerChargeReleasePercentage = chargePct;
            SetChargeReleasePercentage(ownerChargeReleasePercentage);

            if (chargePct > 0.5f)
            {
                // This ray goes from the main camera through the cursor, starts 0.5 units ahead,
                // and reaches drill.reach.
                var showToolRay = Camera.main.ScreenPointToRay(MouseFix.pos);
                showToolRay.origin += showToolRay.direction * 0.5f;
                var showToolHits = Physics.RaycastNonAlloc(showToolRay, raycastHits, drill.reach, collisionMask, QueryTriggerInteraction.Collide);

                // The first pass finds the nearest solid hit, skipping the player's own proxy and
                // anything with a PControllerManager on it or above it.
                minDist = drill.reach;
                for (int i = 0; i < showToolHits; ++i)
                {
                    var hit = raycastHits[i];
                    if (hit.collider.isTrigger)
                    {
                        continue;
                    }

                    if (hit.distance >= minDist || hit.collider.gameObject.GetComponentInParent<PControllerManager>() != null || 
                        hit.collider.gameObject.TryGetComponent(out PControllerManager hitMgr))
                    {
                        continue;
                    }

                    if (hit.collider.gameObject == mgr.physicsProxy.gameObject) {
                        continue;
                    }

                    minDist = hit.distance;
                }

                // The second pass logs any Mineable trigger that lies in front of that solid hit.
                for (int i = 0; i < showToolHits; ++i)
                {
                    var hit = raycastHits[i];
                    if (hit.distance >= minDist || !hit.collider.isTrigger || !hit.collider.gameObject.GetComponent<Mineable>()) {
                        continue;
                    }

                    Debug.Log("YOU HIT A ROCK!!! OMG!!!!!!");
                }
            }
        }
    }
}
