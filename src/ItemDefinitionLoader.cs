/*
 * On enable, rebuilds the definition registry from every ItemDefinition asset under
 * Resources/ItemDefinitions; with duplicate ids, the last one loaded wins.
 */
using UnityEngine;

public class ItemDefinitionLoader : MonoBehaviour
{
    private void OnEnable()
    {
        ItemDefinition.definitions.Clear();
        foreach(var def in Resources.LoadAll<ItemDefinition>("ItemDefinitions")) {
            if(def != null) ItemDefinition.definitions[def.id] = def;
        }
        Debug.Log($"Loaded {ItemDefinition.definitions.Count} item definitions.");
    }
}
