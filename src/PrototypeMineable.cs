/*
 * Keeps up to maxAmount target spots on a circle and mirrors them as spawned prefab objects. The
 * controlling side fills the synced list in Update; each entry packs a position in xyz and a
 * running id in w. Clients react in the OnChange handler, creating a prefab for each added entry
 * and destroying it by id on removal. GetNewTargetPosition picks random whole-degree angles around
 * circleTransform.up and rejects spots closer than minDist to existing ones.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;

public class PrototypeMineable : NetworkBehaviour
{
    public Transform circleTransform;
    public float radius = 1;

    public int maxAmount = 8;

    public GameObject targetPrefab;

    public readonly SyncList<Vector4> targetPositions = new(); //position in xyz, id in w 

    float minDist = 0.1f;

    int maxAttempts = 3;

    bool onChangeAdded = false;

    Dictionary<int, GameObject> targets = new();

    int nextId = 1;

    
    private void OnEnable()
    {
        // The flag stops repeated enables from subscribing the handler more than once.
        if (!onChangeAdded)
        {
            onChangeAdded = true;
            targetPositions.OnChange += delegate (SyncListOperation op, int index, Vector4 oldItem, Vector4 newItem, bool asServer)
            {
                // Callbacks raised as server are skipped, so objects are spawned only in the
                // client-side invocation.
                if (asServer)
                    return;
                if (op == SyncListOperation.Add)
                {
                    // Ids are stored as floats in w and rounded back to ints for the dictionary
                    // key.
                    int id = Mathf.RoundToInt(newItem.w);
                    var target = Instantiate(targetPrefab, newItem, Quaternion.identity, transform);
                    targets.Add(id, target);
                    Debug.Log($"Spawning new target at {newItem}");
                }
                if (op == SyncListOperation.RemoveAt)
                {
                    int id = Mathf.RoundToInt(oldItem.w);
                    if (targets.Remove(id, out GameObject target))
                    {
                        Destroy(target);
                        Debug.Log($"Removing target with id {id}");
                    }
                }
            };
        }
    }

    void Update()
    {
        if (IsController)
        {
            while (targetPositions.Count < maxAmount)
            {
                var newTargetPos = GetNewTargetPosition();
                // Stops filling for this frame when no free spot was found; filling resumes on the
                // next Update.
                if (newTargetPos == null)
                    break;
                Debug.Log($"Added new target position");
                targetPositions.Add(newTargetPos.Value.WithW(nextId++));
            }
        }
    }

    Vector3? GetNewTargetPosition()
    {
        Vector3? chosenPos = null;
        Vector3 pos = Vector3.zero;
        bool retry = true;
        // Tries at most maxAttempts times; retry stays true only if the last candidate was too
        // close, and then null is returned.
        for (int i = 0; i < maxAttempts && retry; i++)
        {
            retry = false;
            int angle = Random.Range(0, 360);
            pos = circleTransform.position + Quaternion.AngleAxis(angle, circleTransform.up) * circleTransform.forward * radius;
            foreach (Vector3 otherPos in targetPositions)
            {
                if (Vector3.Magnitude(pos - otherPos) < minDist)
                {
                    retry = true;
                    break;
                }
            }
        }
        if (!retry)
            chosenPos = pos;
        return chosenPos;
    }

    private void OnDisable()
    {
        
    }
}
