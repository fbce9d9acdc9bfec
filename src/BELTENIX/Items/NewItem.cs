/*
 * An item whose data is NewItemData; a NewItemInfo component must be on the same object.
 */
using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.Items
{
    [RequireComponent(typeof(NewItemInfo))]
    public class NewItem : Item<NewItemData>
    {
    }
}
