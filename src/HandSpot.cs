/*
 * Holds one serialized flag, rotateWithHand, and has no behaviour.
 */
using UnityEngine;

public class HandSpot : MonoBehaviour
{
    public bool rotateWithHand;
}
