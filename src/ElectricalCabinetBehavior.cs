/*
 * Groups three plugs and three sockets. SocketFilled asks each plug's Socket property whether that
 * plug reports the given socket number.
 */
using UnityEngine;

public class ElectricalCabinetBehavior : MonoBehaviour
{
    public PlugBehavior plugA;
    public PlugBehavior plugB;
    public PlugBehavior plugC;

    public SocketBehavior socketA;
    public SocketBehavior socketB;
    public SocketBehavior socketC;

    public bool SocketFilled(int socket)
    {
        if (plugA.Socket == socket)
            return true;
        if (plugB.Socket == socket)
            return true;
        if (plugC.Socket == socket)
            return true;

        return false;
    }
}
