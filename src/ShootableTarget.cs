/*
 * Spins a target when it is shot. The server subscribes to the Shootable's onShot and spawns a
 * NetworkTransform proxy. The controller turns the spin into rotation and writes it to the proxy,
 * and other peers copy the rotation from the proxy.
 */
using UnityEngine;
using FishNet.Component.Transforming;
using FishNet.Object.Synchronizing;
using FishNet.Object;

public class ShootableTarget : NetworkBehaviour
{
    public readonly SyncVar<NetworkTransform> proxy = new SyncVar<NetworkTransform>();
    float spinStrength = 0;
    public override void OnStartServer()
    {
        base.OnStartServer();
        GetComponent<Shootable>().onShot += OnShot;
        var proxyObject = Instantiate(Stuff.NetworkTransformProxyPrefab);
        Spawn(proxyObject);
        proxyObject.transform.position = Vector3.zero;
        proxy.Value = proxyObject.GetComponent<NetworkTransform>();
        
    }

    public void OnShot(Vector3 localPos, Vector3 dir)
    {
        // Off-centre hits spin harder: x is tripled and clamped to ±1, so x = 0.2 adds 0.6 × 3 =
        // 1.8 with the sign set by which face was hit, and the total stays within ±6.
        float sign = Vector3.Dot(dir, transform.forward) < 0 ? 1 : -1;
        float clampedHitX = Mathf.Clamp(localPos.x * 3, -1, 1);
        spinStrength = Mathf.Clamp(spinStrength + clampedHitX * sign * 3, -6, 6);
    }
    void Update()
    {
        if(proxy.Value == null) return;
        if(IsController) {
            transform.localEulerAngles += Vector3.up * Mathf.Clamp(spinStrength * 3, -6, 6);
            proxy.Value.transform.localEulerAngles = transform.localEulerAngles;
            // Spin decays toward zero by deltaTime per frame without overshooting.
            spinStrength -= Mathf.Sign(spinStrength) * Mathf.Min(Time.deltaTime, Mathf.Abs(spinStrength));
        }else {
            transform.localEulerAngles = proxy.Value.transform.localEulerAngles;
        }
    }
}
