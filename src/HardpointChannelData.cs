using UnityEngine;

/// <summary>
/// Pairs a gunner seat's tile with the hardpoint gun tile on the same channel.
/// </summary>
public class HardpointChannelData : MonoBehaviour
{
    public int Channel;
}
