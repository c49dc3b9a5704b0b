/*
 * Keeps one cursor request per requester and recomputes the cursor after each change. With no
 * requests the cursor is locked and hidden. Otherwise it is visible, confined if any request asks
 * for that, and free if none do.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The cursor is free while anyone requests it, and locked otherwise.
/// </summary>
public static class CursorManager
{
    static readonly Dictionary<object, (bool confine, Texture2D cursor)> requests = new();

    public static bool MouseAvailable => Cursor.lockState != CursorLockMode.Locked;

    public static void SetCursorRequested(object who, bool requested, bool confine = false, Texture2D cursor = null)
    {
        if (requested) requests[who] = (confine, cursor);
        else requests.Remove(who);
        // Requests of destroyed objects lapse.
        foreach (var gone in requests.Keys.Where(k => k is Object o && !o).ToList())
            requests.Remove(gone);

        if (requests.Count == 0)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            return;
        }
        // A single confining request confines the cursor for everyone.
        Cursor.lockState = requests.Values.Any(r => r.confine) ? CursorLockMode.Confined : CursorLockMode.None;
        Cursor.visible = true;
        // The first non-null texture found among the requests is used; with none, null is passed
        // and the cursor falls back to its default.
        Cursor.SetCursor(requests.Values.Select(r => r.cursor).FirstOrDefault(c => c != null), Vector2.zero, CursorMode.Auto);
    }
}
