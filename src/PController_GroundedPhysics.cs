/*
 * Moves a player on foot through the manager's physics proxy. Each Perform reads move and sprint
 * input, or consumes overrideInputs when another controller owns movement input. It then
 * sphere-casts down to decide grounded, with a short grace period. As active physics controller,
 * it moves the proxy and copies the proxy's position to the transform. FixedPerform builds up
 * falling speed while airborne and clears the ladder flag.
 */
using UnityEngine.InputSystem;

using UnityEngine;

public class PController_GroundedPhysics : PController
{
    InputAction moveAction;
    InputAction runAction;
    PController_Alt pController_Alt;

    public float walkingSpeed = 1;
    public float runningSpeed = 3;

    public float gravity = 10;
    public float accumulatedGravity = 0;

    public float groundSphereRadius = 0.5f;
    public bool debugShowGroundDetectionSphere = true;

    public float groundDetectRange = 1;
    public float groundOffset = 0.5f;
    public float groundDetectStartY = 0.5f;

    public bool grounded;
    float groundedTime = 0;

    GameObject dbgSphere;
    public Material debugGroundSphereMat;

    public bool onLadder;

    public Vector3 overrideInputs;
    private void OnTriggerStay(Collider other)
    {
        if(other.gameObject.GetComponent<Prototype_Ladder>())
        {
            // Cleared in every FixedPerform, so it stays true only while trigger contact with a
            // ladder continues.
            onLadder = true;
        }
    }

    private void OnEnable()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        runAction = InputSystem.actions.FindAction("Sprint");
        pController_Alt = GetComponent<PController_Alt>();

        // The debug sphere is sized to the cast radius; its collider is removed so the visual
        // cannot be hit by the ground cast.
        if(debugShowGroundDetectionSphere && dbgSphere == null)
        {
            dbgSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            dbgSphere.transform.parent = transform;
            dbgSphere.transform.localPosition = Vector3.up * 0.25f;
            dbgSphere.transform.localScale = Vector3.one * 2 * groundSphereRadius;

            Renderer rend = dbgSphere.GetComponent<Renderer>();
            rend.material = debugGroundSphereMat = Instantiate(rend.material);

            Destroy(dbgSphere.GetComponent<Collider>());
        }
    }

    public override bool ShouldRun()
    {
        return IsController;
    }

    public override bool ShouldMovementInputBeActive()
    {
        return Seat.anyActiveSeats == false;
    }

    public override bool ShouldControlPhysics()
    {
        return true;
    }

    public override void Perform()
    {
        Vector3 movement = Vector3.zero;

        if(mgr.activeMovementInputController == this)
        {
            Vector2 movementValue = moveAction.ReadValue<Vector2>();

            // On a ladder, input follows the head's axes, so looking up turns forward input into
            // climbing; otherwise it follows the body's axes.
            if(!onLadder) movement = (transform.right * movementValue.x + transform.forward * movementValue.y) * (runAction.IsPressed() ? runningSpeed : walkingSpeed);
            else movement = (mgr.headTransform.right * movementValue.x + mgr.headTransform.forward * movementValue.y) * (runAction.IsPressed() ? runningSpeed : walkingSpeed);
        }
        else
        {
            movement = overrideInputs;
        }

        // Overrides last one Perform only and must be set again before each one.
        overrideInputs = Vector3.zero;

        // Disabling the proxy during the cast keeps its own collider out of the ground check.
        mgr.physicsProxy.enabled = false;

        Ray ray;

        Color detectSphereColor = Color.yellow;

        ray = new Ray(transform.position + Vector3.up * groundDetectStartY, Vector3.down);
        // A miss clears grounded only after 0.1 s without hits: with a last hit at 2.00, grounded
        // stays true until a miss after 2.10, and the sphere shows yellow in between.
        if(Physics.SphereCast(ray, groundSphereRadius, out RaycastHit hit, groundDetectRange + groundDetectStartY))
        {
            grounded = true;
            groundedTime = Time.time;
            detectSphereColor = Color.green;
        }
        else if(groundedTime < Time.time - 0.1f)
        {
            grounded = false;
            groundedTime = 0;
            detectSphereColor = Color.red;
        }

        if(debugShowGroundDetectionSphere)
        {
            dbgSphere.transform.localScale = Vector3.one * 2 * groundSphereRadius;
            dbgSphere.transform.position = ray.origin;
            debugGroundSphereMat.color = detectSphereColor;
        }

        mgr.physicsProxy.enabled = true;

        if(mgr.activePhysicsController == this)
        {
            // Falls at no less than a tenth of gravity: with gravity 10 and nothing accumulated,
            // the proxy still moves down at 1 unit per second.
            Vector3 gravityVec = Vector3.down * Mathf.Max(accumulatedGravity, gravity * 0.1f);
            if(onLadder) gravityVec = Vector3.zero;

            // The carried item's movespeedModifier scales only input movement, not gravity; with
            // no item or no carry data the factor is 1.
            mgr.physicsProxy.Move((movement * (pController_Alt.SelectedOrDraggedItem?.def.Get<ItemCarryData>()?.movespeedModifier ?? 1) + gravityVec) * Time.deltaTime);
            transform.position = mgr.physicsProxy.transform.position;
        }
    }

    public override void FixedPerform()
    {
        if(mgr.activePhysicsController == this && !grounded && !onLadder)
        {
            // Falling speed grows by gravity per second airborne: with gravity 10, 0.5 s gives 5.
            accumulatedGravity += gravity * Time.fixedDeltaTime;
        }
        else accumulatedGravity = 0;

        onLadder = false;
    }
}
