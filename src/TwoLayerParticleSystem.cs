/*
 * Setting emitting plays or stops each assigned layer and skips any layer left unassigned.
 */
using UnityEngine;

/// <summary>
/// Two particle systems that emit together.
/// </summary>
public class TwoLayerParticleSystem : MonoBehaviour
{
    public ParticleSystem layer1;
    public ParticleSystem layer2;

    bool isEmitting;

    public bool emitting
    {
        // Reports the last value set, not whether either system is actually playing.
        get => isEmitting;
        set
        {
            isEmitting = value;
            foreach (var ps in new[] { layer1, layer2 })
            {
                if (ps == null) continue;
                if (value) ps.Play(); else ps.Stop();
            }
        }
    }
}
