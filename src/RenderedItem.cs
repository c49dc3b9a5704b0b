/*
 * Ties a scene object to an Item, exposing that item's container through Container_Provider.
 */
using UnityEngine;

public class RenderedItem : MonoBehaviour, Container_Provider
{
    public Item item;
    public ItemContainer container => item?.container;
    public delegate void AfterBodyUpdate();
    public AfterBodyUpdate afterBodyUpdate;
    [HideInInspector]
    public PControllerManager pControllerManager;
}
