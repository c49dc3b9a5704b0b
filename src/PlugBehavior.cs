/*
 * A dragged plug can snap into one of its cabinet's three sockets, with 0 meaning unplugged. The
 * holder who is the owner chooses a socket locally when the plug is within 0.19 of a free one and
 * sends that choice to the server, which stores it in the synced socket value. While nobody holds
 * the plug, it glides toward its socket or its rest position. Each frame the cord is stretched
 * between the rest position and the plug.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PlugBehavior : NetworkBehaviour
{
    public readonly SyncVar<int> socket = new();

    int ownerSocket = 0;

    public Transform cord;
    ElectricalCabinetBehavior cabinetBehavior;
    Vector3 initialLP;
    Vector3 initialLR;
    DragInteractable dragInteractable;

    /// <summary>
    /// The owning holder sees its own pending choice at once instead of waiting for the synced
    /// value to come back.
    /// </summary>
    public int Socket
    {
        get
        {
            if (dragInteractable?.Holder?.IsOwner == true)
            {
                return ownerSocket;
            }
            return socket.Value;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetSocket(int s)
    {
        // Values outside 0..3 are ignored.
        if (s < 0 || s > 3)
            return;

        socket.Value = s;
    }

    private void OnEnable()
    {
        dragInteractable = GetComponent<DragInteractable>();
        cabinetBehavior = GetComponentInParent<ElectricalCabinetBehavior>();

        initialLP = transform.localPosition;
        initialLR = transform.localEulerAngles;
    }

    private void Update()
    {
        var holder = dragInteractable.Holder;

        if (holder?.IsOwner == true)
        {
            int socketTarget = 0;

            // The sockets are checked A, B, C in order, so a later socket in range wins. A socket
            // counts as free when no plug reports it or when this plug already has it.
            if (transform.DistTo(cabinetBehavior.socketA) < 0.19f)
            {
                if (ownerSocket == 1 || !cabinetBehavior.SocketFilled(1))
                    socketTarget = 1;
            }
            if (transform.DistTo(cabinetBehavior.socketB) < 0.19f)
            {
                if (ownerSocket == 2 || !cabinetBehavior.SocketFilled(2))
                    socketTarget = 2;
            }
            if (transform.DistTo(cabinetBehavior.socketC) < 0.19f)
            {
                if (ownerSocket == 3 || !cabinetBehavior.SocketFilled(3))
                    socketTarget = 3;
            }

            if (socketTarget != ownerSocket)
            {
                ownerSocket = socketTarget;
                SetSocket(ownerSocket);
            }
        }
        else
        {
            // Non-holders mirror the synced value, so a later grab starts from the current socket.
            ownerSocket = socket.Value;
        }

        if (holder == null)
        {
            Vector3 localEndPos = initialLP;

            if (Socket == 1)
            {
                localEndPos = cabinetBehavior.socketA.transform.localPosition;
            }
            if (Socket == 2)
            {
                localEndPos = cabinetBehavior.socketB.transform.localPosition;
            }
            if (Socket == 3)
            {
                localEndPos = cabinetBehavior.socketC.transform.localPosition;
            }

            Vector3 diff = localEndPos - transform.localPosition;
            if (diff != Vector3.zero)
            {
                // The plug moves at 15 units per second, capped at the remaining distance so that
                // it stops exactly on target.
                float moveDist = Mathf.Clamp(Time.deltaTime * 15, 0, diff.magnitude);
                transform.localPosition += diff.normalized * moveDist;
                // A plugged plug tilts 45 degrees about x, and an unplugged one returns to its
                // rest rotation.
                transform.localEulerAngles = Socket == 0 ? initialLR : (Vector3.right * 45);
            }
        }

        var dist = (transform.localPosition - initialLP).magnitude;

        // The cord sits at the midpoint and points at the plug. Its z scale equals the plug's
        // distance from rest, so a plug 0.4 away gives a scale of 0.4.
        cord.transform.localPosition = initialLP * 0.5f + transform.localPosition * 0.5f;
        cord.transform.LookAt(transform);
        cord.transform.localScale = new Vector3(0.05f, 0.05f, dist);
    }
}
