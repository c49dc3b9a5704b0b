/*
 * On enable, registers itself as the static instance and sets its RawImage to fully transparent
 * red.
 */
using UnityEngine;
using UnityEngine.UI;

public class LaserBlinder : MonoBehaviour
{
    public static LaserBlinder instance;

    [HideInInspector] public RawImage img;

    private void OnEnable()
    {
        instance = this;
        img = GetComponent<RawImage>();
        img.color = new Color(1, 0, 0, 0);
    }
}
