/*
 * Damage source for Health triggers; subclasses can override the default 1.
 */
using UnityEngine;

public class HitBox : MonoBehaviour
{
    public virtual int damage => 1;
}
