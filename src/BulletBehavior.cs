using UnityEngine;

/// <summary>
/// A bullet flying along its forward plus the shooter's momentum; the first solid collider it
/// meets is shot, puffs smoke and ends it.
/// </summary>
public class BulletBehavior : MonoBehaviour
{
    public Vector3 momentum;
    public float speed;
    public float lifetime = 5;
    public System.Action<Vector3, int> onHit;

    float age;

    void Update()
    {
        Move(Time.deltaTime);
    }

    public void Move(float dt)
    {
        var step = (transform.forward * speed + momentum) * dt;
        if (step != Vector3.zero && Physics.Raycast(new Ray(transform.position, step), out var hit, step.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            hit.collider.GetComponentInParent<Shootable>()?.ClientShotAt(hit.point, step.normalized);
            SmokeParticleManager.Create(hit.point, hit.normal);
            onHit?.Invoke(hit.point, SubBehaviour.SubAt(hit.point));
            Destroy(gameObject);
            return;
        }
        transform.position += step;
        age += dt;
        if (age > lifetime) Destroy(gameObject);
    }
}
