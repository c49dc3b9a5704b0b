/*
 * This seat retries the link on every update until its sub's tiles exist. It then finds the
 * hardpoint gun tile with the same channel, takes that gun's camera point and registers itself as
 * the gun's seat. After that it sways the seat content around the gun's heading for a moment after
 * each shot.
 */
using System.Collections.Generic;
using UnityEngine;

public class GunnerSeat : Seat
{
    public Transform content;
    public AudioSource triggerAudio;
    public ContainerSpawner ammoContainer;
    int channel = -1;
    bool initialized;
    RenderedSubTile gunTile;
    RenderedSubTile rst;
    HardpointGunBehavior gun;
    protected override void SeatEnable()
    {
        rst = GetComponentInParent<RenderedSubTile>();
    }

    protected override void SeatUpdate()
    {
        if (gunTile != null)
        {
            // The sway weight is traced from t. For example, 0.05 s after a shot t is 0.15, so the
            // weight is 1-(0.05/0.9), about 0.94. From a third of a second on, the weight is 0.
            float t = Mathf.Clamp01((Time.time - gun.localLastShootTime) * 3);
            if (t < 0.1f) { t = 1 - t * 10; } else { t = 1 - ((t - 0.1f) / 0.9f); }
            content.localEulerAngles = gunTile.transform.localEulerAngles + Vector3.up * Mathf.Sin(Time.time * 14) * 15 * t;
        }

        // The link is made once. An empty tile list means the sub has no tiles yet, so the search
        // waits for a later frame.
        if (initialized || rst.Sub.tiler.allTiles.Count == 0) return;

        channel = rst.Get<HardpointChannelData>().Channel;

        var gunTiles = new List<RenderedSubTile>();
        rst.Sub.tiler.TryGetTiles(35, gunTiles); //Id35 is rpg-hardpoint-core
        foreach (RenderedSubTile tile in gunTiles)
        {
            int? tileChannel = tile.Get<HardpointChannelData>()?.Channel;
            if (tileChannel.HasValue && tileChannel == channel)
            {
                gunTile = tile; break;
            }
        }

        // If no gun tile shares the channel yet, initialized stays false and the search repeats
        // next update.
        if (gunTile == null) return;

        initialized = true;
        cameraPoint = gunTile.GetComponentInChildren<CameraPoint>();
        gun = gunTile.GetComponent<HardpointGunBehavior>();
        gun.seat = this;
    }
}
