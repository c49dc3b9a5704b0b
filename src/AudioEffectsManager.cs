using UnityEngine;

/// <summary>
/// Audio effects of the object it is added to; none are asked of it yet.
/// </summary>
public class AudioEffectsManager : MonoBehaviour
{
}
