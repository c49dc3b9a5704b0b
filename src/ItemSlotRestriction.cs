/*
 * One rule a container slot applies to items; DisallowItem returns true when the item breaks it.
 */
using UnityEngine;

[System.Serializable]
public class ItemSlotRestriction
{
	public string spriteName;
	public int index = -1;
	public int[] allowedTypeIds;
	public string[] allowedTags;
	public string[] disallowedTags;

	public bool DisallowItem(int ix, Item item)
	{
        // A negative index applies the rule to every slot; otherwise other slots pass.
        if (index >= 0 && index != ix) return false;

		// ignore ID/tags if lists are empty
        if (allowedTypeIds?.Length > 0)
		{
			bool found = false;
			foreach (var id in allowedTypeIds)
				if (item.id == id) found = true;
			if (!found) return true;
		}
		// The allowed-tag test passes if any one of the definition's tags is in the list.
		if (allowedTags?.Length > 0)
		{
			bool found = false;
            foreach (var tag in allowedTags)
				foreach (var itemTag in item.def.tags)
					if (tag == itemTag) found = true;
            if (!found) return true;
		}
		if (disallowedTags?.Length > 0)
		{
            foreach (var tag in disallowedTags)
				foreach (var itemTag in item.def.tags)
					if (tag == itemTag) return true;
        }
        return false;
    }
}
