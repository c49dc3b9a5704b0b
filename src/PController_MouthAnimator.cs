/*
 * Reads the first microphone on the owning client, or the OpenMouth button once it has been
 * pressed, and turns the level above a rolling ambient estimate into a mouth strength from 0 to 1.
 * The strength is smoothed and written into a server-spawned network proxy as an X rotation. Every
 * instance then places its mouth transforms at the head and pulls them back along their forward
 * axis by an amount read from that proxy rotation, so remote copies follow the owner's value. The
 * server creates the proxy in ServerInit, despawns it in ServerDestroy and hands it to each new
 * owner.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_MouthAnimator : PController
{
    public Vector3 mouthLocalPos;
    public Vector3 mouthLocalRot;
    public readonly SyncVar<NetworkObject> mouthProxy = new();
    public Transform headTransform;
    public List<Transform> mouthTransforms;
    string micName = "";
    public float ambientResetPeriod = 5f;
    public float ambientCutoff = .1f;
    public float recentWeight = .01f;
    public float ambientAccumulator;
    public float recentVolume;
    public float smoothedMouthStrength;
    PController_HideMyHead hideMyHead;
    AudioClip micClip;
    InputAction actionOpenMouth;
    float[] clipSamples;
    bool useButtonForMouth;
    float lastAmbientResetTime;
    int lastFrameIx;
    bool lastMouthHidden;

    private void OnEnable()
    {
        hideMyHead = GetComponent<PController_HideMyHead>();
        actionOpenMouth = InputSystem.actions.FindAction("OpenMouth");
        // Swaps each skinned mouth renderer for a MeshRenderer and MeshFilter that share its mesh
        // and materials. Transforms without a SkinnedMeshRenderer are left unchanged.
        foreach (var tf in mouthTransforms)
        {
            if (tf.TryGetComponent(out SkinnedMeshRenderer smr))
            {
                var mr = tf.AddComponent<MeshRenderer>();
                tf.AddComponent<MeshFilter>().sharedMesh = smr.sharedMesh;
                mr.materials = smr.materials;
                mr.transform.localPosition = mouthLocalPos;
                Destroy(smr);
            }
        }
    }

    private void OnDisable()
    {
        // Only a started mic is stopped. Clearing micName lets LatePerform pick and start the
        // first device again after a re-enable.
        if (micName != "" && Microphone.IsRecording(micName))
        {
            HUDLog.Log($"Ending mic {micName}");
            Microphone.End(micName);
            micName = "";
            micClip = null;
            clipSamples = null;
        }
    }

    public override void ServerInit()
    {
        mouthProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(mouthProxy.Value.gameObject, Owner);
    }

    public override void ServerDestroy()
    {
        Despawn(mouthProxy.Value);
        mouthProxy.Value = null;
    }

    public override void OnOwnershipServer(FishNet.Connection.NetworkConnection prevOwner)
    {
        mouthProxy.Value?.GiveOwnership(Owner);
    }

    public override bool ShouldRun() => true;

    public override void LatePerform()
    {
        // Nothing runs, on the server or on any client, until the synced proxy reference is set.
        if (mouthProxy.Value == null) return;
        if (IsOwner)
        {
            var newMouthStrength = 0f;

            // mic
            if (micName == "" && Microphone.devices.Length > 0)
            {
                micName = Microphone.devices[0];
                Debug.Log("Starting mouth animation based with mic " + micName);
                // This is a looping one-second clip at 44000 Hz. clipSamples matches its sample
                // count, so GetData copies the whole ring buffer every frame.
                micClip = Microphone.Start(micName, true, 1, 44000);
                clipSamples = new float[micClip.samples];
            }
            else if (micName != "" && micClip != null && Microphone.IsRecording(micName))
            {
                var micPos = Microphone.GetPosition(micName);
                micClip.GetData(clipSamples, 0);
                // Walks the ring from where the last frame stopped up to the current write
                // position, wrapping at the end, so each new sample is counted once. Each
                // magnitude adds to ambientAccumulator and feeds an exponential average: with
                // recentWeight 0.01, a sample of 0.5 moves recentVolume from 0 to 0.005.
                var ix = lastFrameIx;
                while (ix != micPos)
                {
                    var v = Mathf.Abs(clipSamples[ix]);
                    ambientAccumulator += v;
                    recentVolume = (recentVolume * (1f - recentWeight)) + (v * recentWeight);
                    ix = (ix + 1) % clipSamples.Length;
                }
                lastFrameIx = micPos;
                if (Time.time - lastAmbientResetTime > ambientResetPeriod)
                {
                    // The accumulated sum is turned into a per-second figure over the reset
                    // period. lastAmbientResetTime starts at 0, so the first update happens once
                    // Time.time passes ambientResetPeriod.
                    ambientCutoff = ambientAccumulator / ambientResetPeriod;
                    ambientAccumulator = 0f;
                    lastAmbientResetTime = Time.time;
                }

                // Dividing by 44000 turns the per-second sum into an average per-sample magnitude,
                // then 75% of it is kept within 0.003 to 0.3. For example, a sum of 1100 over 5 s
                // gives 220, and 220 × 0.75 / 44000 = 0.00375. A recentVolume of 0.02 then gives
                // (0.02 − 0.00375) × 50 = 0.8125.
                var cutoff = Mathf.Clamp01(Mathf.Clamp(ambientCutoff * .75f / 44000f, .003f, .3f));
                newMouthStrength = Mathf.Clamp01((recentVolume - cutoff) * 50f);
            }

            // button
            if (actionOpenMouth.IsPressed()) useButtonForMouth = true;
            // After the first press, useButtonForMouth stays true, so the mic result is overridden
            // from then on.
            if (useButtonForMouth) newMouthStrength = actionOpenMouth.IsPressed() ? 1f : 0f;

            // smooth multiply to form a result between 0 and 1
            if (newMouthStrength >= smoothedMouthStrength * .9f)
                smoothedMouthStrength += (newMouthStrength - smoothedMouthStrength) * Mathf.Clamp01(Time.deltaTime * 10f);
            else
                smoothedMouthStrength -= Mathf.Min(Time.deltaTime * 3f, smoothedMouthStrength);

            // In the smoothing above, the strength moves toward the new value by a fraction
            // deltaTime × 10 when the new value is at least 90% of the current one. Otherwise it
            // falls linearly at 3 per second, never below zero.
            smoothedMouthStrength = Mathf.Clamp01(smoothedMouthStrength);

            // writeback
            mouthProxy.Value.transform.position = headTransform.position;
            // A full-strength mouth is sent as 60 degrees. The placement loop below divides the
            // proxy angle by 60 to turn it back into a fraction.
            mouthProxy.Value.transform.rotation = Quaternion.identity;
            // Sends the smoothed strength as 0 to 60 degrees of X rotation.
            mouthProxy.Value.transform.localEulerAngles = Vector3.right * smoothedMouthStrength * 60f;
            // Mouth objects are hidden unless NeverHide is set, and are toggled only when that
            // state changes. A hidden owner returns here; otherwise the owner falls through to the
            // shared placement.
            var hidden = !hideMyHead.NeverHide;
            if (hidden != lastMouthHidden)
            {
                lastMouthHidden = hidden;
                foreach (var tf in mouthTransforms) tf.gameObject.SetActive(!hidden);
            }
            if (!hideMyHead.NeverHide) return;
        }

        // Runs for non-owners, and for the owner when its head is shown. Each piece is set at the
        // head, rotated by mouthLocalRot, mirrored on Y and offset along its own axes. It is then
        // pulled back along forward by up to 0.06 units: a proxy angle of 30 degrees gives 0.03.
        foreach (var tf in mouthTransforms)
        {
            // all
            tf.position = headTransform.position;
            tf.rotation = headTransform.rotation * Quaternion.Euler(mouthLocalRot);
            tf.localScale = new(1f, -1f, 1f);

            // global relative offset
            tf.position += mouthLocalPos.x * tf.right + mouthLocalPos.y * tf.up + mouthLocalPos.z * tf.forward;

            // synced offset within
            tf.position -= tf.forward * (mouthProxy.Value.transform.localEulerAngles.x * .06f / 60f);
        }
    }
}
