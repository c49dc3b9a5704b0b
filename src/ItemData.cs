/*
 * Serializable data blocks that an ItemDefinition keeps in a polymorphic list. Each subclass adds
 * fields for one feature, and ContainerData also checks its slot restrictions. The Header and
 * Space attributes only affect the inspector layout.
 */
using UnityEngine;

[System.Serializable]
public class ItemData
{
	
}

[System.Serializable]
public class ContainerData : ItemData
{
	/// <summary>
	/// Min(1) keeps the slot count at 1 or more in the inspector.
	/// </summary>
	[Header("Container Data"), Space(-10), Min(1)]
	public int slotCount = 1;
	public ItemSlotRestriction[] slotRestrictions;

    public bool DisallowItem(int ix, Item item)
    {
        // A null item or negative id is never rejected; otherwise a single restriction that
        // rejects the item at that slot index is enough.
        if(item == null || item.id < 0) return false;
		foreach (var res in slotRestrictions)
		{
			if (res.DisallowItem(ix, item)) return true;
		}
		return false;
    }
}

[System.Serializable]
public class DrillData : ItemData
{
	[Header("Drill Data"), Space(-10)]
	public float reach = 1.5f;
	public float maxChargeTime = 1f;
}

[System.Serializable]
public class EquipData : ItemData
{
	[Header("Equip Data"), Space(-10)]
	public string characterClothingObjectName;
	public GameObject equippedPrefab;
}

[System.Serializable]
public class ItemCarryData : ItemData
{
	[Header("Carry Data"), Space(-10)]
	public float movespeedModifier;
}

[System.Serializable]
public class ItemLightData : ItemData
{
	[Header("Light Data"), Space(-10)]
	public bool unused;
}

[System.Serializable]
public class MeleeData : ItemData
{
	[Header("Melee Data"), Space(-10)]
	public float swingRadius = 0.4f;
	public float swingDuration = 0.3f;
	public SwingEasing swingEasing = SwingEasing.EaseInOut;
	[Header("Stab (Quick Click)")]
	public float stabDuration = 0.25f;
	public float stabDistance = 0.8f;
}

[System.Serializable]
public class UseData : ItemData
{
	[Header("Use Data"), Space(-10)]
	public string useType;
}

[System.Serializable]
public class ItemDataPrintCost : ItemData
{
	/// <summary>
	/// One entry of the costs list, pairing an item id with a count.
	/// </summary>
	[System.Serializable]
	public struct Cost
	{
		public int id;
		public int count;
	}

	[Header("Print Cost"), Space(-10)]
	public System.Collections.Generic.List<Cost> costs;
}

[System.Serializable]
public class ItemDataUIRenderInfo : ItemData
{
	[Header("UI Render Info"), Space(-10)]
	public Vector3 offset;
	public Vector3 localRot;
}

public enum SwingEasing { Linear, EaseInOut }
