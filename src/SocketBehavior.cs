/*
 * Empty marker whose transform gives plugs a socket position.
 */
using UnityEngine;

public class SocketBehavior : MonoBehaviour
{
}
