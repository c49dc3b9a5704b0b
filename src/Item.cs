/*
 * Serializable stack record holding a type id, a count, a durability float and the id of the
 * holding container. The container and definition are looked up by id on every read, and
 * DisplayName can fill {d} in the definition's name with a player or item name taken from the
 * durability value.
 */
using UnityEngine;

[System.Serializable]
public class Item
{
    public int id;
    public int count;
    public float durability; // (a legacy name)
    public int containerId;
    public ItemContainer container
    {
        get
        {
            // Zero means no container; an id the manager does not know also gives null.
            if (containerId == 0) return null;
            ContainerManager.instance.idToContainer.TryGetValue(containerId, out var ret);
            return ret;
        }
    }
    public ItemDefinition def
    {
        get
        {
            if (ItemDefinition.TryGet(id, out var ret)) return ret;
            Debug.LogError($"Failed to get def for {id}");
            return null;
        }
    }

    public Item CloneWithCount(int newCount)
    {
        return new Item()
        {
            id = id,
            count = newCount,
            durability = durability,
            containerId = containerId,
        };
    }

    public string DisplayName
    {
        get
        {
            // Durability is rounded to an int and used as a player id or an item id, depending on
            // the definition's replacement type; if that lookup fails, the plain display name is
            // returned.
            if (def?.durabilityReplacementType == ItemDefinition.DurabilityReplacementType.PlayerId && SessionInfo.TryGetName(Mathf.RoundToInt(durability), out var playerName))
                return def.displayName.Replace("{d}", playerName);
            if (def?.durabilityReplacementType == ItemDefinition.DurabilityReplacementType.ItemId && ItemDefinition.TryGet(Mathf.RoundToInt(durability), out var otherDef))
                return def.displayName.Replace("{d}", otherDef.displayName);
            return def?.displayName;
        }
    }

    public string NameWCount(int? overrideCount = null)
    {
        if (def.maxStackSize <= 1) return DisplayName;
        // A zero or missing override falls back to count, so NameWCount(0) on 5 items shows "5x";
        // items with a max stack of 1 show no count.
        int shownCount = overrideCount is int c && c != 0 ? c : count;
        return $"{shownCount}x {DisplayName}";
    }

    public int RemainingCapacity(ItemContainer cont)
    {
        return ContainerManager.StackSizeInCont(this, cont) - count;
    }

    public int RemainingCapacity(int contId)
    {
        return ContainerManager.StackSizeInCont(this, contId) - count;
    }

    // debugmostly
    public override string ToString()
    {
        return $"{nameof(Item)}{{{nameof(id)}={id}, {nameof(count)}={count}, {nameof(durability)}={durability}, {nameof(containerId)}={containerId}}}";
    }
}
