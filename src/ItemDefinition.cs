/*
 * Asset describing one item type, kept in a static id-keyed registry that TryGet reads. Get<T>
 * returns the first data block of the requested type, and SpawnLocalNonPhysical makes a local
 * visual copy of the prefab with its solid colliders removed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using FishNet.Connection;

[CreateAssetMenu(fileName = "NewItemDefinition", menuName = "SubNotAClone/Item Definition")]
public class ItemDefinition : ScriptableObject
{
    public enum DurabilityReplacementType { None, PlayerId, ItemId }

    /// <summary>
    /// Static, so it is shared by all definitions; ItemDefinitionLoader clears and refills it.
    /// </summary>
    public static Dictionary<int,ItemDefinition> definitions = new();
    public int id;
    [HideInInspector] public bool idLocked;
    public string displayName;

    public DurabilityReplacementType durabilityReplacementType;
    [HideInInspector] public int previousId;
    
    [TextArea] public string description;
    public Sprite sprite;
    public GameObject prefab;

    [Min(1)]
    public int maxStackSize = 1;
    public float maxDurability = -1;
    public string[] tags;
    public static readonly string TAG_EQUIP_SUIT = "equip-suit";
    public static readonly string TAG_EQUIP_HEAD = "equip-head";

    [SerializeReference]
    public List<ItemData> itemData;
    public static bool TryGet(int id, out ItemDefinition def)
    {
        return definitions.TryGetValue(id, out def);
    }
    public T Get<T>() where T : ItemData
    {
        if(itemData is null) return default;

        foreach(var x in itemData) {
            // The first match wins, so if two blocks have the same type only the earlier one is
            // returned; no match gives null.
            if(x is T valid) return valid;
        }
        return default;
    }

    List<Collider> tempColliders = new();
    public GameObject SpawnLocalNonPhysical()
    {
        if(prefab == null) {
            Debug.LogError($"def.id={id} displayName={displayName} missing prefab");
        }
        var ret = Instantiate(prefab);

        // The collider list is a reused field that is cleared after each call; only non-trigger
        // colliders are destroyed, so triggers keep working.
        ret.GetComponentsInChildren(tempColliders);
        foreach(var c in tempColliders) {
            if(!c.isTrigger) Destroy(c);
        }
        tempColliders.Clear();

        ret.SetActive(true);
        ret.name = "TMP - "+ret.name;
        ret.RecursivelySetNoRadar();

        return ret;
    }
}
