/*
 * An item whose data is SimpleItemData, with no behavior of its own.
 */
namespace BELTENIX.Items
{
    public class SimpleItem : Item<SimpleItemData>
    {
    }
}
