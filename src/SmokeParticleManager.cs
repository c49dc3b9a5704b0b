/*
 * Hands out smoke particles, reusing pooled ones before instantiating smokePrefab. Each particle
 * is reparented to the current manager instance, which is set on enable and must exist before
 * Create runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmokeParticleManager : MonoBehaviour
{
    public static SmokeParticleManager instance;
    public GameObject smokePrefab;

    public static List<SmokeParticle> pool = new List<SmokeParticle>();
    public static SmokeParticle Create(Vector3 at, Vector3 normal)
    {
        SmokeParticle smoke;
        // Particles destroyed with their manager, as when a scene unloads, leave the pool first.
        pool.RemoveAll(p => p == null);

        if (pool.Count > 0)
        {
            // Taking from the end keeps RemoveAt from shifting the list.
            smoke = pool[pool.Count-1];
            pool.RemoveAt(pool.Count-1);
            smoke.gameObject.SetActive(true);
        }
        else
        {
            smoke = Instantiate(instance.smokePrefab).GetComponent<SmokeParticle>();
        }

        smoke.transform.parent = instance.transform;
        smoke.transform.position = at;
        smoke.normal = normal;

        return smoke;
    }

    void OnEnable()
    {
        instance = this;
    }
}
