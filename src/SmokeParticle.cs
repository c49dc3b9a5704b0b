/*
 * Pooled smoke puff. On enable it picks a random drift direction and size. Each frame it faces the
 * main camera, drifts and rises, then in its last second shrinks to zero, deactivates and adds
 * itself back to SmokeParticleManager.pool.
 */
using UnityEngine;

public class SmokeParticle : MonoBehaviour
{
	Transform lookAt;
	float startTime;
	Vector3 dir;
	bool jumped;
	float sizeModifier;

	public Vector3 normal;

    private void OnEnable()
    {
		lookAt = Camera.main.transform;
		startTime = Time.time;
		dir = Random.onUnitSphere * Mathf.Pow(Random.Range(0, 1f), 2);
		jumped = false;
		sizeModifier = Random.Range(0.2f, 0.4f);
    }
    void Update()
    {
		// When the drift points into the surface (negative dot with the normal), it is reflected
		// off it.
		Vector3 projected = dir - 2 * Mathf.Clamp(Vector3.Dot(dir, normal), -1f, 0f) * normal;
		if(!jumped) {
			jumped = true;
			transform.position += projected * 0.5f;
		}
		transform.LookAt(transform.position + (transform.position - lookAt.position));
		float maxTime = 2.5f;
		float period = Time.time - startTime;
		transform.position += Time.deltaTime * projected * (1 - period / maxTime) * 0.5f;
		transform.position += Vector3.up * Time.deltaTime * (0.3f + sizeModifier);
		// Stays 0 until 1.5 s, then ramps to 1 at 2.5 s, when the puff is recycled.
		float scale = Mathf.Clamp01(period - maxTime + 1);
		transform.localScale = Vector3.one * (1 - scale) * (0.1f + sizeModifier);
		if (scale == 1)
		{
			gameObject.SetActive(false);
            SmokeParticleManager.pool.Add(this);
        }
    }
}
