using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared references set in the scene, exposed as statics.
/// </summary>
public class Stuff : MonoBehaviour
{
    public GameObject networkTransformProxyPrefab;
    public List<Sprite> sprites;
    public LayerMask handInteractLayerMask;

    /// <summary>
    /// A NetworkObject with a NetworkTransform.
    /// </summary>
    public static GameObject NetworkTransformProxyPrefab;
    public static Dictionary<string, Sprite> NamedSprites = new Dictionary<string, Sprite>();
    public static LayerMask HandInteractLayerMask;

    void OnEnable()
    {
        NetworkTransformProxyPrefab = networkTransformProxyPrefab;
        NamedSprites.Clear();
        foreach (var sprite in sprites)
            NamedSprites[sprite.name] = sprite;
        HandInteractLayerMask = handInteractLayerMask;
    }
}
