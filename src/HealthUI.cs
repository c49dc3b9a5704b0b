/*
 * Tints a RawImage from colorDead toward colorMax by the local player's hp fraction, keeping its
 * alpha from enable; hidden while the active camera point hides the hotbar or no local health
 * manager exists.
 */
using FishNet;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour
{
    public RawImage img;
    public Color colorDead = Color.red;
    public Color colorMax = Color.green;

    bool lastShow = true;

    float alpha;


    private void OnEnable()
    {
        alpha = img.color.a;
    }

    private void Update()
    {
        bool showUI = !(CameraMgr.instance.lastActivePoint?.hideHotbar == true) && PController_HealthMgr.me != null;

        if(showUI != lastShow)
        {
            lastShow = showUI;
            img.enabled = showUI;
        }

        if(showUI)
        {
            Health health = PController_HealthMgr.me.health;

            // A maxHp of zero gives 0, showing colorDead instead of dividing by zero.
            float healthFraction = health.maxHp.Value > 0 ? (float)health.hp.Value / health.maxHp.Value : 0;
            img.color = Color.Lerp(colorDead, colorMax, healthFraction).WithA(alpha);
        }
    }
}
