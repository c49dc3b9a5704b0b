/*
 * Start and Update have empty bodies, so the component adds no runtime behaviour.
 */
using UnityEngine;

public class Mineable : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
