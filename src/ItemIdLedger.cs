/*
 * Serialized list of entries, each pairing an item id with an asset guid and name; FindById scans
 * the list in order and returns the first match, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ItemIdLedger : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public int id;
        public string assetGuid;
        public string assetName;
    }

    [SerializeField]
    private List<Entry> _entries = new();

    public IReadOnlyList<Entry> Entries => _entries;

    public Entry? FindById(int id)
    {
        foreach (var e in _entries)
            if (e.id == id) return e;
        return null;
    }
}
