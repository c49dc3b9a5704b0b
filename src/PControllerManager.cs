/*
 * Per-player network body that keeps a static list of live bodies and drives sibling PController
 * components in priority order. On enable it gathers and sorts the controllers and spawns a
 * separate CharacterController proxy object, which it destroys on disable. Each Update,
 * FixedUpdate and LateUpdate picks the active movement, look and physics controllers, then
 * dispatches one event to every running controller. FixedUpdate samples posSync.ownerLocalPos into
 * a four-slot ring buffer, and Update turns that buffer into a movement speed. Teleports are
 * applied directly by the controlling side, or forwarded to the owner's client through a target
 * RPC.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;
using System;

public class PControllerManager : NetworkBehaviour
{
    /// <summary>
    /// Points at the body this client owns; it is set and cleared only in OnOwnershipClient.
    /// </summary>
    public static PControllerManager me;
    /// <summary>
    /// Kept in step with enabled bodies: OnEnable adds and OnDisable removes.
    /// </summary>
    public static List<PControllerManager> ALL_PLAYER_BODIES = new List<PControllerManager>();

    /// <summary>
    /// Runs when ownership changes on the client; the animator's NetworkObject, if it has one, is
    /// handed to the same owner.
    /// </summary>
    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
        // the animator must perform IK code on the client
        animator.GetComponent<NetworkObject>()?.GiveOwnership(Owner);
    }

    /// <summary>
    /// Linear search that returns the first body whose OwnerId matches; if none matches, player is
    /// null and the result is false.
    /// </summary>
    public static bool TryGet(int ownerId, out PControllerManager player)
    {
        foreach (var body in ALL_PLAYER_BODIES)
        {
            if (body.OwnerId == ownerId)
            {
                player = body;
                return true;
            }
        }
        player = null;
        return false;
    }

    /// <summary>
    /// Filled in OnEnable and sorted by ascending priority; ExecuteEvent relies on that order.
    /// </summary>
    private List<PController> controllers = new List<PController>();
    public Animator animator;
    [HideInInspector]
    public PController_PosSync posSync;
    [HideInInspector]
    public PController_HandSync handSync;
    [HideInInspector]
    public PController_WaterPhysics waterPhysics;
    public SubBehaviour sub;
    public GameObject physicsProxyPrefab;
    [HideInInspector]
    public CharacterController physicsProxy;

    public readonly SyncVar<PlayerCustomizationInfo> playerCustomization = new(new SyncTypeSettings());

    /// <summary>
    /// Ring buffer where recentPosIx is the newest slot and (recentPosIx + 1) % 4 is the oldest.
    /// </summary>
    private readonly Vector3[] recentPos = new Vector3[4]; // position at the beginning of each of the recent fixed update
    private readonly float[] recentPosTimes = new float[4]; // times of the most recent fixed updates
    public float lastUpdateLocalMovementSpeed;
    public bool debugLogMovementChanges;

    public Transform headTransform; // for first person camera pointing
    public CameraPoint headCameraPoint; // for third person camera pointing
    public SphereCollider headTriggerCollider; // for picking up things
    public PC_Animation animationBehavior;
    private int recentPosIx;

    /// <summary>
    /// Event codes that ExecuteEvent switches on.
    /// </summary>
    private const int EarlyPerformEvent = 0;
    private const int PerformEvent = 1;
    private const int LatePerformEvent = 2;
    private const int FixedPerformEvent = 3;

    private void OnEnable()
    {
        ALL_PLAYER_BODIES.Add(this);
        // A duplicate priority is only logged and still kept, so the order of equal-priority
        // controllers after Sort is not defined.
        GetComponents(controllers);
        List<int> usedIndices = new();
        foreach (var c in controllers)
        {
            if (usedIndices.Contains(c.priority))
                Debug.LogError($"More than one input controller with priority {c.priority}");
            usedIndices.Add(c.priority);
            c.mgr = this;
        }
        controllers.Sort((a, b) => a.priority.CompareTo(b.priority));
        posSync = GetComponent<PController_PosSync>();
        handSync = GetComponent<PController_HandSync>();
        waterPhysics = GetComponent<PController_WaterPhysics>();
        // A new proxy is instantiated on every enable; OnDisable destroys it.
        GameObject phys = Instantiate(physicsProxyPrefab);
        physicsProxy = phys.GetComponent<CharacterController>();
        // The CharacterController is disabled while its transform is moved, so the new position is
        // not overridden by the controller.
        physicsProxy.enabled = false;
        physicsProxy.transform.position = transform.position;
        physicsProxy.enabled = true;
        animationBehavior = GetComponent<PC_Animation>();
        // Keeps only the animator's local height, centring it on the body.
        animator.transform.localPosition = new Vector3(0, animator.transform.localPosition.y, 0);
    }

    private void OnDisable()
    {
        ALL_PLAYER_BODIES.Remove(this);
        if (physicsProxy != null && physicsProxy.gameObject != null)
            Destroy(physicsProxy.gameObject);
        // Server-only teardown. Resetting serverInited lets ServerInit run again if the body is
        // re-enabled.
        if (IsServerInitialized)
        {
            foreach (var c in controllers)
                c.ServerDestroy();
            var s = Seat.MySeat();
            s?.LeaveSeat();
        }
        serverInited = false;
    }

    // Most of the player scripts ("PController"s) can have logic run during poses 
    // within the normal MonoBehaviour update cycle. PControllerManager makes sure
    // the right scripts have priority to run code.
    
    [HideInInspector]
    public PController activeMovementInputController;
    [HideInInspector]
    public PController activeLookInputController;
    [HideInInspector]
    public PController activePhysicsController;

    // picks the active movement, look and physics controllers among the running ones,
    // then runs the given event on every running controller, from the last to the first
    private void ExecuteEvent(int et)
    {
        // Controllers are sorted by ascending priority, so when several qualify, the highest
        // priority one is assigned last and wins each role; a role none qualifies for stays empty.
        activeMovementInputController = activeLookInputController = activePhysicsController = null;
        foreach (var c in controllers)
        {
            if (!c.ShouldRun()) continue;
            if (c.ShouldMovementInputBeActive())
                activeMovementInputController = c;
            if (c.ShouldLookInputBeActive())
                activeLookInputController = c;
            if (c.ShouldControlPhysics())
                activePhysicsController = c;
        }
        // Runs in reverse of the sorted list, so the highest-priority controller acts first on
        // every event.
        for (int i = controllers.Count-1; i >= 0; i--)
        {
            var c = controllers[i];
            if (!c.ShouldRun()) continue;
            var p0 = transform.position;
            switch (et)
            {
                case EarlyPerformEvent:
                    c.EarlyPerform();
                    break;
                case PerformEvent:
                    c.Perform();
                    break;
                case LatePerformEvent:
                    c.LatePerform();
                    break;
                case FixedPerformEvent:
                    c.FixedPerform();
                    break;
            }
            if (debugLogMovementChanges)
            if (p0 != transform.position)
                Debug.Log($"Controller changed position {c.Name} prevPos={p0} transform.position={transform.position}");
        }
    }

    public Vector3 SubLocalPos => SubLocal(transform.position);

    public Vector3 SubLocal(Vector3 world)
    {
        // With no sub, world and sub-local space are treated as the same, so the input comes back
        // unchanged.
        return sub == null ? (world) : sub.transform.worldToLocalMatrix.MultiplyPoint(world);
    }
    public Vector3 SubWorldPos(Vector3 local)
    {
        return sub == null ? local : sub.transform.localToWorldMatrix.MultiplyPoint(local);
    }
    public Vector3 SubLocalDir(Vector3 world)
    {
        // Directions use only the sub's rotation, so its translation and scale are ignored.
        return sub == null ? (world) : Quaternion.Inverse(sub.transform.rotation) * world;
    }
    public Vector3 SubWorldDir(Vector3 local)
    {
        return sub == null ? (local) : sub.transform.rotation * local;
    }

    bool serverInited;
    private void Update()
    {
        // ServerInit waits for the first Update in which both client and server are initialized,
        // which happens on a host.
        if (!IsClientInitialized) return;
        if (IsServerInitialized && !serverInited)
        {
            serverInited = true;
            foreach (var c in controllers)
                c.ServerInit();
        }

        // update PC_Animator movement speed
        var p = recentPos[recentPosIx];
        var pt = recentPosTimes[recentPosIx];
        int oldIx = ((recentPosIx + 1) % recentPos.Length);
        var oldP = recentPos[oldIx];
        float dist = (oldP - p).magnitude;
        // a large jump between the stored positions is probably a teleport
        if (dist > 0.5f) // something off (usually teleport), use zero distance
            dist = 0;
        var oldPt = recentPosTimes[oldIx];
        var dt = pt - oldPt;
        // After FixedUpdate refills the buffer, every timestamp is the same, so dt is 0 and the
        // speed is 0.
        var speed = (dt == 0) ? 0 : (dist / dt);

        // When this side does not control the body, the proxy just follows the synced transform.
        if (!IsController)
        {
            physicsProxy.enabled = false;
            physicsProxy.transform.position = transform.position;
            physicsProxy.enabled = true;
        }
        lastUpdateLocalMovementSpeed = speed;
        // An id of 0 means no sub. If the id is not found, TryGetValue leaves sub null.
        if (posSync.ParentSubId != (sub?.id.Value ?? 0))
            SubBehaviour.idToSub.TryGetValue(posSync.ParentSubId, out sub);
        // Early runs before normal each frame, and each call re-selects the active controllers.
        ExecuteEvent(EarlyPerformEvent); // early
        ExecuteEvent(PerformEvent); // normal
    }
    private void FixedUpdate()
    {
        var tempPos = posSync.ownerLocalPos;
        // A jump of more than 0.5 m from the newest sample refills all four slots with one
        // position and time, so the stale history doesn't produce a false speed.
        if ((recentPos[recentPosIx] - tempPos).magnitude > 0.5f)
        {
            for (int i = 0; i < recentPos.Length; i++)
            {
                recentPos[i] = tempPos;
                recentPosTimes[i] = Time.time;
            }
        }
        else
        {
            recentPosIx = ((recentPosIx + 1) % recentPos.Length);
            recentPos[recentPosIx] = tempPos;
            recentPosTimes[recentPosIx] = Time.time;
        }
        ExecuteEvent(FixedPerformEvent); // fixed
    }
    private void LateUpdate()
    {
        ExecuteEvent(LatePerformEvent); // late
        // there's an animator on another object and it doesn't inherit the root mgr
        animationBehavior.mgr = this;
        animationBehavior.UpdateAnimator();
    }
    public UnityEngine.Ray LookRay()
    {
        // With a locked cursor, the ray is the camera's forward line. Otherwise it passes through
        // the mouse position, with its origin moved to the head.
        if (UnityEngine.Cursor.lockState == CursorLockMode.Locked)
        {
            return new UnityEngine.Ray(Camera.main.transform.position, Camera.main.transform.forward);
        }
        else
        {
            var ray = Camera.main.ScreenPointToRay(MouseFix.pos);
            ray.origin = headTransform.position; // origin of camera depends on controlled body
            return ray;
        }
    }
    public UnityEngine.Ray ScreenPointToRay(Vector2 sp)
    {
        var ray = Camera.main.ScreenPointToRay(sp);
        ray.origin = headTransform.position; // origin of camera depends on controlled body
        return ray;
    }

    /// <summary>
    /// The controlling side moves itself and its proxy at once. Any other caller asks the owner's
    /// client to do it.
    /// </summary>
    public void TeleportTo(Vector3 pos)
    {
        if (IsController)
        {
            posSync.OnTeleport();
            transform.position = pos;
            physicsProxy.enabled = false;
            physicsProxy.transform.position = pos;
            physicsProxy.enabled = true;
            return;
        }
        else
        {
            TeleportToRPC(Owner, pos);
        }

    }
    [TargetRpc]
    void TeleportToRPC(NetworkConnection conn, Vector3 pos)
    {
        Debug.Log($"{nameof(TeleportToRPC)} pos={pos}");
        posSync.OnTeleport();
        transform.position = pos;
        physicsProxy.enabled = false;
        physicsProxy.transform.position = pos;
        physicsProxy.enabled = true;
    }
}
