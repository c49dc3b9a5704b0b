using UnityEngine;

/// <summary>
/// Marks a trigger the player climbs while inside it.
/// </summary>
public class Prototype_Ladder : MonoBehaviour
{
}
