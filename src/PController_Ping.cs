/*
 * While the owner holds Ping and the active look controller has lower priority, the look ray picks
 * the nearest valid hit within 50 units. That point, with the sub it lies in, goes into a synced
 * proxy, and the pinging state is sent to the server. In LatePerform every instance shows the
 * laser pointer and dot from that state and aims the pointer from the right hand to the dot. For
 * remote pingers, the locally owned instance (me) tests whether their dot sits in its eye area.
 * The resulting flag drives a red screen overlay and a raised hand, and is cleared at the end of
 * each LatePerform.
 */
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PController_Ping : PController
{
    public static PController_Ping me;
    public readonly SyncVar<bool> isPinging = new();
    public readonly SyncVar<NetTransformProxy> proxy = new();
    /// <summary>
    /// The owner reads its local value at once, while other instances read the synced one.
    /// </summary>
    private bool IsPinging => IsOwner ? ownerIsPinging : isPinging.Value;
    bool eyesLaseredThisFrame;
    float blindDecay = 1f;
    /// <summary>
    /// Hits beyond 100 per raycast are dropped.
    /// </summary>
    RaycastHit[] raycastHits = new RaycastHit[100];

    public GameObject laserPointer;
    bool isLaserPointerActive;
    public GameObject laserDot;
    Renderer laserDotRenderer;
    Renderer glareRenderer;
    TwoLayerParticleSystem laserDotParticles;
    bool isLaserDotActive;

    public Transform eyeArea;
    InputAction pingAction;
    bool ownerIsPinging;
    Matrix4x4 eyeAreaMatrix;

    [ServerRpc]
    void SetIsPinging(bool p) => isPinging.Value = p;

    public override void ServerInit() => proxy.Value = NetTransformProxy.ServerCreate(this);

    public override void OnOwnershipServer(NetworkConnection prevOwner) => proxy.Value?.GiveOwnership(Owner);

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        // me always refers to the locally owned instance, and is cleared when that instance loses
        // ownership.
        if (IsOwner) { me = this; } else { if (me == this) me = null; }
    }
    public override void ServerDestroy()
    {
        if (proxy.Value != null)
        {
            proxy.Value.ServerDestroy();
            proxy.Value = null;
        }
    }

    private void OnEnable()
    {
        pingAction = InputSystem.actions.FindAction("Ping");
        glareRenderer = laserPointer.transform.GetChild(0).GetComponent<Renderer>();
        laserDotRenderer = laserDot.GetComponent<Renderer>();
        laserDotParticles = laserDot.GetComponent<TwoLayerParticleSystem>();
        glareRenderer.enabled = false;
        laserDotRenderer.enabled = false;
        laserDotParticles.emitting = false;
        laserPointer.SetActive(false);
    }

    public override bool ShouldRun() => true;

    public override void Perform()
    {
        if (!IsOwner) return;
        // Cached here for CheckEyeLaser, which other instances call on me during their
        // LatePerform.
        eyeAreaMatrix = eyeArea.transform.worldToLocalMatrix;
        var sendingPing = false;
        if (mgr.activeLookInputController != null && mgr.activeLookInputController.priority < priority && pingAction.IsPressed())
        {
            sendingPing = true;
            var ray = mgr.LookRay();
            var numRaycastHits = Physics.RaycastNonAlloc(ray, raycastHits, 50f, Stuff.HandInteractLayerMask, QueryTriggerInteraction.Collide);
            var shortestHit = 50f;
            for (var i = 0; i < numRaycastHits; i++)
            {
                var rch = raycastHits[i];
                // A hit is skipped if it is farther than the current best, belongs to the player's
                // own physics proxy or head trigger, or is a trigger that is not part of a player.
                if (rch.distance >= shortestHit) continue;
                if (rch.collider.gameObject == mgr.physicsProxy.gameObject) continue;
                if (rch.collider == mgr.headTriggerCollider) continue;
                if (rch.collider.isTrigger && rch.collider.GetComponentInParent<PControllerManager>() == null) continue;
                shortestHit = rch.distance;
            }
            // With no valid hit, the dot sits 50 units along the ray.
            var dotPos = ray.origin + ray.direction * shortestHit;
            SubBehaviour.idToSub.TryGetValue(SubBehaviour.SubAt(dotPos), out var sub);
            proxy.Value.Set(sub, dotPos);
        }

        // The RPC is sent only when the state changes.
        if (sendingPing != ownerIsPinging)
        {
            ownerIsPinging = sendingPing;
            SetIsPinging(ownerIsPinging);
        }
    }

    public override void LatePerform()
    {
        if (IsController)
        {
            // blindDecay falls by 0.2 per second while lasered and recovers at the same rate
            // otherwise. Starting from 1, the overlay alpha is 0.5 after 2.5 s and reaches its
            // 0.05 floor after 4.75 s.
            blindDecay = Mathf.Clamp01(blindDecay + .2f * Time.deltaTime * (eyesLaseredThisFrame ? -1 : 1));
            if (eyesLaseredThisFrame) LaserBlinder.instance.img.color = new Color(1, 0, 0, Mathf.Clamp(blindDecay, .05f, .5f));
            LaserBlinder.instance.img.enabled = eyesLaseredThisFrame;
            glareRenderer.enabled = false;
        }

        if (isLaserDotActive != IsPinging)
        {
            isLaserDotActive = IsPinging;
            laserDotRenderer.enabled = IsPinging;
            laserDotParticles.emitting = IsPinging;
        }

        if (IsPinging != isLaserPointerActive)
        {
            isLaserPointerActive = IsPinging;
            laserPointer.SetActive(IsPinging);
        }

        if (IsPinging)
        {
            if (IsController)
            {
                // With no right-hand target, the hand is sent to a point up, right and forward of
                // the body, and the pointer starts there.
                if (!mgr.handSync.rhDestWP.HasValue)
                {
                    var v = transform.position + Vector3.up + transform.right * .45f + transform.forward * .3f;
                    mgr.handSync.MoveRightHandTo(v);
                    laserPointer.transform.position = v;
                }
                else
                    laserPointer.transform.position = mgr.handSync.rhDestWP.Value;
            }
            else
                laserPointer.transform.position = mgr.handSync.rhProxy.Value.WorldPos;
            laserDot.transform.position = proxy.Value.WorldPos;
            laserPointer.transform.LookAt(laserDot.transform);
            if (!IsOwner)
            {
                // A remote ping lights the glare only when it hits the local player's eyes. With
                // no local instance the glare stays off.
                glareRenderer.enabled = me?.CheckEyeLaser(laserDot.transform.position) ?? false;
            }
            else
            {
                glareRenderer.enabled = false;
            }
        }

        // While blinded, and with the hand free, the right hand is raised in front of the face.
        if (IsController && eyesLaseredThisFrame && blindDecay > .05f && !mgr.handSync.rhDestWP.HasValue)
        {
            var v = transform.position + Vector3.up + transform.forward * .45f;
            mgr.handSync.MoveRightHandTo(v);
        }
        eyesLaseredThisFrame = false;
    }


    /// <summary>
    /// Maps the point into eyeArea's local space. It counts as inside when every coordinate is
    /// within (−1, 1): for example, (0.5, −0.8, 0.2) gives 0.8, a hit.
    /// </summary>
    private bool CheckEyeLaser(Vector3 wp)
    {
        var lp = eyeAreaMatrix.MultiplyPoint(wp);
        var s = Mathf.Max(Mathf.Abs(lp.x), Mathf.Max(Mathf.Abs(lp.y), Mathf.Abs(lp.z)));
        if (s < 1f)
        {
            eyesLaseredThisFrame = true;
            return true;
        }
        return false;
    }
}
